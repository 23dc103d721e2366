using Ixrelio.Secure;

internal static class CommandStatusExtensions
{
	/// <summary>
	/// True for end states only, failure ones included, so a connection error also counts as
	/// finished.
	/// </summary>
	public static bool IsFinished(this CommandStatus b) {
		return b == CommandStatus.CommandExecuted || b == CommandStatus.NoCommandsFound || b == CommandStatus.SettingsConditionsFailed || b == CommandStatus.TextTyped || b == CommandStatus.NothingDone || b == CommandStatus.TalkDone
			|| b == CommandStatus.ErrorConnectingToServer;
	}
}
