namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Message passed from the keyboard and mouse hooks to the hook services.
    /// </summary>
    public enum HooksMessageType
    {
        Close,
        Threaded,
        StartSleep,
        EndSleep,
        KK,
        KN,
        MK,
        MN,
        MouseDown,
        MouseUp,
        MouseRecord,
        KeyboardRecord,
        ActivationHotkeyDown,
        CommunicationHotkeyDown,
        VoiceCommandsHotkeyDown,
        VoiceDialingHotkeyDown
    }
}
