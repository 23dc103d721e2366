using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Interface;

public static class CommandActionExtensions {
    /// <summary>
    /// Returns the same instance when there are no variables or no placeholder; otherwise a new
    /// action copies only Type and Parameters.
    /// </summary>
    public static CommandAction ResolveVariables(
        this CommandAction b, IEnumerable<IVariable> c) {
        if (c == null ||
            !b.Parameters.Any(PatternHelper.ContainsPlaceholder)) return b;

        return new CommandAction {
            Type = b.Type,
            Parameters = b.Parameters.Select(
                    nn => PatternHelper.ApplyVariables(nn, c))
                .ToArray()
        };
    }

    /// <summary>
    /// Each parameter array is copied, so editing a clone leaves the originals untouched.
    /// </summary>
    public static ObservableCollection<CommandAction>
        CloneAll(this ObservableCollection<CommandAction> b) {
        var c =
            new ObservableCollection<CommandAction>(
                from m in b
                    select new CommandAction(m.Type,
                        m.Parameters.ToArray()));
        return c;
    }
}
