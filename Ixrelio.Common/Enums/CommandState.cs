namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Where a command came from and how it differs from its server copy.
    /// </summary>
    public enum CommandState
    {
        Remote,
        Local,
        Created,
        Copy,
        UpdateAvailable,
        Conflicted,
        Overwriten,
        RemovedOnServer,

        // Other names of the states above. Remote (0, so a command as the server sent it) is the
        // server's copy, Local the user's edit of it, Created the user's own command.
        Starred = Remote,
        NotChecked = Remote,
        Modified = Local,
        New = Created
    }
}
