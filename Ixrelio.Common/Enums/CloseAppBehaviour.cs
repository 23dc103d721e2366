namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// How a close process step ends the process.
    /// </summary>
    public enum CloseAppBehaviour
    {
        Close,
        Kill
    }
}
