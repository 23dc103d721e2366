namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Kind of a pause step; index 0 waits the milliseconds in the first parameter.
    /// </summary>
    public enum PauseType
    {
        Milliseconds,
        UntilSpeechEnd,
        UntilKeyPress
    }
}
