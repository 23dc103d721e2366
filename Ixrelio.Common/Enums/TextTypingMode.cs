namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// How dictated text is typed.
    /// </summary>
    public enum TextTypingMode
    {
        WordEntry,
        Correction,
        OneSentenceOnly,
        OnlyInPrograms,
        StartedOnlyKeyword
    }
}
