using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Ixrelio.Common.Enums;
using Ixrelio.Secure;

/// <summary>
/// Turns the microphone stream into utterances. Every captured chunk is measured against the
/// silence level: a loud stretch that lasts long enough (Preparing) starts a recording session that
/// is streamed to the recognizer the recognition settings choose (Recording) until a pause ends it;
/// the recognizer hands the phrase on to PhraseProcessor. With the record button on
/// (IsCtrlRecordStarter) nothing starts by itself and recording runs from Listen to StopListen.
/// Input is Paused while voice commands and dictation are both off, while the program speaks, and,
/// with IsPauseRecordingOnLoudSound, while the speakers are loud. The levels feed the meter.
/// </summary>
internal class CommandDispatcher
{
    /// <summary>A loud stretch must last this long before it is recorded.</summary>
    private const double PreparingMilliseconds = 200;

    /// <summary>Silence that ends an utterance (and drops a loud stretch still in Preparing).</summary>
    private const double PauseMilliseconds = 800;

    /// <summary>Audio kept from just before the loud stretch, so the first syllable is not cut.</summary>
    private const double PreRollMilliseconds = 300;

    private const double MaxRecordingMilliseconds = 15000;

    private AudioHost audioHost;
    private SpeechQueue speechQueue;
    private VoiceInputSettings voiceSettings;
    private RecognitionSettings recognitionSettings;
    private Logger logger;
    private double bytesPerMillisecond;

    private volatile bool listenRequested;
    private bool isManual;
    private bool hasSilenceLevel;

    private IAudioSink recognizer;
    private VoiceService recognizerService;
    private RecordingSession session;

    private readonly List<byte[]> buffered = new List<byte[]>();
    private double bufferedMilliseconds;
    private double loudMilliseconds;
    private double silentMilliseconds;
    private double recordedMilliseconds;

    /// <summary>Level of the last microphone chunk, 0-100 (100 is full scale, 20 dB a step of 20).</summary>
    public double MicrophoneLevel { get; private set; }

    /// <summary>Peak level of the speakers, 0-100.</summary>
    public double SpeakersLevel { get; private set; }

    /// <summary>The background level of the microphone, followed while nobody speaks.</summary>
    public double SilenceLevel { get; private set; }

    /// <summary>How far above the silence level a chunk counts as speech.</summary>
    public double SpeechMargin => 10;

    /// <summary>Speakers level above which the speakers count as too loud.</summary>
    public double SpeakersLimit => 30;

    public ProgressEventArgs SpeechState { get; private set; }

    public event EventHandler<ProgressEventArgs> StateChanged;

    public void Initialize(AudioHost audioHost, AudioConfig audioConfig, SpeechQueue speechQueue, VoiceInputSettings voiceSettings, RecognitionSettings recognitionSettings, Logger logger)
    {
        this.audioHost = audioHost;
        this.speechQueue = speechQueue;
        this.voiceSettings = voiceSettings;
        this.recognitionSettings = recognitionSettings;
        this.logger = logger;
        this.bytesPerMillisecond = audioConfig.SampleRate * (audioConfig.BitsPerSample / 8) * audioConfig.Channels / 1000.0;

        audioHost.AudioCaptured += OnAudioCaptured;
    }

    /// <summary>Starts recording with the next captured chunk (record button pressed).</summary>
    public void Listen()
    {
        listenRequested = true;
    }

    /// <summary>Ends the recording Listen started (record button released).</summary>
    public void StopListen()
    {
        listenRequested = false;
    }

    /// <summary>
    /// Runs on the capture thread for every chunk; all state changes happen here, so Listen,
    /// StopListen and the settings only leave flags for it.
    /// </summary>
    internal void OnAudioCaptured(byte[] chunk)
    {
        try
        {
            Process(chunk);
        }
        catch (Exception ex)
        {
            logger.Log(ex, LogLevel.Normal);
        }
    }

    private void Process(byte[] chunk)
    {
        double milliseconds = chunk.Length / bytesPerMillisecond;

        MicrophoneLevel = MeasureLevel(chunk);
        SpeakersLevel = audioHost.GetSpeakersLevel();

        if (!voiceSettings.IsVoiceCommandsEnabled && !voiceSettings.IsVoiceDialingEnabled)
        {
            EndRecording(RecordingStatus.Stopped);
            Drop();
            SetState(ProgressEventArgs.Paused);
            return;
        }

        if (listenRequested)
        {
            if (session == null)
            {
                Buffer(chunk, milliseconds);
                BeginRecording();
            }
            else
            {
                Record(chunk, milliseconds);
            }

            isManual = true;
            return;
        }

        if (isManual)
        {
            Record(chunk, milliseconds);
            EndRecording(recordedMilliseconds < PreparingMilliseconds ? RecordingStatus.CancelledBecauseTooShort : RecordingStatus.Stopped);
            return;
        }

        if (speechQueue.HasActiveSpeech || voiceSettings.IsPauseRecordingOnLoudSound && SpeakersLevel > SpeakersLimit)
        {
            EndRecording(RecordingStatus.CancelledBecauseOfLoudSound);
            Drop();
            SetState(ProgressEventArgs.Paused);
            return;
        }

        if (voiceSettings.IsCtrlRecordStarter)
        {
            Drop();
            UpdateSilenceLevel();
            SetState(ProgressEventArgs.Working);
            return;
        }

        bool isSpeech = hasSilenceLevel && MicrophoneLevel > SilenceLevel + SpeechMargin;

        switch (SpeechState)
        {
            case ProgressEventArgs.Recording:
                Record(chunk, milliseconds);
                silentMilliseconds = isSpeech ? 0 : silentMilliseconds + milliseconds;

                if (recordedMilliseconds >= MaxRecordingMilliseconds)
                    EndRecording(RecordingStatus.StoppedBecauseTooLong);
                else if (silentMilliseconds >= PauseMilliseconds)
                    EndRecording(RecordingStatus.Stopped);
                break;

            case ProgressEventArgs.Preparing:
                Buffer(chunk, milliseconds);

                if (isSpeech)
                    loudMilliseconds += milliseconds;
                else
                    silentMilliseconds += milliseconds;

                if (loudMilliseconds >= PreparingMilliseconds)
                {
                    BeginRecording();
                }
                else if (silentMilliseconds >= PreparingMilliseconds)
                {
                    // Too short to be speech (a click, a knock): dropped without a session.
                    Drop();
                    SetState(ProgressEventArgs.Working);
                }
                break;

            default:
                Buffer(chunk, milliseconds);
                TrimBuffer();

                if (isSpeech)
                {
                    loudMilliseconds = milliseconds;
                    silentMilliseconds = 0;
                    SetState(ProgressEventArgs.Preparing);
                }
                else
                {
                    UpdateSilenceLevel();
                    SetState(ProgressEventArgs.Working);
                }
                break;
        }
    }

    /// <summary>
    /// Level of 16-bit samples on a 0-100 scale: 100 + dB of the RMS against full scale, so full
    /// scale is 100, an RMS of 1000 about 70 and of 100 about 50.
    /// </summary>
    internal static double MeasureLevel(byte[] chunk)
    {
        int samples = chunk.Length / 2;
        if (samples == 0)
            return 0;

        double sum = 0;
        for (int i = 0; i < samples; i++)
        {
            double sample = (short)(chunk[2 * i] | (chunk[2 * i + 1] << 8));
            sum += sample * sample;
        }

        double rms = Math.Sqrt(sum / samples);
        if (rms < 1)
            return 0;

        return Math.Max(0, Math.Min(100, 100 + 20 * Math.Log10(rms / 32768.0)));
    }

    /// <summary>
    /// Follows the background level while nobody speaks: quickly down, slowly up, so speech that
    /// starts gradually does not lift the silence level above itself.
    /// </summary>
    private void UpdateSilenceLevel()
    {
        if (!hasSilenceLevel)
        {
            SilenceLevel = MicrophoneLevel;
            hasSilenceLevel = true;
            return;
        }

        double rate = MicrophoneLevel < SilenceLevel ? 0.3 : 0.05;
        SilenceLevel += (MicrophoneLevel - SilenceLevel) * rate;
    }

    /// <summary>
    /// The recognizer for the service chosen in the settings: Bing/Azure over HTTP, the Windows
    /// offline engine for Windows and Offline, the streaming service for the others.
    /// </summary>
    internal static IAudioSink CreateRecognizer(VoiceService service)
    {
        switch (service)
        {
            case VoiceService.Microsoft:
            case VoiceService.Azure:
                return new RecognitionSession();
            case VoiceService.Windows:
            case VoiceService.Offline:
                return new RecordedAudioRecognizer();
            default:
                return new SpeechStreamingSession();
        }
    }

    private void BeginRecording()
    {
        var service = recognitionSettings.RecognitionService;
        if (recognizer == null || recognizerService != service)
        {
            recognizer?.Dispose();
            recognizer = CreateRecognizer(service);
            recognizerService = service;
        }

        session = CreateSession();
        session.SetStatus(RecordingStatus.Recording);
        recognizer.Start(session);

        recordedMilliseconds = 0;
        silentMilliseconds = 0;
        foreach (var chunk in buffered)
            recognizer.Write(chunk);

        recordedMilliseconds = bufferedMilliseconds;
        buffered.Clear();
        bufferedMilliseconds = 0;

        SetState(ProgressEventArgs.Recording);
    }

    private static RecordingSession CreateSession()
    {
        // The log viewer shows the sessions, so the list changes on the UI thread.
        RecordingSession created = null;
        AppEnvironment.RunOnUiThread(() => created = AppBootstrap.DiagnosticsLogger.CreateRecordingSession(), DispatcherPriority.Normal);
        return created ?? new RecordingSession();
    }

    private void Record(byte[] chunk, double milliseconds)
    {
        recognizer?.Write(chunk);
        recordedMilliseconds += milliseconds;
    }

    /// <summary>
    /// Ends the current recording, if any. A finished utterance gets two seconds of silence and is
    /// completed, so the recognizer returns its phrase; a cancelled one is stopped and gives none.
    /// </summary>
    private void EndRecording(RecordingStatus status)
    {
        isManual = false;

        if (session == null)
            return;

        session.SetStatus(status);

        if (status == RecordingStatus.Stopped || status == RecordingStatus.StoppedBecauseTooLong)
        {
            recognizer.SendSilence();
            recognizer.Complete();
        }
        else
        {
            recognizer.Stop();
        }

        session = null;
        Drop();
        SetState(ProgressEventArgs.Working);
    }

    private void Buffer(byte[] chunk, double milliseconds)
    {
        buffered.Add(chunk);
        bufferedMilliseconds += milliseconds;
    }

    private void TrimBuffer()
    {
        while (buffered.Count > 1 && bufferedMilliseconds - buffered[0].Length / bytesPerMillisecond >= PreRollMilliseconds)
        {
            bufferedMilliseconds -= buffered[0].Length / bytesPerMillisecond;
            buffered.RemoveAt(0);
        }
    }

    private void Drop()
    {
        buffered.Clear();
        bufferedMilliseconds = 0;
        loudMilliseconds = 0;
        silentMilliseconds = 0;
        recordedMilliseconds = 0;
    }

    private void SetState(ProgressEventArgs state)
    {
        if (SpeechState == state)
            return;

        SpeechState = state;
        StateChanged?.Invoke(this, state);
    }
}
