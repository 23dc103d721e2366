/*
 * Wraps an Answer model for binding. The answer's text is kept in the first parameter of its first
 * action, and Value reads and writes it there. View and the two visibility flags are derived from
 * Value.
 */
using System;
using System.Collections.Generic;
using Ixrelio.Common;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;

internal class AnswerViewModel : QaItemViewModel<Answer>
{
    public Guid ID => Model.ID;

    public List<CommandAction> ItemsArray
    {
        get
        {
            return Model.ActionsArray;
        }
        set
        {
            Model.ActionsArray = value;
            RaisePropertyChanged("ItemsArray");
        }
    }

    public string Value
    {
        get
        {
            // Reading Value can change the model. A missing or empty action list, or a first
            // action with no parameters, is replaced by a single SetResponse action that holds an
            // empty string.
            EnsureActionParameter();
            return Model.ActionsArray[0].Parameters[0];
        }
        set
        {
            EnsureActionParameter();
            Model.ActionsArray[0].Parameters[0] = value;
            RaisePropertyChanged("Value", "View", "IsRemoveVisible", "IsCreateConnectedVisible");
        }
    }

    public Guid[] Connections
    {
        get
        {
            return Model.Connections.GetGuids();
        }
        set
        {
            Model.Connections = value.GetString();
            RaisePropertyChanged("Connections");
        }
    }

    /// <summary>
    /// Spaces are swapped for character 160 before slashes become a comma and two spaces, so the
    /// added spaces stay ordinary. For example, "a b/c" yields a, char 160, b, comma, two spaces,
    /// c.
    /// </summary>
    public string View => Value.Replace(' ', Convert.ToChar(160)).Replace("/", ",  ");
    public bool IsRemoveVisible => string.IsNullOrWhiteSpace(Value);
    public bool IsCreateConnectedVisible => !IsRemoveVisible;

    public void EnsureActionParameter()
    {
        if (Model.ActionsArray == null || Model.ActionsArray.Count == 0 || Model.ActionsArray[0].Parameters == null || Model.ActionsArray[0].Parameters.Length == 0)
            Model.ActionsArray = new List<CommandAction> { new CommandAction() { Type = ActionType.SetResponse, Parameters = new [] { string.Empty } } };
    }

    public AnswerViewModel(Answer answer, Action<QaItemViewModel<Answer>> connectToAction, Action<QaItemViewModel<Answer>> connectFromAction, Action<Answer> removeAction, Action<Answer> addChildAction)
        : base(answer, connectToAction, connectFromAction, removeAction, addChildAction)
    {

    }
}
