namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Role of a user on the server.
    /// </summary>
    public enum UserRole
    {
        User,
        Invited
    }
}
