using System;
using System.Collections.ObjectModel;
using System.Linq;

/// <summary>
/// The phrases no command matched, newest first. CommandProcessor registers them; the command
/// editor lists them so one can be added to the command being edited.
/// </summary>
internal class CommandRegistry
{
    /// <summary>
    /// At most this many phrases are kept; the oldest go first.
    /// </summary>
    public const int MaxPhrases = 50;

    public ObservableCollection<FailedPhraseModel> Phrases { get; } = new ObservableCollection<FailedPhraseModel>();

    /// <summary>
    /// A phrase already listed moves to the top instead of being listed twice. The list is bound
    /// to the editor, so it is changed on the UI thread.
    /// </summary>
    public void RegisterUnknownPhrase(string phrase)
    {
        if (string.IsNullOrWhiteSpace(phrase))
            return;

        AppEnvironment.RunOnUiThread(() =>
        {
            var existing = Phrases.FirstOrDefault(p => string.Equals(p.Phrase, phrase, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
                Phrases.Remove(existing);

            Phrases.Insert(0, new FailedPhraseModel(phrase));

            while (Phrases.Count > MaxPhrases)
                Phrases.RemoveAt(Phrases.Count - 1);
        });
    }

    public void Remove(FailedPhraseModel phrase)
    {
        AppEnvironment.RunOnUiThread(() => Phrases.Remove(phrase));
    }
}
