using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Interface;
using System.Collections.Generic;

internal interface ExecutionContext
{
    CommandAction Execute(CommandAction p0, List<StaticVariable> p1);
    string Resolve(string p0);
    void Run(string[] p0, List<StaticVariable> p1);
    void Run(string p0, string p1, List<StaticVariable> p2);
    void RunScript(string p0, string p1, List<StaticVariable> p2);
    /// <summary>
    /// TryRun reports its outcome as a bool, where the array Run overload returns nothing.
    /// </summary>
    bool TryRun(string[] p0, List<StaticVariable> p1);
    void Reset(string[] p0);
    /// <summary>
    /// The command being matched or run.
    /// </summary>
    IxrelioCommand CurrentCommand { get; set; }
    /// <summary>
    /// Every variable the context knows, offered to autocomplete.
    /// </summary>
    IEnumerable<IVariable> Variables { get; }
}
