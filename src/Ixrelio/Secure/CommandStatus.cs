/*
 * Lists the stages of processing received data, from receiving data through executing a command,
 * plus the failure and no-op outcomes.
 */
namespace Ixrelio.Secure
{
    internal enum CommandStatus
    {
        NotReceivedAnyData,
        ReceivedResponse,
        ReceivedPhrase,
        ExecutingCommand,
        CommandExecuted,
        NoCommandsFound,
        SettingsConditionsFailed,
        TextTyped,
        ErrorConnectingToServer,
        NothingDone,
        TalkDone
    }
}
