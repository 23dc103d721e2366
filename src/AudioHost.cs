using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixrelio.Common.Enums;
using NAudio.CoreAudioApi;
using NAudio.Wave;

/// <summary>
/// Owns the microphone. Keeps the list of capture devices up to date through DeviceMonitor, records
/// from the device chosen in the audio settings (the system default when none is chosen or it is
/// gone) in the AudioConfig format and hands every captured chunk to AudioCaptured. It also reads
/// the level of the default speakers for the dispatcher.
/// </summary>
internal class AudioHost
{
    /// <summary>waveIn number of the system default capture device (WAVE_MAPPER).</summary>
    private const int DefaultDeviceNumber = -1;

    private readonly object sync = new object();

    private AudioConfig config;
    private DeviceMonitor monitor;
    private AudioData audioData;
    private INotifier notifier;
    private Logger logger;

    private WaveInEvent waveIn;
    private NamedEntry openedDevice;
    private MMDevice speakers;

    public List<NamedEntry> AudioDevices { get; private set; } = new List<NamedEntry>();

    /// <summary>Raised after the device list was read again; listeners read AudioDevices anew.</summary>
    public event EventHandler AudioDeviceChanged;

    /// <summary>One buffer of captured audio, a new array each time.</summary>
    public event Action<byte[]> AudioCaptured;

    public void Initialize(AudioConfig config, DeviceMonitor monitor, AudioData audioData, INotifier notifier, Logger logger)
    {
        this.config = config;
        this.monitor = monitor;
        this.audioData = audioData;
        this.notifier = notifier;
        this.logger = logger;

        monitor.DevicesChanged += (sender, e) => RefreshDevices();
        RefreshDevices();
    }

    /// <summary>
    /// Peak level of the default playback device on a 0-100 scale; 0 when it cannot be read.
    /// </summary>
    public double GetSpeakersLevel()
    {
        try
        {
            return (speakers?.AudioMeterInformation.MasterPeakValue ?? 0f) * 100.0;
        }
        catch
        {
            return 0;
        }
    }

    private async void RefreshDevices()
    {
        try
        {
            AudioDevices = await monitor.LoadAllAsync() ?? new List<NamedEntry>();

            OpenSpeakers();
            StartCapture();

            AudioDeviceChanged?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            logger.Log(ex, LogLevel.Normal);
        }
    }

    private void OpenSpeakers()
    {
        try
        {
            using (var enumerator = new MMDeviceEnumerator())
            {
                speakers = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            }
        }
        catch (Exception ex)
        {
            speakers = null;
            logger.Log(ex, LogLevel.Extended);
        }
    }

    /// <summary>
    /// Stops the running capture and starts one on the chosen device. A failure (no microphone, the
    /// device busy) is logged and shown; capture starts again when the devices change.
    /// </summary>
    private void StartCapture()
    {
        lock (sync)
        {
            StopCapture();

            var device = audioData?.AudioDevice;
            openedDevice = device;

            try
            {
                var capture = new WaveInEvent
                {
                    DeviceNumber = FindDeviceNumber(device),
                    WaveFormat = new WaveFormat(config.SampleRate, config.BitsPerSample, config.Channels),
                    BufferMilliseconds = config.BufferMilliseconds,
                    NumberOfBuffers = config.BufferCount
                };

                capture.DataAvailable += OnDataAvailable;
                capture.RecordingStopped += OnRecordingStopped;
                capture.StartRecording();
                waveIn = capture;

                logger.Log("Audio capture started: " + (device?.Name ?? "default device"), NotificationType.Info, LogLevel.Extended);
            }
            catch (Exception ex)
            {
                logger.Log(ex, LogLevel.Normal);
                notifier.Notify(ex.Message, NotificationType.Error, 5d, null, false);
            }
        }
    }

    private void StopCapture()
    {
        var capture = waveIn;
        waveIn = null;

        if (capture == null)
            return;

        capture.DataAvailable -= OnDataAvailable;
        capture.RecordingStopped -= OnRecordingStopped;

        try
        {
            capture.StopRecording();
            capture.Dispose();
        }
        catch (Exception ex)
        {
            logger.Log(ex, LogLevel.Extended);
        }
    }

    /// <summary>
    /// The waveIn number of a device from the list: waveIn product names may be cut short, so the
    /// endpoint name must start with it (the rule DeviceMonitor lists devices by).
    /// </summary>
    private static int FindDeviceNumber(NamedEntry device)
    {
        if (device?.ID == null || device.Name == null)
            return DefaultDeviceNumber;

        for (int i = 0; i < WaveInEvent.DeviceCount; i++)
        {
            if (device.Name.StartsWith(WaveInEvent.GetCapabilities(i).ProductName))
                return i;
        }

        return DefaultDeviceNumber;
    }

    private void OnDataAvailable(object sender, WaveInEventArgs e)
    {
        // The settings hold the chosen device without change events, so a new choice is noticed
        // here and the capture moves to it off the capture thread.
        if (!Equals(audioData?.AudioDevice, openedDevice))
        {
            openedDevice = audioData?.AudioDevice;
            Task.Run(() => StartCapture());
            return;
        }

        var chunk = new byte[e.BytesRecorded];
        Buffer.BlockCopy(e.Buffer, 0, chunk, 0, e.BytesRecorded);

        try
        {
            AudioCaptured?.Invoke(chunk);
        }
        catch (Exception ex)
        {
            logger.Log(ex, LogLevel.Normal);
        }
    }

    private void OnRecordingStopped(object sender, StoppedEventArgs e)
    {
        // Stops on its own when the device is unplugged; DevicesChanged then starts it again.
        if (e.Exception != null)
            logger.Log(e.Exception, LogLevel.Extended);
    }
}
