namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// When a phrase is taken as a voice command.
    /// </summary>
    public enum VoiceCommandMode
    {
        Always,
        UseKeyword
    }
}
