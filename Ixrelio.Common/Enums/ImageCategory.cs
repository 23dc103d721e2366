namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Group of a server or cached image; the name is part of the cache path.
    /// </summary>
    public enum ImageCategory
    {
        Pack,
        User,
        Misc,
        Publication,
        Avatar,
        UserAvatar,
        UserLayout,
        Browsers
    }
}
