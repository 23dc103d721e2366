/// <summary>
/// A phrase that was heard but matched no command. CommandRegistry keeps these so the command
/// editor can offer them as phrases of the command being edited.
/// </summary>
internal class FailedPhraseModel
{
    public FailedPhraseModel(string phrase)
    {
        Phrase = phrase;
    }

    public string Phrase { get; }
}
