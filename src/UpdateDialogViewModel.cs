/*
 * Drives an update dialog whose outcome is awaited as a RecoveryAction. ShowDialogAsync makes the
 * dialog visible and waits until ResultCommand supplies a choice, then hides the dialog and
 * returns that choice. The text and progress properties raise change notifications on every set,
 * even when the value is unchanged.
 */
using System.Windows;
using System.Windows.Input;
using System;
using System.Threading.Tasks;
using Jaldenex;

class UpdateDialogViewModel : ViewModelBase
{
    private string _Text;
    private string _UpdateText;
    private double _UpdateValue;
    private bool _IsSettingsDialogVisible;
    private readonly ICommand _ResultCommand;
    private TaskCompletionSource<RecoveryAction> _resultSource;
    public string Text
    {
        get { return _Text; }
        set
        {
            _Text = value;
            RaisePropertyChanged(nameof(Text));
        }
    }
    public string UpdateText
    {
        get { return _UpdateText; }
        set
        {
            _UpdateText = value;
            RaisePropertyChanged(nameof(UpdateText));
        }
    }
    public double UpdateValue
    {
        get { return _UpdateValue; }
        set
        {
            _UpdateValue = value;
            RaisePropertyChanged(nameof(UpdateValue));
        }
    }
    public bool IsSettingsDialogVisible
    {
        get { return _IsSettingsDialogVisible; }
        set
        {
            _IsSettingsDialogVisible = value;
            RaisePropertyChanged(nameof(IsSettingsDialogVisible));
        }
    }
    public ICommand ResultCommand { get { return _ResultCommand; } }
    public UpdateDialogViewModel()
    {
        _ResultCommand = new RelayCommand<RecoveryAction>(OnResult);
    }
    public async Task<RecoveryAction> ShowDialogAsync()
    {
        var source = new TaskCompletionSource<RecoveryAction>();
        // Each call replaces the stored source, so a result goes only to the latest call and an
        // earlier pending call stays incomplete.
        this._resultSource = source;
        this.IsSettingsDialogVisible = true;
        var result = await source.Task;
        this.IsSettingsDialogVisible = false;
        return result;
    }
    private void OnResult(RecoveryAction result)
    {
        // TrySetResult ignores repeats, so only the first result counts. Before any
        // ShowDialogAsync call, the null check makes this a no-op.
        this._resultSource?.TrySetResult(result);
    }
}
