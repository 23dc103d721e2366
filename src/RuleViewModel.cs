using System;
using System.Windows.Input;
using Ixrelio.Common.Model;
using Jaldenex;
using Jaldenex.WPF.Controls;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class RuleViewModel : ModelViewModelBase<Rule>
{
    #region Команды

    /// <summary>
    /// Команда удаления правила
    /// </summary>
    private readonly ICommand removeCommand;

    /// <summary>
    /// Команда выделения результата правила
    /// </summary>
    private readonly ICommand selectValueCommand;

    /// <summary>
    /// Команда выделения фразы правила
    /// </summary>
    private readonly ICommand selectKeyCommand;

    /// <summary>
    /// Команда перехода на предыдущую пару "Фраза и Результат" и выделения фразы
    /// </summary>
    private readonly ICommand selectPrevKeyCommand;

    /// <summary>
    /// Команда перехода на предыдущую пару "Фраза и Результат" и выделения Результата
    /// </summary>
    private readonly ICommand selectPrevValueCommand;

    /// <summary>
    /// Команда перехода на следующую пару "Фраза и Результат" и выделения фразы
    /// </summary>
    private readonly ICommand selectNextKeyCommand;
        
    /// <summary>
    /// Команда перехода на следующую пару "Фраза и Результат" и выделения Результата
    /// </summary>
    private readonly ICommand selectNextValueCommand;

    /// <summary>
    /// Команда перехода на последнюю пару "Фраза и Результат" и выделения Фразы
    /// </summary>
    private readonly ICommand selectLastKeyCommand;

    /// <summary>
    /// Фокус фразы правила
    /// </summary>
    private FocusType wordFocus;

    /// <summary>
    /// Фокус результата правила
    /// </summary>
    private FocusType replacementFocus;

    #endregion

    #region Свойства привязки данных правила

    public string Replacement
    {
        get { return Model.Replacement; }
        set
        {
            // Equal values raise no notification, so re-binding the same text does not cascade
            // updates.
            if (Model.Replacement == value) return;
            Model.Replacement = value;
            // IsRemoveVisible depends on Replacement, so it is raised along with it.
            this.RaisePropertyChanged("Replacement", "IsRemoveVisible");
        }
    }

    public string Word
    {
        get { return Model.Word; }
        set
        {
            if (Model.Word == value) return;
            Model.Word = value;
            // Word drives both IsValid and IsRemoveVisible, so both are raised along with it.
            this.RaisePropertyChanged("Word", "IsValid", "IsRemoveVisible");
        }
    }

    #endregion

    #region Свойства привязки команд

    public ICommand RemoveCommand
    {
        get { return removeCommand; }
    }

    public ICommand SelectValueCommand
    {
        get { return selectValueCommand; }
    }

    public ICommand SelectKeyCommand
    {
        get { return selectKeyCommand; }
    }

    public ICommand SelectPrevKeyCommand
    {
        get { return selectPrevKeyCommand; }
    }

    public ICommand SelectPrevValueCommand
    {
        get { return selectPrevValueCommand; }
    }

    public ICommand SelectNextKeyCommand
    {
        get { return selectNextKeyCommand; }
    }

    public ICommand SelectNextValueCommand
    {
        get { return selectNextValueCommand; }
    }

    public ICommand SelectLastKeyCommand
    {
        get { return selectLastKeyCommand; }
    }

    #endregion
       
    #region Конструкторы

    /// <summary>
    /// Every navigation and removal command passes this row to a callback the owner supplies, so
    /// the owning list decides where focus goes and what gets removed.
    /// </summary>
    public RuleViewModel(Rule rule, Action<RuleViewModel> removeAction, Action<RuleViewModel> selectPrevKeyAction, Action<RuleViewModel> selectPrevValueAction,
                   Action<RuleViewModel> selectNextKeyAction, Action<RuleViewModel> selectNextValueAction, Action<RuleViewModel> selectLastKeyCommand)
        : base(rule)
    {
        removeCommand = new RelayCommand(() => { removeAction(this); });
        selectPrevKeyCommand = new RelayCommand(() => { selectPrevKeyAction(this); });
        selectPrevValueCommand = new RelayCommand(() => { selectPrevValueAction(this); });
        selectNextKeyCommand = new RelayCommand(() => { selectNextKeyAction(this); });
        selectNextValueCommand = new RelayCommand(() => { selectNextValueAction(this); });
        // this is needed because the parameter selectLastKeyCommand hides the field of the same
        // name.
        this.selectLastKeyCommand = new RelayCommand(() => { selectLastKeyCommand(this); });

        // Selecting the value or key is handled inside the row by setting its own focus property.
        selectValueCommand = new RelayCommand(() => { IsReplacementFocused = FocusType.SelectAll; });
        selectKeyCommand = new RelayCommand(() => { IsWordFocused = FocusType.SelectAll; });
    }

    #endregion

    #region Фокусы полей правила

    /// <summary>
    /// Упрощённый фокус в фразе
    /// </summary>
    public FocusType IsWordFocused
    {
        get { return wordFocus; }
        set
        {
            // Raising None first and then the real value makes the binding see a change even when
            // the same focus type is set twice, so repeated requests refocus the field.
            wordFocus = FocusType.None;
            RaisePropertyChanged("IsWordFocused");
            wordFocus = value;
            RaisePropertyChanged("IsWordFocused");
        }
    }

    /// <summary>
    /// Упрощённый фокус в результата
    /// </summary>
    public FocusType IsReplacementFocused
    {
        get { return replacementFocus; }
        set
        {
            replacementFocus = FocusType.None;
            RaisePropertyChanged("IsReplacementFocused");
            replacementFocus = value;
            RaisePropertyChanged("IsReplacementFocused");
        }
    }

    #endregion

    #region Свойства видимости

    /// <summary>
    /// Корректность правила
    /// </summary>
    public bool IsValid
    {
        // A rule is valid only when it has a phrase; the replacement may be empty.
        get { return Word.NotVoid(); }
    }

    /// <summary>
    /// Доступность кнопки удаления правила
    /// </summary>
    public bool IsRemoveVisible
    {
        // Removal is offered once either field has text, so a fully blank row shows no remove
        // button.
        get { return Word.NotVoid() || Replacement.NotVoid(); }
    }

    #endregion
}
