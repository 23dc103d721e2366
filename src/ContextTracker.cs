/// <summary>
/// Holds the logger for the context work of the command pipeline; AppBootstrap wires it with the
/// main logger.
/// </summary>
internal class ContextTracker
{
    private Logger logger;

    public Logger Logger => logger;

    public void Initialize(Logger log)
    {
        logger = log;
    }
}
