using System.Runtime.InteropServices;
using NAudio.CoreAudioApi;

/// <summary>
/// Mutes the system sound output, so the speakers stay quiet while the user dictates.
/// </summary>
internal static class AudioControl
{
    /// <summary>
    /// Mutes or unmutes the default playback device. Does nothing when there is no playback
    /// device.
    /// </summary>
    public static void TurnMute(bool mute)
    {
        try
        {
            using (var enumerator = new MMDeviceEnumerator())
            using (MMDevice device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia))
            {
                device.AudioEndpointVolume.Mute = mute;
            }
        }
        catch (COMException)
        {
            // No default playback device (E_NOTFOUND).
        }
    }
}
