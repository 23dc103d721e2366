using System;
using Newtonsoft.Json;

/// <summary>
/// One message on the typed pipes (ArgumentPipe, IpcClient) is one line: a string goes as it is,
/// any other object as its JSON.
/// </summary>
internal static class PipeMessage
{
    public static string Format(object message)
    {
        return message as string ?? JsonConvert.SerializeObject(message);
    }

    public static T Parse<T>(string line)
    {
        if (typeof(T) == typeof(string))
            return (T)(object)line;
        return JsonConvert.DeserializeObject<T>(line);
    }

    /// <summary>
    /// Wraps a typed handler as the line handler PipeEndpoint calls.
    /// </summary>
    public static Action<string> Receiver<T>(Action<T> onMessage)
    {
        return line => onMessage(Parse<T>(line));
    }
}
