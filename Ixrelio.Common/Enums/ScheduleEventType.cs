namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Kind of a scheduled step (its index is stored in the step's first parameter).
    /// </summary>
    public enum ScheduleEventType
    {
        ScheduledCommand,
        SchedulableCommand
    }
}
