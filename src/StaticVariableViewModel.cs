/*
 * Wraps one key/value variable for editing. Changes to Key and Value go to the model and also
 * announce the derived IsValid and IsRemoveVisible flags. Removal and the previous, next and last
 * selections are handed to callbacks supplied by the owner, and each receives this instance.
 * Selecting this row's own key or value field goes through the focus properties.
 */
using Ixrelio.Common.Model;
using Jaldenex;
using Jaldenex.WPF;
using Jaldenex.WPF.Controls;
using Newtonsoft.Json;
using System;
using System.Windows.Input;

/// <summary>
/// Opt-in serialization: only members marked for JSON are written.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal class StaticVariableViewModel : ModelViewModelBase<StaticVariable>
{
    private readonly ICommand _removeCommand;
    private readonly ICommand _selectValueCommand;
    private readonly ICommand _selectKeyCommand;
    private readonly ICommand _selectPrevKeyCommand;
    private readonly ICommand _selectPrevValueCommand;
    private readonly ICommand _selectNextKeyCommand;
    private readonly ICommand _selectNextValueCommand;
    private readonly ICommand _selectLastKeyCommand;

    public String Value
    {
        get => Model.Value;
        set
        {
            // An equal value returns early so no notifications fire; a real change also refreshes
            // IsRemoveVisible, which depends on Value.
            if (Model.Value == value)
                return;

            Model.Value = value;
            RaisePropertyChanged(nameof(Value), nameof(IsRemoveVisible));
        }
    }

    public String Key
    {
        get => Model.Key;
        set
        {
            if (Model.Key == value)
                return;

            Model.Key = value;
            // Key drives both IsValid and IsRemoveVisible, so both are raised with it.
            RaisePropertyChanged(nameof(Key), nameof(IsValid), nameof(IsRemoveVisible));
        }
    }

    public ICommand RemoveCommand => _removeCommand;

    public ICommand SelectValueCommand => _selectValueCommand;

    public ICommand SelectKeyCommand => _selectKeyCommand;

    public ICommand SelectPrevKeyCommand => _selectPrevKeyCommand;

    public ICommand SelectPrevValueCommand => _selectPrevValueCommand;

    public ICommand SelectNextKeyCommand => _selectNextKeyCommand;

    public ICommand SelectNextValueCommand => _selectNextValueCommand;

    public ICommand SelectLastKeyCommand => _selectLastKeyCommand;

    public StaticVariableViewModel(StaticVariable variable, Action<StaticVariableViewModel> removeAction, Action<StaticVariableViewModel> selectPrevKeyAction,
        Action<StaticVariableViewModel> selectPrevValueAction, Action<StaticVariableViewModel> selectNextKeyAction, Action<StaticVariableViewModel> selectNextValueAction,
        Action<StaticVariableViewModel> selectLastKeyCommand) : base (variable)
    {
        _removeCommand = new RelayCommand(() => removeAction.Invoke(this));
        _selectPrevKeyCommand = new RelayCommand(() => selectPrevKeyAction.Invoke(this));
        _selectPrevValueCommand = new RelayCommand(() => selectPrevValueAction.Invoke(this));
        _selectNextKeyCommand = new RelayCommand(() => selectNextKeyAction.Invoke(this));
        _selectNextValueCommand = new RelayCommand(() => selectNextValueAction.Invoke(this));
        _selectLastKeyCommand = new RelayCommand(() => selectLastKeyCommand.Invoke(this));
        // These two do not call the owner; they set this row's own focus flags.
        _selectValueCommand = new RelayCommand(() => IsValueFocused = FocusType.Focus);
        _selectKeyCommand = new RelayCommand(() => IsKeyFocused = FocusType.Focus);
    }

    public FocusType IsKeyFocused
    {
        get => _isKeyFocused;
        set
        {
            // Passing through None with its own notification makes every assignment a visible
            // change, so setting Focus while it is already Focus still produces a fresh Focus
            // notification.
            _isKeyFocused = FocusType.None;
            RaisePropertyChanged(nameof(IsKeyFocused));

            _isKeyFocused = value;
            RaisePropertyChanged(nameof(IsKeyFocused));
        }
    }

    public FocusType IsValueFocused
    {
        get => _isValueFocused;
        set
        {
            // Same None-then-value sequence as IsKeyFocused.
            _isValueFocused = FocusType.None;
            RaisePropertyChanged(nameof(IsValueFocused));

            _isValueFocused = value;
            RaisePropertyChanged(nameof(IsValueFocused));
        }
    }

    /// <summary>
    /// A row is valid only when Key passes NotVoid, while it can be removed once either Key or
    /// Value passes it.
    /// </summary>
    public Boolean IsValid => Key.NotVoid();

    public Boolean IsRemoveVisible => Key.NotVoid() || Value.NotVoid();

    private FocusType _isKeyFocused;
    private FocusType _isValueFocused;
}
