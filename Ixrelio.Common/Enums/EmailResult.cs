namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Answer of the server when an e-mail or a name is checked.
    /// </summary>
    public enum EmailResult
    {
        Free,
        Busy,
        Error
    }
}
