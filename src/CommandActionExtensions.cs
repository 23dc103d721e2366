/*
 * Extensions that copy CommandAction objects, either with variables substituted into their
 * parameters or as a whole collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Interface;

public static class CommandActionExtensions {
    public static CommandAction ResolveVariables(
        this CommandAction action, IEnumerable<IVariable> variables) {
        // Returns the same instance, not a copy, when there are no variables or no parameter holds
        // a placeholder.
        if (variables == null ||
            !action.Parameters.Any(PatternHelper.ContainsPlaceholder)) return action;

        return new CommandAction {
            Type = action.Type,
            Parameters = action.Parameters.Select(
                    parameter => PatternHelper.ApplyVariables(parameter, variables))
                .ToArray()
        };
    }

    public static ObservableCollection<CommandAction>
        CloneAll(this ObservableCollection<CommandAction> actions) {
        // Each clone gets its own parameter array from ToArray, so editing a clone's array leaves
        // the source unchanged.
        return
            new ObservableCollection<CommandAction>(
                from action in actions
                    select new CommandAction(action.Type,
                        action.Parameters.ToArray()));
    }
}
