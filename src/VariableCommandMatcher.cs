/*
 * Binds one placeholder command text to a command and matches spoken phrases against it. The
 * constructor derives the parts and the pattern once, and IsMatch and GetStaticVariables reuse
 * them on every call.
 */
using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Interface;

internal class VariableCommandMatcher
{
    private readonly IxrelioCommand boundCommand;
    private readonly string variableText;
    private readonly string[] parts;
    private readonly string pattern;

    public IxrelioCommand Command => boundCommand;
    public string VariableText => variableText;
    public string[] Parts => parts;

    public VariableCommandMatcher(string variableCommand, IxrelioCommand command)
    {
        variableText = variableCommand;
        boundCommand = command;
        parts = PatternHelper.SplitByPlaceholders(variableCommand);
        pattern = PatternHelper.ToWildcardPattern(variableCommand);
    }

    public bool IsMatch(string phrase) => PatternHelper.IsRegexMatch(phrase, pattern);

    public StaticVariable[] GetStaticVariables(string phrase) => PatternHelper.ExtractVariablesFromMatch(phrase, pattern, VariableText);

    /// <summary>
    /// This overload matches by identity, not by pattern. The phrase must equal the raw command
    /// text exactly, and the command must equal the bound one under ==.
    /// </summary>
    public bool IsMatch(string phrase, IIxrelioCommand command) => phrase == VariableText && Command == command;
}
