using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Ixrelio.Common;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Interface;
using Newtonsoft.Json.Linq;

/// <summary>
/// The variables of running commands: puts "{key}" values into step parameters and texts, sets
/// variables and compares them. A key is looked up in the run's scope (phrase placeholders and
/// values set during the run), then in the values commands have set, then in the program's
/// variables (VariableRegistry), then in the variables of the enabled packs.
/// </summary>
internal class PlainTextFormatter : ExecutionContext
{
    private static readonly Random random = new Random();

    private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private ScriptDocument document;
    private List<IVariable> programVariables;

    public IxrelioCommand CurrentCommand { get; set; }

    public IEnumerable<IVariable> Variables => values.Select(v => (IVariable)new StaticVariable(v.Key, v.Value)).Concat(programVariables).Concat(PackVariables);

    private IEnumerable<StaticVariable> PackVariables => document.Packs.Where(p => p.IsEnabled && p.Variables != null).SelectMany(p => p.Variables);

    public void Initialize(ScriptDocument data, List<IVariable> variables)
    {
        document = data;
        programVariables = variables;
    }

    /// <summary>
    /// A copy of the step with the variables put into its parameters; the saved step is left as it is.
    /// </summary>
    public CommandAction Execute(CommandAction action, List<StaticVariable> scope)
    {
        return new CommandAction(action.Type, action.Parameters.Select(p => p == null ? null : Format(p, scope)).ToArray());
    }

    public string Resolve(string text)
    {
        return Format(text, null);
    }

    /// <summary>
    /// Sets a variable from a "set variable" step: name, value, arithmetic operation (the index in
    /// ActionItemViewModel.ArithmeticOperations) and its operand.
    /// </summary>
    public void Run(string[] parameters, List<StaticVariable> scope)
    {
        var key = Variable.DeBracket(parameters.GetParameterOrNull(0));
        if (string.IsNullOrWhiteSpace(key))
            return;

        var value = Format(parameters.Length > 1 ? parameters[1] ?? "" : "", scope);
        var operand = Format(parameters.Length > 3 ? parameters[3] ?? "" : "", scope);

        Run(key, Calculate(value, parameters.GetIntParameter(2), operand), scope);
    }

    /// <summary>
    /// A key set in the scope stays there; a program or pack variable is set in place; any other
    /// key is kept among the values commands have set until Reset.
    /// </summary>
    public void Run(string key, string value, List<StaticVariable> scope)
    {
        key = Variable.DeBracket(key);
        if (string.IsNullOrWhiteSpace(key))
            return;

        var local = scope?.LastOrDefault(v => string.Equals(v.Key, key, StringComparison.OrdinalIgnoreCase));
        if (local != null)
        {
            local.Value = value;
            return;
        }

        if (!values.ContainsKey(key))
        {
            if (programVariables.FirstOrDefault(v => string.Equals(v.Key, key, StringComparison.OrdinalIgnoreCase)) is ReadWriteVariable writable)
            {
                writable.Value = value;
                return;
            }

            var packVariable = PackVariables.FirstOrDefault(v => string.Equals(v.Key, key, StringComparison.OrdinalIgnoreCase));
            if (packVariable != null)
            {
                packVariable.Value = value;
                return;
            }
        }

        values[key] = value;
    }

    /// <summary>
    /// Runs a batch script through cmd and puts what it writes into the variable, when one is named.
    /// </summary>
    public void RunScript(string script, string key, List<StaticVariable> scope)
    {
        var file = Path.Combine(Path.GetTempPath(), "Ixrelio_" + Guid.NewGuid().ToString("N") + ".bat");
        File.WriteAllText(file, Format(script, scope), Encoding.Default);
        try
        {
            var info = new ProcessStartInfo("cmd.exe", "/c \"" + file + "\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = !string.IsNullOrWhiteSpace(key)
            };
            using (var process = Process.Start(info))
            {
                var output = info.RedirectStandardOutput ? process.StandardOutput.ReadToEnd().Trim() : null;
                process.WaitForExit();
                if (info.RedirectStandardOutput)
                    Run(key, output, scope);
            }
        }
        finally
        {
            File.Delete(file);
        }
    }

    /// <summary>
    /// Checks a "variable value" condition: value, operator (VariableOperator) and the value it is
    /// compared with. A bare key on the left stands for its variable. Both sides are compared as
    /// numbers when both are numbers, otherwise as text ignoring case.
    /// </summary>
    public bool TryRun(string[] parameters, List<StaticVariable> scope)
    {
        var left = parameters.Length > 0 ? parameters[0] ?? "" : "";
        left = Find(left, scope)?.Value ?? Format(left, scope);
        var right = Format(parameters.Length > 2 ? parameters[2] ?? "" : "", scope);

        int order = TryNumber(left, out var a) && TryNumber(right, out var b) ? a.CompareTo(b) : string.Compare(left, right, StringComparison.OrdinalIgnoreCase);

        switch ((VariableOperator)parameters.GetIntParameter(1))
        {
            case VariableOperator.NotEqual: return order != 0;
            case VariableOperator.Equal: return order == 0;
            case VariableOperator.Greater: return order > 0;
            case VariableOperator.Less: return order < 0;
            case VariableOperator.GreaterOrEqual: return order >= 0;
            case VariableOperator.LessOrEqual: return order <= 0;
            case VariableOperator.Contains: return left.IndexOf(right, StringComparison.OrdinalIgnoreCase) >= 0;
            case VariableOperator.NotContains: return left.IndexOf(right, StringComparison.OrdinalIgnoreCase) < 0;
            default: return false;
        }
    }

    /// <summary>
    /// Forgets the values commands have set for these keys; no keys forgets them all.
    /// </summary>
    public void Reset(string[] keys)
    {
        if (keys == null || keys.Length == 0)
        {
            values.Clear();
            return;
        }

        foreach (var key in keys)
            values.Remove(Variable.DeBracket(key));
    }

    private string Format(string text, List<StaticVariable> scope)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('{') < 0)
            return text;

        var known = (scope ?? Enumerable.Empty<StaticVariable>()).Reverse().Cast<IVariable>().Concat(Variables);
        return PatternHelper.ApplyVariables(text, known);
    }

    private IVariable Find(string key, List<StaticVariable> scope)
    {
        if (string.IsNullOrWhiteSpace(key) || key.IndexOf('{') >= 0)
            return null;

        return (scope ?? Enumerable.Empty<StaticVariable>()).Reverse().Cast<IVariable>().Concat(Variables)
            .FirstOrDefault(v => string.Equals(v.Key, key, StringComparison.OrdinalIgnoreCase));
    }

    private static bool TryNumber(string text, out double number)
    {
        return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number)
            || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
    }

    private static string Number(double number) => number.ToString(CultureInfo.CurrentCulture);

    /// <summary>
    /// Operations in the order of ActionItemViewModel.ArithmeticOperations. Operations taking two
    /// texts ("replace with", regex replace) read them from the operand as "old/new"; TextRange
    /// reads "start,length"; Split reads "separator/index" and gives that part.
    /// </summary>
    private static string Calculate(string value, int operation, string operand)
    {
        bool numbers = TryNumber(value, out var a) & TryNumber(operand, out var b);
        int slash = operand.IndexOf('/');
        string first = slash < 0 ? operand : operand.Substring(0, slash);
        string second = slash < 0 ? "" : operand.Substring(slash + 1);

        switch (operation)
        {
            case 0: return value;
            case 1: return numbers ? Number(a + b) : value + operand;
            case 2: return Number(a - b);
            case 3: return Number(a * b);
            case 4: return Number(a / b);
            case 5: return Number(a % b);
            case 6: return Number(Math.Pow(a, b));
            case 7: return Number(Math.Sqrt(a));
            case 8: return Number(Math.Max(a, b));
            case 9: return Number(Math.Min(a, b));
            case 10: return Number(Math.Abs(a));
            case 11: return Number(Math.Round(a, (int)b));
            case 12: return random.Next((int)Math.Min(a, b), (int)Math.Max(a, b) + 1).ToString();
            case 13: return first.Length == 0 ? value : value.Replace(first, second);
            case 14: return Regex.Replace(value, "\\b" + Regex.Escape(first) + "\\b", second, RegexOptions.IgnoreCase);
            case 15: return Regex.Replace(value, first, second);
            case 16: return Regex.Match(value, operand).Value;
            case 17:
                var range = operand.Split(IxrelioConst.Coma[0]);
                int start = Math.Min(Math.Max(range[0].ParseInt(), 0), value.Length);
                int length = range.Length > 1 ? Math.Min(range[1].ParseInt(), value.Length - start) : value.Length - start;
                return value.Substring(start, Math.Max(length, 0));
            case 18: return JToken.Parse(value).SelectToken(operand)?.ToString();
            case 19: return value.ToUpper();
            case 20: return value.ToLower();
            case 21: return value.Length == 0 ? value : char.ToUpper(value[0]) + value.Substring(1).ToLower();
            case 22:
                int last = operand.LastIndexOf('/');
                var parts = value.Split(new[] { last <= 0 ? operand : operand.Substring(0, last) }, StringSplitOptions.None);
                int index = last <= 0 ? 0 : operand.Substring(last + 1).ParseInt();
                return index >= 0 && index < parts.Length ? parts[index] : "";
            default: return value;
        }
    }
}
