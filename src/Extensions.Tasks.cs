using System.Threading.Tasks;

/// <summary>
/// Extensions to be applied to the Task Object
/// </summary>
public static class TaskExtensions {
    /// <summary>
    /// Ignore compiler warnings about fire-and-forget calls.
    /// </summary>
    /// <param name="task">The task to ignore.</param>
    public static void FireAndForget(this Task task) {

    }
}
