using System.Threading;

/// <summary>
/// How many command runs are going on at once; ModeManagerImpl counts each run in and out, and the
/// "ActiveCommandsCount" variable reads it.
/// </summary>
internal static class ActiveCommands
{
    private static int count;

    public static int Count => count;

    public static void Enter() => Interlocked.Increment(ref count);

    public static void Leave() => Interlocked.Decrement(ref count);
}
