namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// How a text step puts its text into the focused field.
    /// </summary>
    public enum TextPasteMode
    {
        Paste,
        Type
    }
}
