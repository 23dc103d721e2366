/*
 * Task run levels: zero runs with least privileges, and one runs with the highest privileges.
 */
using System.Runtime.InteropServices;

[TypeIdentifier("e34cb9f1-c7f7-424c-be29-027dcc09363a", "TaskScheduler._TASK_RUNLEVEL")]
public enum _TASK_RUNLEVEL
{
    TASK_RUNLEVEL_LUA,
    TASK_RUNLEVEL_HIGHEST
}
