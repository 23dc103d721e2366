namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Direction of a mouse scroll step.
    /// </summary>
    public enum MouseScrollType
    {
        Vertical,
        Horizontal
    }
}
