namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// What a window switching step does with the process window.
    /// </summary>
    public enum ShowWindowCommandType
    {
        Show,
        Hide,
        Minimize,
        Maximize
    }
}
