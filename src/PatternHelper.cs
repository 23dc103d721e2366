/*
 * Turns templates with brace-wrapped placeholders into anchored regular expressions, matches text
 * against them case-insensitively, extracts the captured values as named variables, and
 * substitutes variables back into text. ExtractVariablesFromMatch pairs names with capture groups
 * by position, which holds because ToWildcardPattern keeps the placeholders in their original
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Interface;

internal static class PatternHelper
{
    /// <summary>
    /// Matches names such as "{city_2}": letters, digits, underscores or hyphens between braces.
    /// </summary>
    private static readonly Regex PlaceholderRegex = new Regex("\\{[\\d\\p{L}_-]+?\\}", RegexOptions.Compiled);

    public static bool ContainsPlaceholder(string text)
    {
        return !string.IsNullOrWhiteSpace(text) && PlaceholderRegex.IsMatch(text);
    }

    public static string ToWildcardPattern(string template)
    {
        // Example: "call {name} now" becomes "^call (.*) now$". The other template text enters the
        // pattern as written.
        return "^" + PlaceholderRegex.Replace(template, "(.*)") + "$";
    }

    public static string[] SplitByPlaceholders(string text)
    {
        return text != null ? PlaceholderRegex.Split(text) : new string[0];
    }

    public static bool MatchesTemplate(string text, string template)
    {
        if (text == null || template == null)
        {
            return false;
        }

        return IsRegexMatch(text, ToWildcardPattern(template));
    }

    public static bool IsRegexMatch(string text, string pattern)
    {
        if (text == null || pattern == null)
        {
            return false;
        }

        return Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase);
    }

    public static IEnumerable<string> GetPlaceholderNames(string template)
    {
        return PlaceholderRegex.Matches(template).Cast<Match>().Select(m => Variable.DeBracket(m.Value));
    }

    public static StaticVariable[] ExtractVariables(string text, string template)
    {
        var pattern = ToWildcardPattern(template);

        return ExtractVariablesFromMatch(text, pattern, template);
    }

    public static StaticVariable[] ExtractVariablesFromMatch(string text, string pattern, string template)
    {
        var names = GetPlaceholderNames(template).ToArray();
        var match = Regex.Matches(
            text, 
            pattern, 
            RegexOptions.IgnoreCase)
            .Cast<Match>()
            .FirstOrDefault();
        // Group 0 is the whole match, so it is skipped. With no match, values is null, and the
        // length check below returns an empty array.
        var values = match?.Groups.OfType<Group>().Where(g => !(g is Match)).Select(g => g.Value).ToArray();

        if (names.Length != values?.Length)
        {
            return new StaticVariable[0];
        }

        var result = new StaticVariable[names.Length];
        // Example: text "Call Bob now" with template "call {name} now" gives name = "Bob".
        for (var i = 0; i < names.Length; i++)
        {
            result[i] = new StaticVariable(names[i], values[i]);
        }
        return result;
    }

    public static string ApplyVariables(string text, IEnumerable<IVariable> variables)
    {
        // Where runs lazily over the reassigned text, so each variable is checked against the text
        // left by earlier replacements.
        foreach (var variable in variables.Where(v => text.Contains(Variable.EnBracket(v.Key))))
        {
            text = text.Replace(Variable.EnBracket(variable.Key), variable.Value);
        }
        return text;
    }
}
