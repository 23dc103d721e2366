/*
 * Plays one sound through an NAudio WaveOutEvent and then tears itself down. Each play method
 * wraps its source in a WaveStream held in waveStream_: a file path, an in-memory WAV or MP3 byte
 * array, or a raw PCM stream. WriteAsync then initializes and starts the output device with that
 * stream. When playback stops, or any step fails, ReleaseAsync disposes the stream, reports to the
 * owner through onDispose_, and disposes the output device after a short delay. ReleaseAsync
 * unsubscribes the stop handler and disposes the device, so an instance serves a single playback.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Ixrelio.Common.Enums;
using NAudio.Wave;

internal class AudioPlayer {
    public AudioPlayer(ServerApi server, Logger logger, Action<AudioPlayer> onDispose) {
        server_ = server;
        logger_ = logger;
        onDispose_ = onDispose;
        // Because of this subscription, the end of playback, whether natural or forced, leads to
        // ReleaseAsync.
        waveOut_.PlaybackStopped += OnPlaybackStopped;
    }



    //-----------------------------------------------------------------------------------------------------------------
    private WaveStream waveStream_;

    private readonly Action<AudioPlayer> onDispose_;

    private readonly Logger logger_;

    private readonly ServerApi server_;

    /// <summary>
    /// Created with the instance and disposed only through DisposeWaveOut at the end of
    /// ReleaseAsync.
    /// </summary>
    private readonly WaveOutEvent waveOut_ = new WaveOutEvent();


    //-----------------------------------------------------------------------------------------------------------------
    private void OnPlaybackStopped(object sender, StoppedEventArgs e) {
        // ReleaseAsync is async void, so the handler returns at once and the release finishes
        // later.
        ReleaseAsync();
    }



    //-----------------------------------------------------------------------------------------------------------------
    public async void ReleaseAsync() {
        // Unsubscribing first means that stopping or disposing the device later in this release
        // does not call ReleaseAsync again.
        waveOut_.PlaybackStopped -= OnPlaybackStopped;

        try {
            // waveStream_ is still null when no reader was created, for example when PlayFileAsync
            // found no file, and the null check skips it.
            waveStream_?.Dispose();
        }
        catch (Exception error) {
            logger_.Log(error, LogLevel.Extended);
        }

        // The owner's callback (SpeechQueue removes the player from its list) runs before the
        // device is disposed.
        onDispose_?.Invoke(this);

        try {
            // Device disposal waits 100 ms and then runs on the thread pool; any failure in this
            // part is swallowed.
            await Task.Delay(100);
            await Task.Run(DisposeWaveOut);
        }
        catch {
            // ignored
        }
    }



    //-----------------------------------------------------------------------------------------------------------------
    public async Task PlayFileAsync(string fileName) {
        // Every branch that calls PlayFile returns immediately, so the release after the catch
        // runs only when nothing was played or an exception was caught. A played file is released
        // later by the stop event.
        try {
            // Voice file already existing, play it and return.
            if (File.Exists(fileName)) {
                PlayFile(fileName);
                return;
            }

            // Looking for a generated file in the sounds folder.
            var soundFile = Path.Combine(AppEnvironment.SoundsFolder, $"{fileName}.mp3");
            // Files of 500 bytes or less are treated as unusable, so a 300-byte file here falls
            // through to the next source. For fileName "hello" this path is
            // SoundsFolder\hello.mp3.
            if (File.Exists(soundFile) && new FileInfo(soundFile).Length > 500) {
                PlayFile(soundFile);
                return;
            }

            // Looking for windows-generated MP3, just in case.
            var windowsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Speech", $"{fileName}TTS.mp3");
            if (File.Exists(windowsFile)) {
                PlayFile(windowsFile);
                return;
            }

            // After the download, the recheck looks at the same sounds-folder path with the same
            // 500-byte floor.
            await Task.Run(() => server_.DownloadSound(fileName));

            if (File.Exists(soundFile) && new FileInfo(soundFile).Length > 500) {
                PlayFile(soundFile);
                return;
            }

            // Reached only when no source yielded a playable file; the user sees a five-second
            // error notice that names the file.
            AppBootstrap.Messenger.Notify(ResourceExtensions.GetResource("SoundFileNotFound") + "\r\n" + fileName, NotificationType.Error, 5d, null, false);
        }
        catch (Exception error) {
            logger_.Log(error, LogLevel.Normal);
        }

        // Release the player to free the playback queue.
        ReleaseAsync();
    }



    //-----------------------------------------------------------------------------------------------------------------
    public void PlayBytes(byte[] data, bool isWav) {
        try {
            // The reader wraps the caller's array in a MemoryStream; isWav alone decides how the
            // bytes are parsed.
            var stream = new MemoryStream(data);

            if (isWav) {
                waveStream_ = new WaveFileReader(stream);
            }
            else {
                // MP3 frames are decoded with the ACM frame decompressor for whatever frame format
                // the reader reports.
                waveStream_ = new Mp3FileReaderBase(stream, format => new AcmMp3FrameDecompressor(format));
            }

            WriteAsync();
        }
        catch (Exception error) {
            logger_.Log(error, LogLevel.Extended);
            // Releasing on error still runs the owner callback, so a failed player leaves the
            // active list.
            ReleaseAsync();
        }
    }



    //-----------------------------------------------------------------------------------------------------------------
    public void PlayStream(MemoryStream stream) {
        try {
            // Rewinds so playback starts at the first sample even if the stream was left at its
            // end after being written.
            stream.Position = 0;

            // The bytes are read as headerless PCM at 16000 Hz, mono, 16-bit (NAudio's default bit
            // depth for this constructor), which is 32000 bytes per second.
            waveStream_ = new RawSourceWaveStream(stream, new WaveFormat(16000, 1));
            WriteAsync();
        }
        catch (Exception error) {
            logger_.Log(error, LogLevel.Extended);
            ReleaseAsync();
        }
    }



    //-----------------------------------------------------------------------------------------------------------------
    public void PlayFile(string fileName) {
        try {
            // The extension check is case-sensitive: "a.mp3" is read as MP3, while "a.MP3" goes to
            // WaveFileReader.
            if (fileName.EndsWith(".mp3")) {
                waveStream_ = new Mp3FileReaderBase(fileName, format => new AcmMp3FrameDecompressor(format));
            }
            else {
                waveStream_ = new WaveFileReader(fileName);
            }

            WriteAsync();
        }
        catch {
            // Failures here are not logged; the player is only released.
            ReleaseAsync();
        }
    }



    //-----------------------------------------------------------------------------------------------------------------
    private void WriteAsync() {
        try {
            // Play returns at once and playback continues on NAudio's own thread, ending in
            // PlaybackStopped.
            waveOut_.Init(waveStream_);
            waveOut_.Play();
        }
        catch (Exception error) {
            logger_.Log(error, LogLevel.Extended);
            ReleaseAsync();
        }
    }



    //-----------------------------------------------------------------------------------------------------------------
    private void DisposeWaveOut() {
        waveOut_?.Dispose();
    }
}
