namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// How the coordinates of a mouse move are taken: as is, relative to the foreground window, or absolute.
    /// </summary>
    public enum MouseMoveTranslation
    {
        None,
        Relative,
        Absolute
    }
}
