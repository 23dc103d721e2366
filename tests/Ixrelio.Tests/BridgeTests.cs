using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixrelio.Common.Enums;
using Newtonsoft.Json;
using Xunit;

/// <summary>
/// The browser's native-messaging framing and the hook messages between the "-hooks" process and
/// the app.
/// </summary>
public class BridgeTests
{
    private static byte[] Frame(string json)
    {
        byte[] body = Encoding.UTF8.GetBytes(json);
        return BitConverter.GetBytes(body.Length).Concat(body).ToArray();
    }

    private static async Task<T> Within<T>(Task<T> task)
    {
        Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
        return await task;
    }

    [Fact]
    public async Task NativeMessagingSessionReadsLengthPrefixedJsonAndWritesTheSameFraming()
    {
        string launch = "{\"Response\":\"LaunchIxrelio\"}";
        string read = "{\"Action\":\"Read\",\"Response\":\"привет\"}";
        var input = new MemoryStream(Frame(launch).Concat(Frame(read)).ToArray());
        var output = new MemoryStream();
        var received = new ConcurrentQueue<string>();
        NativeMessagingSession session = null;
        // Echoes each message back, as the host relays the app's replies to the browser.
        session = new NativeMessagingSession(input, output, m => { received.Enqueue(m); session.Send(m); });

        await Within(session.RunAsync().ContinueWith(_ => true));

        Assert.Equal(new[] { launch, read }, received);
        Assert.Equal(input.ToArray(), output.ToArray());
    }

    [Fact]
    public async Task NativeMessagingSessionEndsWithoutHandingOnACutMessage()
    {
        byte[] cut = Frame("{\"Response\":\"Hello\"}").Take(10).ToArray();
        int count = 0;
        var session = new NativeMessagingSession(new MemoryStream(cut), new MemoryStream(), _ => count++);

        await Within(session.RunAsync().ContinueWith(_ => true));

        Assert.Equal(0, count);
    }

    [Fact]
    public async Task HookProcessMessagesReachTheAppAndTheAppAnswersWithTheTriggerBinding()
    {
        string name = "IxrelioHookServiceTest" + Guid.NewGuid().ToString("N");
        var appReceived = new BlockingCollection<HooksMessageType>();
        var bindingReceived = new TaskCompletionSource<MouseKeyBinding>();
        var binding = new MouseKeyBinding();
        binding.MouseButtonCode = (int)System.Windows.Input.MouseButton.Middle;

        IpcClient<HooksMessageType> app = null;
        // As HooksServiceClient: the process's announcement is answered with the trigger binding.
        app = new IpcClient<HooksMessageType>(name, type =>
        {
            appReceived.Add(type);
            if (type == HooksMessageType.ActivationHotkeyDown) app.Send(binding);
        });
        var process = new ArgumentPipe<MouseKeyBinding>(name, b => bindingReceived.TrySetResult(b));
        try
        {
            // As HooksService: the announcement at start, then the trigger and a hotkey.
            await process.Send(HooksMessageType.ActivationHotkeyDown);
            MouseKeyBinding received = await Within(bindingReceived.Task);
            await process.Send(HooksMessageType.MouseDown);
            await process.Send(HooksMessageType.VoiceDialingHotkeyDown);

            Assert.Equal(System.Windows.Input.MouseButton.Middle, received.MouseButton);
            Assert.Null(received.KeyCode);
            Assert.True(process.IsConnected);
            var expected = new[] { HooksMessageType.ActivationHotkeyDown, HooksMessageType.MouseDown, HooksMessageType.VoiceDialingHotkeyDown };
            Assert.Equal(expected, expected.Select(_ => appReceived.TryTake(out var t, 5000) ? t : (HooksMessageType)(-1)));
        }
        finally
        {
            process.Dispose();
            app.Dispose();
        }
    }

    [Fact]
    public async Task SendsMadeBeforeTheHookProcessConnectsAreWrittenOnceEachInOrder()
    {
        string name = "IxrelioHookServiceTest" + Guid.NewGuid().ToString("N");
        var processReceived = new BlockingCollection<string>();
        var app = new IpcClient<string>(name, _ => { });
        // A line longer than the pipe's buffer keeps the first send writing while the others go on.
        string longLine = new string('a', 1 << 22);
        var sends = new[] { app.Send(longLine), app.Send("1"), app.Send("2") };
        var process = new ArgumentPipe<string>(name, processReceived.Add);
        try
        {
            Assert.True(await Within(Task.WhenAll(sends).ContinueWith(t => !t.IsFaulted)));
            var lines = new[] { 0, 1, 2 }.Select(_ => processReceived.TryTake(out var line, 5000) ? line : null).ToArray();

            Assert.Equal(longLine.Length, lines[0]?.Length);
            Assert.Equal(new[] { "1", "2" }, lines.Skip(1));
        }
        finally
        {
            process.Dispose();
            app.Dispose();
        }
    }

    [Fact]
    public async Task AppPipeTakesTheNextHookProcessAfterOneExits()
    {
        string name = "IxrelioHookServiceTest" + Guid.NewGuid().ToString("N");
        var appReceived = new BlockingCollection<HooksMessageType>();
        var app = new IpcClient<HooksMessageType>(name, appReceived.Add);
        try
        {
            var first = new ArgumentPipe<MouseKeyBinding>(name, _ => { });
            await first.Send(HooksMessageType.MouseDown);
            Assert.True(appReceived.TryTake(out var t1, 5000));
            first.Dispose();

            var second = new ArgumentPipe<MouseKeyBinding>(name, _ => { });
            await Within(second.Send(HooksMessageType.MouseUp).ContinueWith(_ => true));
            Assert.True(appReceived.TryTake(out var t2, 5000));
            second.Dispose();

            Assert.Equal(HooksMessageType.MouseDown, t1);
            Assert.Equal(HooksMessageType.MouseUp, t2);
        }
        finally
        {
            app.Dispose();
        }
    }

    [Fact]
    public async Task BrowserClientGetsTheExtensionsReplyAndHandsElementPicksToTheEditor()
    {
        // The native-messaging host's end of the Chrome pipe, relaying raw extension JSON lines; no
        // browser window is active here, so the client stays on Chrome.
        var requests = new BlockingCollection<string>();
        IpcClient<string> host = null;
        host = new IpcClient<string>(BrowserClient.browserServiceNames[WebBrowserType.Chrome], line =>
        {
            requests.Add(line);
            host.Send("{\"Response\":\"Title text\"}");
        });
        var transport = new BrowserTransport();
        var picked = new TaskCompletionSource<ActionResponse>();
        transport.ItemSelected += (sender, response) => picked.TrySetResult(response);
        var client = new BrowserClient();
        client.Configure(transport, new SpeechQueue(), new NotificationLog());
        try
        {
            Assert.Equal("Title text", await Task.Run(() => client.OpenElementInView("#title")));
            Assert.True(requests.TryTake(out var request, 5000));
            Assert.Contains("\"Action\":\"OpenElementInView\"", request);
            Assert.Contains("\"Selector\":\"#title\"", request);

            await host.Send("{\"Action\":\"Click\",\"Selector\":\"#login\",\"URL\":\"http://127.0.0.1/\"}");
            ActionResponse pick = await Within(picked.Task);
            Assert.Equal("Click", pick.Action);
            Assert.Equal("#login", pick.Selector);
            Assert.Equal("http://127.0.0.1/", pick.URL);
        }
        finally
        {
            client.Disconnect();
            host.Dispose();
        }
    }

    [Fact]
    public async Task BrowserClientFetchesTheUrlAndSelectorAgainWhenPolledFasterThanOnceASecond()
    {
        int replies = 0;
        IpcClient<string> host = null;
        host = new IpcClient<string>(BrowserClient.browserServiceNames[WebBrowserType.Chrome], line =>
            host.Send("{\"Response\":\"reply" + Interlocked.Increment(ref replies) + "\"}"));
        var client = new BrowserClient();
        client.Configure(new BrowserTransport(), new SpeechQueue(), new NotificationLog());
        try
        {
            Assert.NotNull(await Task.Run(() => client.OpenElementInView("#title")));
            var (urls, selectors) = await Task.Run(() =>
            {
                var u = new HashSet<string>();
                var s = new HashSet<string>();
                for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < 2500; Thread.Sleep(300))
                {
                    u.Add(client.CurrentUrl);
                    s.Add(client.CurrentSelector);
                }
                return (u, s);
            });

            Assert.True(urls.Count(v => v != null) > 1);
            Assert.True(selectors.Count(v => v != null) > 1);
        }
        finally
        {
            client.Disconnect();
            host.Dispose();
        }
    }

    [Fact]
    public void MemoryPipeHaveAccessGivesTheMutexBack()
    {
        // A thread holding the mutex through Get reads HaveAccess, then releases its hold.
        Mutex held = null;
        var holder = new Thread(() =>
        {
            held = MemoryPipe.Handler.Get();
            _ = MemoryPipe.Handler.HaveAccess;
            held.ReleaseMutex();
        });
        holder.Start();
        holder.Join();
        try
        {
            Assert.True(MemoryPipe.Handler.HaveAccess);
        }
        finally
        {
            held.Dispose();
        }
    }
}
