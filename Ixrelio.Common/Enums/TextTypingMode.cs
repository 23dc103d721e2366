namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// How dictated text is typed. The default settings take 0, with a keyword that starts the text;
    /// 1, which holds the text until its end keyword, turns on the status window.
    /// </summary>
    public enum TextTypingMode
    {
        StartedOnlyKeyword,
        WordEntry,
        Correction,
        OneSentenceOnly,
        OnlyInPrograms
    }
}
