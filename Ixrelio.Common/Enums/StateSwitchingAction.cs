namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// What a pack activity step does with the pack.
    /// </summary>
    public enum StateSwitchingAction
    {
        Toggle,
        Enable,
        Disable
    }
}
