namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// What a key or mouse button step does with the button.
    /// </summary>
    public enum ButtonAction
    {
        Press,
        Down,
        Up
    }
}
