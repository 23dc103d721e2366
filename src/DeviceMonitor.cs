/*
 * Lists audio capture devices and raises DevicesChanged when Windows reports changes to audio
 * endpoints. The constructor creates a Core Audio enumerator and registers this object for
 * endpoint notifications; a failure there is ignored and leaves the enumerator null. LoadAllAsync
 * and LoadAsync run on the thread pool. The first matches legacy WaveIn devices to Core Audio
 * capture endpoints by name, and the second returns the default communications capture device.
 * Errors are logged and give a partial list or null instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NAudio.Wave;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

internal class DeviceMonitor : IMMNotificationClient, IDeviceNotificationClient {
    //-----------------------------------------------------------------------------------------------------------------
    public DeviceMonitor(Logger logger) {
        logger_ = logger;

        try {
            audioDeviceEnumerator_ = new MMDeviceEnumerator();
            // After registration, Core Audio calls the notification methods below on a thread of
            // its own.
            audioDeviceEnumerator_.RegisterEndpointNotificationCallback(this);
        }
        catch {
            // ignored
        }
    }



    //-----------------------------------------------------------------------------------------------------------------
    private readonly MMDeviceEnumerator audioDeviceEnumerator_;

    private readonly Logger logger_;

//====================================================================================================================
    public event EventHandler DevicesChanged;



    //-----------------------------------------------------------------------------------------------------------------
    public Task<List<NamedEntry>> LoadAllAsync() {
        // Enumeration runs on the thread pool, so the caller's thread is not blocked by device
        // queries.
        return Task.Run(() => GetDevices());
    }



    //-----------------------------------------------------------------------------------------------------------------
    public Task<NamedEntry> LoadAsync() {
        return Task.Run(() => GetDefaultDevice());
    }



    //-----------------------------------------------------------------------------------------------------------------
    private List<NamedEntry> GetDevices() {
        var result = new List<NamedEntry>();

        try {
            // WaveIn product names are limited to 31 characters, so each one is matched as a
            // prefix of the longer Core Audio friendly name. For example, "Microphone (High
            // Definition Aud" matches "Microphone (High Definition Audio Device)".
            var count = WaveInEvent.DeviceCount;
            for (var i = 0; i < count; i++) {
                var capabilities = WaveInEvent.GetCapabilities(i);

                try {
                    // The active capture endpoints are enumerated again for every WaveIn index.
                    var enumerateAudioEndPoints = audioDeviceEnumerator_.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Capture, DeviceState.Active);

                    // The break keeps only the first match per index. An index without a match
                    // adds nothing, and two indices can add the same endpoint.
                    foreach (var device in enumerateAudioEndPoints.Where(device => device.FriendlyName.StartsWith(capabilities.ProductName))) {
                        result.Add(new NamedEntry(device.ID, device.FriendlyName));
                        break;
                    }
                }
                catch (Exception error) {
                    // A failure for one index adds a "Use System Default" entry with a null id.
                    // With a null enumerator, this gives one such entry per WaveIn device.
                    result.Add(new NamedEntry(null, ResourceExtensions.GetResource("Use System Default")));
                    logger_.Log(error, LogLevel.Extended);
                }
            }
        }
        catch (Exception error) {
            logger_.Log(error, LogLevel.Extended);
        }

        return result;
    }



    //-----------------------------------------------------------------------------------------------------------------
    private NamedEntry GetDefaultDevice() {
        try {
            // Role.Communications selects the default communications capture device, which can
            // differ from the default console device.
            var device = audioDeviceEnumerator_.GetDefaultAudioEndpoint(NAudio.CoreAudioApi.DataFlow.Capture, Role.Communications);
            return new NamedEntry(device.ID, device.FriendlyName);
        }
        catch (Exception error) {
            logger_.Log(error, LogLevel.Extended);
        }

        // Null means no default capture device was found or the enumerator could not be used.
        return null;
    }



    //=================================================================================================================
    public void OnDeviceStateChanged(string deviceId, DeviceState newState) {
        // Every change is reported as the same event with this as sender and null args, so
        // subscribers must reload to learn what changed.
        DevicesChanged?.Invoke(this, null);
    }



    //-----------------------------------------------------------------------------------------------------------------
    public void OnDeviceAdded(string pwstrDeviceId) {
        DevicesChanged?.Invoke(this, null);
    }



    //-----------------------------------------------------------------------------------------------------------------
    public void OnDeviceRemoved(string deviceId) {
        DevicesChanged?.Invoke(this, null);
    }



    //-----------------------------------------------------------------------------------------------------------------
    public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId) {
        // Default-device changes for playback endpoints are ignored; any other data flow raises
        // the event.
        if (flow != NAudio.CoreAudioApi.DataFlow.Render) {
            DevicesChanged?.Invoke(this, null);
        }
    }



    //-----------------------------------------------------------------------------------------------------------------
    public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key) {
    }
}
