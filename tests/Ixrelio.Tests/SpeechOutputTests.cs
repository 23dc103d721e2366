using System;
using System.Linq;
using System.Threading.Tasks;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Ixrelio.Server;
using Xunit;

/// <summary>
/// Spoken replies through the Yandex and Acapela engines, created by SpeechQueue from the chosen
/// service, against the speech stand-in of stubs/Server on a loopback port. The playback device
/// itself (WaveOut) is Windows only, so a reply counts as played once SpeechQueue starts a player
/// for the audio it got.
/// </summary>
[Collection("Program state")]   // the schedule clock, the local-site addresses and AppBootstrap's settings are shared
public class SpeechOutputTests
{
    /// <summary>
    /// Speaks one reply as AppBootstrap joins SpeechQueue, with the program's recognition settings
    /// (which the engines read); returns the players started and the log.
    /// </summary>
    private static async Task<(int players, NotificationLog log)> Speak(Action<RecognitionSettings> choose)
    {
        PanelsTests.BuildServices();
        var (app, url) = TestServer.Start();
        string yandex = YandexSpeechEngine.ServiceUrl, acapela = AcapelaSpeechEngine.ServiceUrl;
        // What -localSite does, with this test's port in place of the local site's.
        YandexSpeechEngine.ServiceUrl = AcapelaSpeechEngine.ServiceUrl = url;
        try
        {
            var log = new NotificationLog();
            var settings = AppBootstrap.SettingsRoot;
            choose(settings.Recognition);

            var speech = new SpeechQueue();
            var notifier = new CommandsTabServiceTests.SilentNotifier();
            speech.Initialize(new ServerApi(url, url), settings.Recognition, settings.Speech, notifier, notifier, log);
            int players = 0;
            speech.QueueChanged += (sender, e) => { if (speech.HasActiveSpeech) players++; };

            await speech.SynthesizeAndPlayAsync("Good morning, the kettle is on.");
            await Task.Delay(300);   // the log adds its entries on the thread pool
            return (players, log);
        }
        finally
        {
            YandexSpeechEngine.ServiceUrl = yandex;
            AcapelaSpeechEngine.ServiceUrl = acapela;
            await app.StopAsync();
        }
    }

    private static void AssertPlayed((int players, NotificationLog log) reply)
    {
        Assert.Equal(1, reply.players);
        // Neither TextToSpeechError nor a failure of the audio it got (the device's own failure here is Extended).
        Assert.DoesNotContain(reply.log.Logs, entry => entry.Type == NotificationType.Error && entry.Level == LogLevel.Normal);
    }

    [Fact]
    public async Task YandexReplyIsSynthesizedWithTheKeyAndPlayed()
    {
        AssertPlayed(await Speak(recognition =>
        {
            recognition.TextToSpeechService = VoiceService.Yandex;
            recognition.YandexSpeechKitKey = "my-speechkit-key";
        }));
    }

    [Fact]
    public async Task AcapelaReplyIsSynthesizedWithTheAccountAndPlayed()
    {
        AssertPlayed(await Speak(recognition =>
        {
            recognition.TextToSpeechService = VoiceService.Acapela;
            recognition.AcapelaLogin = "ACCOUNT";
            recognition.AcapelaApp = "APPLICATION";
            recognition.AcapelaPass = "secret";
            recognition.AcapelaVoice = "rachel22k";
        }));
    }
}
