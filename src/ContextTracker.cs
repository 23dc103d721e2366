/// <summary>
/// The context work of the command pipeline; AppBootstrap initializes it with the main logger,
/// which nothing here reads yet.
/// </summary>
internal class ContextTracker
{
    public void Initialize(Logger log)
    {
    }
}
