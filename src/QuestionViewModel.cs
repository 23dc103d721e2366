/*
 * Exposes a Question model for editing and keeps the shared CommandIndex in step whenever the
 * question text changes.
 */
using System;
using Ixrelio.Common.Model;

internal class QuestionViewModel : QaItemViewModel<Question>
{
    private readonly CommandIndex _commandHelper;
    public Guid ID => Model.ID;

    public bool IsRoot
    {
        get
        {
            return Model.IsRoot;
        }
        set
        {
            Model.IsRoot = value;
            RaisePropertyChanged("IsRoot");
        }
    }

    public string Value
    {
        get
        {
            return Model.Value;
        }
        set
        {
            // The old keys must be removed before Value changes, since UnindexQuestion derives
            // them from the current text. Swapping these lines would leave stale keys in the
            // index.
            _commandHelper.UnindexQuestion(Model);
            Model.Value = value;
            _commandHelper.IndexQuestion(Model);
            RaisePropertyChanged("Value", "View", "IsRemoveVisible", "IsCreateConnectedVisible");
        }
    }

    /// <summary>
    /// Unlike the answer's Value, this one can be null, hence the null check.
    /// </summary>
    public string View => Value?.Replace(' ', Convert.ToChar(160)).Replace("/", ",  ");

    public bool IsRemoveVisible => string.IsNullOrWhiteSpace(Value);
    public bool IsCreateConnectedVisible => !IsRemoveVisible;

    public QuestionViewModel(Question question, Action<QaItemViewModel<Question>> connectToAction, Action<QaItemViewModel<Question>> connectFromAction, Action<Question> removeAction, Action<Question> addChildAction) 
        : base(question, connectToAction, connectFromAction, removeAction, addChildAction)
    {
        _commandHelper = AppBootstrap.CommandIndex;
    }
}
