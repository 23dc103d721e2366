namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Review state of a publication.
    /// </summary>
    public enum PublicationStatus
    {
        Pending,
        Approved,
        Rejected
    }
}
