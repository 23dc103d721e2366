using System.Collections.Generic;
using Ixrelio.Common.Model;

/// <summary>
///     Исполнитель задач
/// </summary>
internal interface ITaskRunner
{
    /// <summary>
    ///     Выполнить отложенную фразу
    /// </summary>
    bool Run(PendingPhrase phrase, IntentRequest request, bool force = false, List<StaticVariable> variables = null);
}
