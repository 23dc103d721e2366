/*
 * Lists recording states, including how a recording was cancelled, stopped, received, launched or
 * scheduled. Waiting is zero and so the default.
 */
namespace Ixrelio.Secure
{
    internal enum RecordingStatus
    {
        Waiting,
        Preparing,
        CancelledBecauseTooShort,
        Recording,
        CancelledBecauseOfLoudSound,
        StoppedBecauseTooLong,
        Stopped,
        ReceivedFromExternalSource,
        ReceivedFromCommandLineArgs,
        LaunchedByAction,
        LaunchedManually,
        Scheduled
    }
}
