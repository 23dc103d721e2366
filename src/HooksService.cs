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
    /// Keys that produce a StartSleep message when they pass through HandleKeyUp; the keys in
    /// endSleepKeys produce EndSleep.
    /// </summary>
    private static readonly Key[] startSleepKeys = { Key.Tab, Key.Return };
    private static readonly Key[] endSleepKeys =
    {
        Key.Oem2, Key.OemPeriod
    };

    private static KeyboardHook keyboardHook;
    private static MouseHook mouseHook;
    private static AsyncQueue<HooksMessageType> messageQueue;
    private static ArgumentPipe<MouseKeyBinding> pipe;

    public static MouseKeyBinding CurrentState = new MouseKeyBinding();
    private static readonly NativeMessages[] startSleepMessages = { NativeMessages.WM_LBUTTONUP };

    /// <summary>
    /// Tracks the trigger state, so repeated presses send one MouseDown and only a matching MouseUp after it.
    /// </summary>
    private static bool isPressed;

    /// <summary>
    /// Entry point of the "-hooks" process (AppEnvironment.HooksArgument); it takes no other
    /// arguments, the trigger binding arrives over the pipe. The single-instance check runs before
    /// any hook is created; any failure tears everything down.
    /// </summary>
    public static void Start() {
        try {
            EnsureSingleInstance();
            keyboardHook = new KeyboardHook();
            // Handled in place on the hook's thread, so each press is gated before its release.
            keyboardHook.KeyUp += (_, args) => HandleKeyUp(args.Key);
            keyboardHook.KeyDown += (_, args) => HandleKeyDown(args.Key);
            mouseHook = new MouseHook();
            mouseHook.MouseHookReceived += (_, args) => HandleMouse(args);
            Initialize();
        }
        catch (Exception ex) {
            LogError(ex);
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
    /// Shuts down when the main app is not running or a pipe exists that is not connected.
    /// Exceptions are swallowed so the polling loop keeps running.
    /// </summary>
    private static void CheckHealth() {
        try {
            if (MemoryPipe.Main.HaveAccess ||
                pipe != null && !pipe.IsConnected) {
                Shutdown();
            }
        }
        catch {
        }
    }

    private static void EnsureSingleInstance() {
        // WaitOne(0) does not block: if the handle cannot be taken right away, another instance
        // holds it and this one exits.
        if (!MemoryPipe.Hooks.Get().WaitOne(0, true)) {
            Shutdown();
        }
    }

    private static void LogError(Exception ex) {
        CrashReporter.Report("HooksRuntime", ex);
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
            // The process announces itself at startup; the app answers with the trigger binding.
            pipe.Send(HooksMessageType.ActivationHotkeyDown);

            // Not awaited: the loop yields at its first delay, so Dispatcher.Run is still reached.
            RunHealthCheck();
            MemoryHelper.EmptyWorkingSetAsync();
            Dispatcher.Run();
        }
        catch (Exception ex) {
            LogError(ex);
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
    /// leave in queue order. Messages are dropped while the pipe is not connected.
    /// </summary>
    private static void OnMessage(HooksMessageType message) {
        try {
            if (pipe?.IsConnected ??
                false) pipe.Send(message).Wait();
        }
        catch {
        }
    }

    /// <summary>
    /// MouseDown and MouseUp are gated by isPressed; the other listed types always pass and unknown
    /// types are dropped.
    /// </summary>
    private static bool ShouldSend(HooksMessageType hooksMessageType) {
        switch (hooksMessageType) {
            case HooksMessageType.MouseDown: {
                if (isPressed) return false;

                isPressed = true;
                return true;
            }
            case HooksMessageType.MouseUp: {
                if (!isPressed) return false;

                isPressed = false;
                return true;
            }
            case HooksMessageType.StartSleep:
            case HooksMessageType.EndSleep:
            case HooksMessageType.ActivationHotkeyDown:
            case HooksMessageType.VoiceDialingHotkeyDown:
            case HooksMessageType.VoiceCommandsHotkeyDown:
            case HooksMessageType.CommunicationHotkeyDown:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Sends MouseDown only when the key equals the bound trigger key.
    /// </summary>
    private static void HandleKeyDown(Key key) {
        try {
            if (CurrentState.Key.HasValue) {
                if (CurrentState.Key.Value == key) {
                    Send(HooksMessageType.MouseDown);
                }
            }
        }
        catch {
        }
    }

    /// <summary>
    /// One key can raise several messages: for example, Tab bound as the trigger sends both
    /// StartSleep and MouseUp. F12, F11 and F10 toggle dictation, commands and communication.
    /// </summary>
    public static void HandleKeyUp(Key key) {
        try {
            if (startSleepKeys.Contains(key)) {
                Send(HooksMessageType.StartSleep);
            }

            if (endSleepKeys.Contains(key)) {
                Send(HooksMessageType.EndSleep);
            }

            if (CurrentState.Key != null) {
                if (CurrentState.Key.Value ==
                    key) Send(HooksMessageType.MouseUp);
            }

            if (key == Key.F12) {
                Send(HooksMessageType.VoiceDialingHotkeyDown);
            }

            if (key == Key.F11) {
                Send(HooksMessageType.VoiceCommandsHotkeyDown);
            }

            if (key == Key.F10) {
                Send(HooksMessageType.CommunicationHotkeyDown);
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
                            Send(HooksMessageType.MouseDown);
                            return;
                        }

                        if (msg.Message == NativeMessages.WM_LBUTTONUP) {
                            Send(HooksMessageType.MouseUp);
                            return;
                        }

                        break;
                    }
                    case MouseButton.Middle: {
                        if (msg.Message == NativeMessages.WM_MBUTTONDOWN) {
                            Send(HooksMessageType.MouseDown);
                            return;
                        }

                        if (msg.Message == NativeMessages.WM_MBUTTONUP) {
                            Send(HooksMessageType.MouseUp);
                            return;
                        }

                        break;
                    }
                    case MouseButton.Right: {
                        if (msg.Message == NativeMessages.WM_RBUTTONDOWN) {
                            Send(HooksMessageType.MouseDown);
                            return;
                        }

                        if (msg.Message == NativeMessages.WM_RBUTTONUP) {
                            Send(HooksMessageType.MouseUp);
                            return;
                        }

                        break;
                    }
                    case MouseButton.XButton1: {
                        if (msg.Message == NativeMessages.WM_XBUTTONDOWN &&
                            msg.MouseButton == MouseButtonType.XButton1) {
                            Send(HooksMessageType.MouseDown);
                            return;
                        }

                        if (msg.Message == NativeMessages.WM_XBUTTONUP &&
                            msg.MouseButton == MouseButtonType.XButton1) {
                            Send(HooksMessageType.MouseUp);
                            return;
                        }

                        break;
                    }
                    case MouseButton.XButton2: {
                        if (msg.Message == NativeMessages.WM_XBUTTONDOWN &&
                            msg.MouseButton == MouseButtonType.XButton2) {
                            Send(HooksMessageType.MouseDown);
                            return;
                        }

                        if (msg.Message == NativeMessages.WM_XBUTTONUP &&
                            msg.MouseButton == MouseButtonType.XButton2) {
                            Send(HooksMessageType.MouseUp);
                            return;
                        }

                        break;
                    }
                }
            }

            // Reached only when no binding case returned first, so a left-button binding's release
            // sends MouseUp and not StartSleep.
            if (startSleepMessages.Contains(msg.Message)) {
                Send(HooksMessageType.StartSleep);
            }
        }
        catch {
        }
    }

    /// <summary>
    /// Dispose errors are swallowed so AppHost.Exit always runs; a null hook skips the disposals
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

        AppHost.Exit();
    }
}
