namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Where the status window is shown on the screen.
    /// </summary>
    public enum StatusWindowLocation
    {
        TOP,
        MIDDLE,
        BOTTOM
    }
}
