using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// The browser side of the native-messaging host: the browser writes each message to the host's
/// stdin as a 4-byte length in native byte order followed by that many bytes of UTF-8 JSON, and
/// reads replies from stdout in the same framing.
/// </summary>
internal class NativeMessagingSession
{
    private readonly Stream input;
    private readonly Stream output;
    private readonly Action<string> onMessage;
    private readonly object writeLock = new object();

    public NativeMessagingSession(Action<string> onMessage)
        : this(Console.OpenStandardInput(), Console.OpenStandardOutput(), onMessage)
    {
    }

    public NativeMessagingSession(Stream input, Stream output, Action<string> onMessage)
    {
        this.input = input;
        this.output = output;
        this.onMessage = onMessage;
    }

    /// <summary>
    /// Reads messages and hands each to the handler; completes when the browser closes stdin,
    /// which is how it ends the host.
    /// </summary>
    public async Task RunAsync()
    {
        byte[] header = new byte[4];
        while (await input.ReadAtLeastAsync(header, header.Length, false).ConfigureAwait(false) == header.Length)
        {
            byte[] body = new byte[BitConverter.ToInt32(header, 0)];
            if (await input.ReadAtLeastAsync(body, body.Length, false).ConfigureAwait(false) < body.Length)
                break;
            onMessage(Encoding.UTF8.GetString(body));
        }
    }

    /// <summary>
    /// Writes one message to the browser; writes from several threads do not interleave.
    /// </summary>
    public void Send(string message)
    {
        byte[] body = Encoding.UTF8.GetBytes(message);
        lock (writeLock)
        {
            output.Write(BitConverter.GetBytes(body.Length), 0, 4);
            output.Write(body, 0, body.Length);
            output.Flush();
        }
    }
}
