/*
 * Adds an IsFinished check to CommandStatus: it returns true for the seven listed statuses,
 * including a server connection error, and false for any other status.
 */
using Ixrelio.Secure;

internal static class CommandStatusExtensions
{
	public static bool IsFinished(this CommandStatus status) {
		return status == CommandStatus.CommandExecuted || status == CommandStatus.NoCommandsFound || status == CommandStatus.SettingsConditionsFailed || status == CommandStatus.TextTyped || status == CommandStatus.NothingDone || status == CommandStatus.TalkDone
			|| status == CommandStatus.ErrorConnectingToServer;
	}
}
