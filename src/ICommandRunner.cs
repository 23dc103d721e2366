using Ixrelio.Common.Model;

/// <summary>
///     Интерфейс исполнителя действий
/// </summary>
internal interface ICommandRunner
{
    /// <summary>
    ///     Передать набор действий
    /// </summary>
    /// <param name="actions">
    ///     Список действий
    /// </param>
    bool RegisterCommands(CommandAction[] actions, RecordingSession session);
    /// <summary>
    ///     Выполнить набор действий
    /// </summary>
    /// <param name="actions">
    ///     Список действий
    /// </param>
    bool ExecuteCommands(CommandAction[] actions, RecordingSession session);
    /// <summary>
    ///     Передать набор ответных действий
    /// </summary>
    /// <param name="actions">
    ///     Список действий
    /// </param>
    bool RegisterReplyCommands(CommandAction[] actions, RecordingSession session);
    /// <summary>
    ///     Проверить условия набора действий перед выполнением
    /// </summary>
    /// <param name="actions">
    ///     Список действий
    /// </param>
    bool CheckConditions(CommandAction[] actions, RecordingSession session);
    /// <summary>
    ///     Проверить набор действий без выполнения
    /// </summary>
    /// <param name="actions">
    ///     Список действий
    /// </param>
    bool TestCommands(CommandAction[] actions, RecordingSession session);
}
