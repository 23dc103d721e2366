namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Where a command came from and how it differs from its server copy.
    /// </summary>
    public enum CommandState
    {
        Local,
        Remote,
        New,
        Created,
        Modified,
        Copy,
        Starred,
        NotChecked,
        UpdateAvailable,
        Conflicted,
        Overwriten,
        RemovedOnServer
    }
}
