/*
 * Tracks the AudioPlayer instances now in use and starts new speech. Initialize must run first,
 * because the other methods use the server, settings, notifiers and logger it stores. Each way of
 * speaking creates a player through GetNewPlayback, which adds it to activePlayers and raises
 * QueueChanged. The player's release callback removes it again after 200 ms and raises
 * QueueChanged once more. SynthesizeAndPlayAsync resolves a text-to-speech engine from settings
 * through SetTTS and plays the bytes that engine returns, while the mute setting turns text into a
 * notification instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Ixrelio.Common.Enums;
using Jaldenex;

internal sealed class SpeechQueue {
    //=================================================================================================================
    public readonly List<AudioPlayer> activePlayers = [];

    private ServerApi server_;

    /// <summary>
    /// Cached engine; SetTTS replaces it when the configured service changes.
    /// </summary>
    private IResourceLoader textToSpeech_;

    private RecognitionSettings appSettings_;

    private VoiceInputSettings voiceSettings_;

    private INotifier notificationManager_;

    private INotifier muteNotifier_;

    private Logger logger_;



    //-----------------------------------------------------------------------------------------------------------------
    public bool HasActiveSpeech => activePlayers.Count > 0;

    /// <summary>
    /// Raised with a null sender and null args whenever a player is added or removed.
    /// </summary>
    public event EventHandler QueueChanged;



    //-----------------------------------------------------------------------------------------------------------------
    public void Initialize(ServerApi server, RecognitionSettings appSettings, VoiceInputSettings voiceSettings, INotifier notificationManager, INotifier muteNotifier, Logger logger) {
        server_ = server;
        appSettings_ = appSettings;
        voiceSettings_ = voiceSettings;
        notificationManager_ = notificationManager;
        muteNotifier_ = muteNotifier;
        logger_ = logger;
    }



    //-----------------------------------------------------------------------------------------------------------------
    public void SpeakText(string text) {
        // When muted, the text is shown for three seconds with a "MuteVoice" prefix and nothing is
        // played.
        if (voiceSettings_.IsMuteVoice) {
            muteNotifier_.Notify("MuteVoice\r\n" + text, NotificationType.Info, 3d, null, false);
            return;
        }

        var playback = GetNewPlayback();
        // Wait blocks the caller until the file is found or downloaded and playback has started,
        // not until the audio ends.
        playback.PlayFileAsync(text).Wait();
    }



    //-----------------------------------------------------------------------------------------------------------------
    public void SpeakStream(MemoryStream stream) {
        var playback = GetNewPlayback();
        // This path plays without checking IsMuteVoice.
        playback.PlayStream(stream);
    }



    //-----------------------------------------------------------------------------------------------------------------
    public void StopAll() {
        // Iterates over a copy, because each release leads to a callback that removes entries from
        // activePlayers.
        foreach (var playback in activePlayers.ToArray()) {
            playback.ReleaseAsync();
        }
    }



    //-----------------------------------------------------------------------------------------------------------------
    private AudioPlayer GetNewPlayback() {
        // Passing OnPlaybackStopped as the dispose callback makes every player report back when it
        // is released.
        var playback = new AudioPlayer(server_, logger_, OnPlaybackStopped);
        activePlayers.Add(playback);

        QueueChanged?.Invoke(null, null);
        return playback;
    }



    //-----------------------------------------------------------------------------------------------------------------
    private async void OnPlaybackStopped(AudioPlayer playback) {
        try {
            // Removal waits 200 ms, so HasActiveSpeech stays true for that time after a player
            // starts releasing.
            await Task.Delay(200);

            activePlayers.Remove(playback);
            QueueChanged?.Invoke(null, null);
        }
        catch (Exception error) {
            logger_.Log(error, LogLevel.Normal);
        }
    }



    //-----------------------------------------------------------------------------------------------------------------
    public async Task SynthesizeAndPlayAsync(string text) {
        if (voiceSettings_.IsMuteVoice) {
            muteNotifier_.Notify(text, NotificationType.Info, 3d, null, false);
            return;
        }

        // Checked after the mute test, so muted blank text still produces a notification.
        if (String.IsNullOrWhiteSpace(text)) {
            logger_.Log("enter_the_text_to_play", NotificationType.Error, LogLevel.Normal);
            return;
        }

        // The engine is resolved on every call, so a settings change takes effect on the next
        // phrase.
        SetTTS();

        try {
            var data = await Task.Run(() => textToSpeech_.LoadBytes(text));
            // Results under 1000 bytes count as empty; for example, a 600-byte reply is logged and
            // not played.
            if (data.Length < 1000) {
                logger_.Log("The synthesized speech is empty", NotificationType.Error, LogLevel.Normal);
                return;
            }

            // The engine's IsWav flag tells PlayBytes whether to read the bytes as WAV or MP3.
            GetNewPlayback().PlayBytes(data, textToSpeech_.IsWav);
        }
        catch (Exception error) {
            logger_.Log(ResourceExtensions.GetResource("TextToSpeechError"), NotificationType.Error, LogLevel.Normal);
            logger_.Log(error, LogLevel.Normal);
        }
    }



    //-----------------------------------------------------------------------------------------------------------------
    private void SetTTS() {
        var service = this.appSettings_.TextToSpeechService;
        // Keeps the current engine when its type name equals the service name plus "SpeechEngine".
        // For example, VoiceService.Windows keeps an existing WindowsSpeechEngine.
        if (this.textToSpeech_?.GetType().Name == Enum.GetName(typeof(VoiceService), service) + "SpeechEngine") {
            return;
        }

        switch (service) {
            case VoiceService.Yandex:
                // Without a key, the user is notified for three seconds and GoogleTextToSpeech is
                // used instead.
                if (this.appSettings_.YandexSpeechKitKey.IsVoid()) {
                    this.notificationManager_.Notify(ResourceExtensions.GetResource("YandexSpeechKitKeyNullOrEmpty"), NotificationType.Error, 3d, null, false);
                    this.textToSpeech_ = new GoogleTextToSpeech();
                }
                else {
                    this.textToSpeech_ = new YandexSpeechEngine();
                }

                break;
            case VoiceService.Acapela:
                // All four settings are required; if any one is void, the engine falls back to
                // GoogleTextToSpeech.
                if (this.appSettings_.AcapelaApp.IsVoid() || this.appSettings_.AcapelaLogin.IsVoid() || this.appSettings_.AcapelaPass.IsVoid() || this.appSettings_.AcapelaVoice.IsVoid()) {
                    this.notificationManager_.Notify(ResourceExtensions.GetResource("AcapelaSettingsIsNotSet"), NotificationType.Error, 3d, null, false);
                    this.textToSpeech_ = new GoogleTextToSpeech();
                }
                else {
                    this.textToSpeech_ = new AcapelaSpeechEngine();
                }

                break;
            case VoiceService.Windows:
                if (this.appSettings_.WindowsVoice.IsVoid()) {
                    this.notificationManager_.Notify(ResourceExtensions.GetResource("WindowsVoiceNullOrEmpty"), NotificationType.Error, 3d, null, false);
                    this.textToSpeech_ = new GoogleTextToSpeech();
                }
                else {
                    this.textToSpeech_ = new WindowsSpeechEngine();
                }

                break;
            case VoiceService.ElevenLabs:
                this.textToSpeech_ = new LocalSpeechEngine();
                break;
            case VoiceService.Silero:
                this.textToSpeech_ = new CloudSpeechEngine();
                break;
            case VoiceService.Offline:
                this.textToSpeech_ = new OfflineSpeechEngine();
                break;
            case VoiceService.Google:
                this.textToSpeech_ = new GoogleTextToSpeech();
                break;
            // Any service value not listed above also gets GoogleTextToSpeech.
            default:
                this.textToSpeech_ = new GoogleTextToSpeech();
                break;
        }
    }
}
