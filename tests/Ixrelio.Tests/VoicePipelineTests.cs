using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Ixrelio.Secure;
using Xunit;

public class VoicePipelineTests
{
    [Fact]
    public void PhraseMatcherMatchesCustomChecksOrPhrasesIgnoringCaseWhoseConditionHolds()
    {
        var matcher = new PhraseMatcher();
        bool running = false;
        matcher.AddPhrase(new PhraseCheck("Stop", () => running));

        Assert.False(matcher.Matches("stop"));
        running = true;
        Assert.True(matcher.Matches("STOP"));
        Assert.False(matcher.Matches("stop now"));
        Assert.False(matcher.HasMatchers);

        matcher.AddMatcher(text => throw new InvalidOperationException());
        Assert.True(matcher.HasMatchers);
        Assert.False(matcher.Matches("stop"));
    }

    private class Runner : ITaskRunner
    {
        public readonly List<string> Phrases = new List<string>();

        public bool Run(PendingPhrase phrase, IntentRequest request, bool force = false, List<StaticVariable> variables = null)
        {
            lock (Phrases)
                Phrases.Add(phrase.Text);
            return true;
        }
    }

    [Fact]
    public async Task WhileDonePhrasesAreAwaitedOtherPhrasesAreDroppedAndAWaitingCallerTakesThePhrase()
    {
        var matcher = new PhraseMatcher();
        Func<string, bool> isDone = text => text == "done";
        matcher.AddMatcher(isDone);
        var runner = new Runner();
        // The processor's queue loop never ends; started off the test's context, xunit does not wait for it.
        var processor = await Task.Run(() => new PhraseProcessor());
        processor.Initialize(new CommandsTabServiceTests.SilentNotifier(), matcher, runner);

        processor.Save(new PendingPhrase("something else", true, new RecordingSession()));
        var done = new RecordingSession();
        processor.Save(new PendingPhrase("done", false, done));
        processor.Save(new PendingPhrase("done", true, done));
        Assert.Equal(NotificationType.Normal, done.Notification.Type);

        matcher.RemoveMatcher(isDone);
        var waiting = processor.LoadAsync();
        processor.Save(new PendingPhrase("reply text", true, new RecordingSession()));
        Assert.Equal("reply text", (await waiting).Text);
        await Task.Delay(100);
        Assert.Empty(runner.Phrases);
    }

    private static byte[] Tone(int amplitude)
    {
        // 40 ms of 16 kHz 16-bit mono: 640 samples alternating +/- amplitude.
        var chunk = new byte[1280];
        for (int i = 0; i < 640; i++)
        {
            short sample = (short)(i % 2 == 0 ? amplitude : -amplitude);
            chunk[2 * i] = (byte)(sample & 0xFF);
            chunk[2 * i + 1] = (byte)((sample >> 8) & 0xFF);
        }
        return chunk;
    }

    [Fact]
    public void DispatcherPreparesOnLoudSoundDropsShortOnesAndPausesWhenVoiceInputIsOff()
    {
        Assert.Equal(0, CommandDispatcher.MeasureLevel(new byte[1280]));
        Assert.Equal(100, CommandDispatcher.MeasureLevel(Tone(short.MaxValue)), 1);

        var voice = new VoiceInputSettings { IsVoiceCommandsEnabled = true, IsVoiceDialingEnabled = true };
        var dispatcher = new CommandDispatcher();
        dispatcher.Initialize(new AudioHost(), new AudioCapture(16000, 16, 1, 40, 4), new SpeechQueue(), voice, new RecognitionSettings(), new NotificationLog());
        var states = new List<ProgressEventArgs>();
        dispatcher.StateChanged += (sender, state) => states.Add(state);

        for (int i = 0; i < 5; i++)
            dispatcher.OnAudioCaptured(Tone(30));
        Assert.Equal(ProgressEventArgs.Working, dispatcher.SpeechState);

        // 80 ms of speech is less than the 200 ms an utterance needs, so it is dropped.
        dispatcher.OnAudioCaptured(Tone(3000));
        dispatcher.OnAudioCaptured(Tone(3000));
        for (int i = 0; i < 6; i++)
            dispatcher.OnAudioCaptured(Tone(30));

        voice.IsVoiceCommandsEnabled = false;
        voice.IsVoiceDialingEnabled = false;
        dispatcher.OnAudioCaptured(Tone(3000));

        Assert.Equal(new[] { ProgressEventArgs.Preparing, ProgressEventArgs.Working, ProgressEventArgs.Paused }, states);
        Assert.True(dispatcher.MicrophoneLevel > dispatcher.SilenceLevel + dispatcher.SpeechMargin);
    }

    [Fact]
    public async System.Threading.Tasks.Task DispatcherUsesTheRecognizerOfTheChosenService()
    {
        Assert.IsType<RecognitionSession>(CommandDispatcher.CreateRecognizer(VoiceService.Microsoft));
        // Built off the test's synchronization context: the recognizer's queue consumer never ends,
        // and xunit would wait for it.
        Assert.IsType<RecordedAudioRecognizer>(await System.Threading.Tasks.Task.Run(() => CommandDispatcher.CreateRecognizer(VoiceService.Offline)));
        Assert.IsType<RecordedAudioRecognizer>(await System.Threading.Tasks.Task.Run(() => CommandDispatcher.CreateRecognizer(VoiceService.Windows)));
        Assert.IsType<SpeechStreamingSession>(CommandDispatcher.CreateRecognizer(VoiceService.Google));
    }
}
