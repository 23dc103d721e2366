using System;
using System.Globalization;
using System.IO;
using System.Speech.Recognition;

/// <summary>
/// Buffers a whole recording in memory and runs offline dictation on it once recording completes.
/// </summary>
internal class RecordedAudioRecognizer : IDisposable, IAudioSink
{
    private MemoryStream recording;
    private readonly AsyncQueue<Stream> queue;
    private RecordingSession session;
    private bool isStopped = true;

    public RecordedAudioRecognizer()
    {
        // The queue hands each finished recording to Recognize, so recordings are handled one
        // after another.
        this.queue = new AsyncQueue<Stream>(this.Recognize);
    }

    /// <summary>
    /// Destructor.
    /// </summary>
    public void Dispose()
    {
        try
        {
            this.recording?.Dispose();
            this.queue?.Dispose();
        }
        catch (Exception ex)
        {
            AppBootstrap.Logger.Log(ex, LogLevel.Normal);
        }
    }

    public void Start(RecordingSession session)
    {
        this.session = session;
        this.isStopped = false;
        // Each Start opens a new buffer; Complete passes it to the queue and gives up its own
        // reference.
        this.recording = new MemoryStream();
    }

    public void Write(byte[] bytes)
    {
        if (this.isStopped)
            return;

        try
        {
            this.recording?.Write(bytes, 0, bytes.Length);
        }
        catch
        {

        }
    }

    /// <summary>
    /// Stops something.
    /// </summary>
    public void Complete()
    {
        if (this.isStopped)
            return;

        this.isStopped = true;
        this.queue.Enqueue(this.recording);
        // Cleared so later writes cannot touch a stream the queue now owns.
        this.recording = null;
    }

    /// <summary>
    /// Stops output.
    /// </summary>
    public void Stop()
    {
        // Because isStopped is set first, Complete returns at once, so Stop discards the recording
        // instead of queuing it.
        this.isStopped = true;
        this.Complete();
    }

    /// <summary>
    /// Feeds empty audio data to sender.
    /// </summary>
    public void SendSilence()
    {
        for (int i = 0; i < 50; i++)
        {
            this.Write(AudioSilence.Chunk);
        }
    }

    /// <summary>
    /// The format given to the engine must match the buffered bytes: 16 kHz, 16-bit mono PCM is
    /// 16000 × 2 = 32000 bytes per second, block align 2.
    /// </summary>
    private void Recognize(Stream stream)
    {
        try
        {
            this.session.IsSendingData = true;
            // Rewind, since the writes left the position at the end of the buffer.
            stream.Seek(0, SeekOrigin.Begin);

            using (var engine = new SpeechRecognitionEngine(CultureInfo.GetCultureInfo(AppBootstrap.SettingsRoot.Recognition.WindowsRecognitionLanguage)))
            {
                engine.LoadGrammar(new DictationGrammar());
                // One long utterance is allowed, while 10 s of silence at the start or end ends
                // recognition.
                engine.BabbleTimeout = TimeSpan.FromHours(1);
                engine.EndSilenceTimeout = TimeSpan.FromSeconds(10);
                engine.InitialSilenceTimeout = TimeSpan.FromSeconds(10);
                engine.SetInputToAudioStream(stream, new System.Speech.AudioFormat.SpeechAudioFormatInfo(System.Speech.AudioFormat.EncodingFormat.Pcm, 16000, 16, 1, 32000, 2, null));
                var result = engine.Recognize();

                // No recognized speech: returns without adding a phrase and skips the Dispose call
                // below.
                if (result == null)
                    return;

                AppBootstrap.PhraseProcessor.Save(new PendingPhrase(result.Text, true, this.session));
            }

            stream.Dispose();
        }
        catch (Exception e)
        {
            this.session.Log(e, LogLevel.Normal);
        }
        finally
        {
            this.session.IsSendingData = false;
        }
    }
}
