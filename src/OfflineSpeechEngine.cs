/// <summary>
/// Speech output that needs no service (VoiceService.Offline): the default voice installed in
/// Windows, as the offline recognizer uses the Windows engine too.
/// </summary>
internal class OfflineSpeechEngine : WindowsSpeechEngine
{
    protected override string VoiceName => null;
}
