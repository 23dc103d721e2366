/*
 * Declares a handler that reports through CanHandle whether it accepts a CommandAction in a
 * session, and carries the action out through Handle.
 */
using Ixrelio.Common.Model;

internal interface ICommandHandler
{
    bool CanHandle(CommandAction action, RecordingSession session);
    void Handle(CommandAction action, RecordingSession session);
}
