namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Size of a server or cached image; the name is part of the image path.
    /// </summary>
    public enum ImageSize
    {
        Small,
        Normal,
        Regular,
        Thumbnail
    }
}
