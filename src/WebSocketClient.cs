using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Owns one ClientWebSocket; after Close the instance cannot be reused.
/// </summary>
public class WebSocketClient
{
    private readonly Guid userId;
    private bool isClosed;
    /// <summary>
    /// Messages are read into a single 4096-byte buffer, so concurrent receives would overwrite
    /// each other.
    /// </summary>
    private readonly byte[] buffer = new byte[4096];
    private readonly ClientWebSocket socket = new ClientWebSocket();

    public Guid UserId => this.userId;

    internal WebSocketClient(Guid userId)
    {
        this.userId = userId;
    }

    /// <summary>
    /// Sends audio bytes as one binary message.
    /// </summary>
    public Task SendBinaryAsync(byte[] bytes, CancellationToken cancellationToken = default(CancellationToken))
    {
        return this.socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Binary, true, cancellationToken);
    }

    /// <summary>
    /// Receives one message and decodes it as UTF-8 text.
    /// </summary>
    public async Task<string> ReceiveTextAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
        // Reads only one frame and does not check EndOfMessage, so a message longer than the
        // buffer arrives in pieces over several calls.
        var segment = new ArraySegment<byte>(this.buffer);
        var result = await this.socket.ReceiveAsync(segment, cancellationToken);

        return Encoding.UTF8.GetString(segment.Array, 0, result.Count);
    }

    /// <summary>
    /// Connects to the host, sends the opening request and returns its answer.
    /// </summary>
    internal async Task<string> ConnectAndSendAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
        await this.socket.ConnectAsync(new Uri(Daa.lN(6)), cancellationToken)
            .ConfigureAwait(false);

        // The opening text request goes out before any audio, and the host's reply is returned to
        // the caller.
        var request = new ArraySegment<byte>(Encoding.UTF8.GetBytes(Daa.lN(7)));

        await this.socket.SendAsync(request, WebSocketMessageType.Text, true, cancellationToken)
            .ConfigureAwait(false);

        return await this.ReceiveTextAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    public void Close()
    {
        if (this.isClosed)
            return;

        // Abort drops the connection without a close handshake; isClosed makes repeated calls
        // harmless.
        this.socket?.Abort();
        this.socket?.Dispose();
        this.isClosed = true;
    }
}
