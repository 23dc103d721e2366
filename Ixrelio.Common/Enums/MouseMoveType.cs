namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Kind of a mouse move step; index 2 is a drawn path (scribble).
    /// </summary>
    public enum MouseMoveType
    {
        Absolute,
        Relative,
        Path
    }
}
