using Ixrelio.Common.Model;

internal interface ICommandHandler
{
    /// <summary>
    /// Takes the same arguments as Handle, so callers can test before handling.
    /// </summary>
    bool CanHandle(CommandAction p0, RecordingSession p1);
    void Handle(CommandAction p0, RecordingSession p1);
}
