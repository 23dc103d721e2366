/*
 * Builds one comma-separated display string from the display text of each action that has
 * parameters.
 */
using System.Collections.Generic;
using System.Linq;
using Ixrelio.Common.Model;

public static class CommandExtensions
{
	public static string JoinParameters(this IEnumerable<CommandAction> actions)
	{
		return actions.Where(a => a?.Parameters != null && a.Parameters.Length != 0).Select(a => ActionDefinitions.ToDisplayText(a)).Aggregate((a, b) => a + ", " + b);
	}
}
