using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Ixrelio.Common.Enums;

/// <summary>
/// Runs system-wide keyboard and mouse hooks and forwards trigger and shortcut events to the main
/// app over a named pipe.
/// </summary>
internal class HooksService {
    public const string PipeName = "IxrelioHookService";

    /// <summary>
    /// Keys that produce a KK message when they pass through HandleKeyDown.
    /// </summary>
    private static readonly Key[] kkKeys = { Key.Tab, Key.Return };
    private static readonly Key[] knKeys =
    {
        Key.Oem2, Key.OemPeriod
    };

    private static KeyboardHook keyboardHook;
    private static MouseHook mouseHook;
    private static AsyncQueue<HooksMessageType> messageQueue;
    private static ArgumentPipe<MouseKeyBinding> pipe;

    public static MouseKeyBinding CurrentState = new MouseKeyBinding();
    private static readonly NativeMessages[] kkMessages = { NativeMessages.WM_LBUTTONUP };

    /// <summary>
    /// Tracks the trigger state, so repeated presses send one MK and only a matching MN after it.
    /// </summary>
    private static bool isPressed;

    /// <summary>
    /// The single-instance check runs before any hook is created; any failure tears everything
    /// down.
    /// </summary>
    public static void Start() {
        try {
            EnsureSingleInstance();
            keyboardHook = new KeyboardHook();
            keyboardHook.KeyUp += (_, args) => Task.Run(() => HandleKeyDown(args.Key));
            keyboardHook.KeyDown += (_, args) => Task.Run(() => HandleKeyUp(args.Key));
            mouseHook = new MouseHook();
            mouseHook.MouseHookReceived += (_, args) => Task.Run(() => HandleMouse(args));
            Initialize();
        }
        catch (Exception lw) {
            LogError(lw);
            Shutdown();
        }
    }

    /// <summary>
    /// Endless async void loop that polls health every 3 seconds; it returns to the caller at its
    /// first await.
    /// </summary>
    private static async void RunHealthCheck() {
        while (true) {
            await Task.Delay(TimeSpan.FromSeconds(3));
            CheckHealth();
        }
    }

    /// <summary>
    /// Shuts down when the state flag is set or a pipe exists whose XHA is false. Exceptions are
    /// swallowed so the polling loop keeps running.
    /// </summary>
    private static void CheckHealth() {
        try {
            if (AppState.tiA.UiA ||
                pipe != null && !pipe.XHA) {
                Shutdown();
            }
        }
        catch {
        }
    }

    private static void EnsureSingleInstance() {
        // WaitOne(0) does not block: if the handle cannot be taken right away, another instance
        // holds it and this one exits.
        if (!AppState.S0.siA().WaitOne(0, true)) {
            Shutdown();
        }
    }

    private static void LogError(Exception lw) {
        ErrorReporter.Sn("HooksRuntime", lw);
    }

    /// <summary>
    /// The queue is created before the pipe, so messages sent once the pipe is live have somewhere
    /// to go. Dispatcher.Run blocks this thread and pumps messages until shutdown.
    /// </summary>
    private static void Initialize() {
        try {
            //INTER-PROCESS COMMUNICATION
            messageQueue = new AsyncQueue<HooksMessageType>(OnMessage);
            pipe = new ArgumentPipe<MouseKeyBinding>(PipeName, OnBindingReceived);
            // A Close message is sent over the pipe at startup.
            pipe.VHA(HooksMessageType.Close);

            // Not awaited: the loop yields at its first delay, so Dispatcher.Run is still reached.
            RunHealthCheck();
            Bootstrap.uIA();
            Dispatcher.Run();
        }
        catch (Exception lw) {
            LogError(lw);
            Shutdown();
        }
    }

    /// <summary>
    /// A binding with neither a mouse button nor a key is ignored, so it cannot clear the current
    /// binding.
    /// </summary>
    private static void OnBindingReceived(MouseKeyBinding binding) {
        if (binding.MouseButton.HasValue ||
            binding.Key.HasValue) CurrentState = binding;
    }

    /// <summary>
    /// Messages are filtered through ShouldSend first; before Initialize the queue is null and
    /// messages are dropped.
    /// </summary>
    private static void Send(HooksMessageType hooksMessageType) {
        if (!ShouldSend(hooksMessageType)) {
            return;
        }

        messageQueue?.Enqueue(hooksMessageType);
    }

    /// <summary>
    /// Called by the queue's single consumer, one message at a time. Wait blocks it, so writes
    /// leave in queue order. Messages are dropped while the pipe's XHA is false.
    /// </summary>
    private static void OnMessage(HooksMessageType message) {
        try {
            if (pipe?.XHA ??
                false) pipe.VHA(message).Wait();
        }
        catch {
        }
    }

    /// <summary>
    /// MK and MN are gated by isPressed; the other listed types always pass and unknown types are
    /// dropped.
    /// </summary>
    private static bool ShouldSend(HooksMessageType hooksMessageType) {
        switch (hooksMessageType) {
            case HooksMessageType.MK: {
                if (isPressed) return false;

                isPressed = true;
                return true;
            }
            case HooksMessageType.MN: {
                if (!isPressed) return false;

                isPressed = false;
                return true;
            }
            case HooksMessageType.KK:
            case HooksMessageType.KN:
            case HooksMessageType.Close:
            case HooksMessageType.KeyboardRecord:
            case HooksMessageType.MouseRecord:
            case HooksMessageType.Threaded:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Sends MK only when the key equals the bound trigger key.
    /// </summary>
    private static void HandleKeyUp(Key key) {
        try {
            if (CurrentState.Key.HasValue) {
                if (CurrentState.Key.Value == key) {
                    Send(HooksMessageType.MK);
                }
            }
        }
        catch {
        }
    }

    /// <summary>
    /// One key can raise several messages: for example, Tab bound as the trigger sends both KK and
    /// MN.
    /// </summary>
    public static void HandleKeyDown(Key key) {
        try {
            if (kkKeys.Contains(key)) {
                Send(HooksMessageType.KK);
            }

            if (knKeys.Contains(key)) {
                Send(HooksMessageType.KN);
            }

            if (CurrentState.Key != null) {
                if (CurrentState.Key.Value ==
                    key) Send(HooksMessageType.MN);
            }

            if (key == Key.F12) {
                Send(HooksMessageType.KeyboardRecord);
            }

            if (key == Key.F11) {
                Send(HooksMessageType.MouseRecord);
            }

            if (key == Key.F10) {
                Send(HooksMessageType.Threaded);
            }
        }
        catch {
        }
    }

    /// <summary>
    /// Both X buttons share one window message, so the button field tells them apart.
    /// </summary>
    public static void HandleMouse(MouseHookEventArgs msg) {
        try {
            if (CurrentState.MouseButton.HasValue) {
                switch (CurrentState.MouseButton.Value) {
                    case MouseButton.Left: {
                        if (msg.Message == NativeMessages.WM_LBUTTONDOWN) {
                            Send(HooksMessageType.MK);
                            return;
                        }

                        if (msg.Message == NativeMessages.WM_LBUTTONUP) {
                            Send(HooksMessageType.MN);
                            return;
                        }

                        break;
                    }
                    case MouseButton.Middle: {
                        if (msg.Message == NativeMessages.WM_MBUTTONDOWN) {
                            Send(HooksMessageType.MK);
                            return;
                        }

                        if (msg.Message == NativeMessages.WM_MBUTTONUP) {
                            Send(HooksMessageType.MN);
                            return;
                        }

                        break;
                    }
                    case MouseButton.Right: {
                        if (msg.Message == NativeMessages.WM_RBUTTONDOWN) {
                            Send(HooksMessageType.MK);
                            return;
                        }

                        if (msg.Message == NativeMessages.WM_RBUTTONUP) {
                            Send(HooksMessageType.MN);
                            return;
                        }

                        break;
                    }
                    case MouseButton.XButton1: {
                        if (msg.Message == NativeMessages.WM_XBUTTONDOWN &&
                            msg.MouseButton == MouseButtonType.XButton1) {
                            Send(HooksMessageType.MK);
                            return;
                        }

                        if (msg.Message == NativeMessages.WM_XBUTTONUP &&
                            msg.MouseButton == MouseButtonType.XButton1) {
                            Send(HooksMessageType.MN);
                            return;
                        }

                        break;
                    }
                    case MouseButton.XButton2: {
                        if (msg.Message == NativeMessages.WM_XBUTTONDOWN &&
                            msg.MouseButton == MouseButtonType.XButton2) {
                            Send(HooksMessageType.MK);
                            return;
                        }

                        if (msg.Message == NativeMessages.WM_XBUTTONUP &&
                            msg.MouseButton == MouseButtonType.XButton2) {
                            Send(HooksMessageType.MN);
                            return;
                        }

                        break;
                    }
                }
            }

            // Reached only when no binding case returned first, so a left-button binding's release
            // sends MN and not KK.
            if (kkMessages.Contains(msg.Message)) {
                Send(HooksMessageType.KK);
            }
        }
        catch {
        }
    }

    /// <summary>
    /// Dispose errors are swallowed so AppHost.WD always runs; a null hook skips the disposals
    /// after it.
    /// </summary>
    public static void Shutdown() {
        try {
            keyboardHook.Dispose();
            mouseHook.Dispose();
            pipe.Dispose();
        }
        catch {
        }

        AppHost.WD();
    }
}
