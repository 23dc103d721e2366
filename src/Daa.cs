/// <summary>
/// The program's hidden string table (addresses, keys and messages looked up by number). The table
/// itself is not among the sources, so lN gives no text: callers that need one of these strings
/// (the Google speech output, the WebSocket recognizer) fail and report it through their own error
/// handling.
/// </summary>
internal static class Daa
{
    public static string lN(int index)
    {
        return null;
    }
}
