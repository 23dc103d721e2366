/*
 * Carries one recognized phrase, a flag saying whether it is final, and the recording session it
 * belongs to, under an Id that callers may replace.
 */
using System;

internal class PendingPhrase
{
    private readonly string text;

    private readonly bool isFinal;

    /// <summary>
    /// Each instance starts with a new Guid unless Id is set. PhraseProcessor compares this Id with
    /// the last phrase it handled so that it skips a repeated final phrase.
    /// </summary>
    private Guid id = Guid.NewGuid();

    private RecordingSession commandInfo;

    public string Text
    {
        get
        {
            return text;
        }
    }

    public bool IsFinal
    {
        get
        {
            return isFinal;
        }
    }

    public Guid Id
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    public RecordingSession CommandInfo
    {
        get
        {
            return commandInfo;
        }
        set
        {
            commandInfo = value;
        }
    }

    public PendingPhrase(string text, bool isFinal, RecordingSession commandInfoViewModel)
    {
        CommandInfo = commandInfoViewModel;
        this.isFinal = isFinal;
        this.text = text;
    }

    /// <summary>
    /// Builds a final phrase from the session's own Phrase text. A null session throws a
    /// NullReferenceException.
    /// </summary>
    public PendingPhrase(RecordingSession commandInfoViewModel)
    {
        text = commandInfoViewModel.Phrase;
        isFinal = true;
        CommandInfo = commandInfoViewModel;
    }
}
