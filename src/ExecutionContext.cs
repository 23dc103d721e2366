using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Interface;
using System.Collections.Generic;

internal interface ExecutionContext
{
    CommandAction Execute(CommandAction action, List<StaticVariable> scope);
    string Resolve(string text);
    void Run(string[] parameters, List<StaticVariable> scope);
    void Run(string key, string value, List<StaticVariable> scope);
    void RunScript(string script, string key, List<StaticVariable> scope);
    /// <summary>
    /// TryRun reports its outcome as a bool, where the array Run overload returns nothing.
    /// </summary>
    bool TryRun(string[] parameters, List<StaticVariable> scope);
    void Reset(string[] keys);
    /// <summary>
    /// The command being matched or run.
    /// </summary>
    IxrelioCommand CurrentCommand { get; set; }
    /// <summary>
    /// Every variable the context knows, offered to autocomplete.
    /// </summary>
    IEnumerable<IVariable> Variables { get; }
}
