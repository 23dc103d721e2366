namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Message the "-hooks" process (HooksService) sends to the app (HooksServiceClient) over the pipe
    /// IxrelioHookService.
    /// </summary>
    public enum HooksMessageType
    {
        StartSleep,
        EndSleep,
        MouseDown,
        MouseUp,
        ActivationHotkeyDown,
        CommunicationHotkeyDown,
        VoiceCommandsHotkeyDown,
        VoiceDialingHotkeyDown
    }
}
