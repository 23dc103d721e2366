using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Ixrelio.Common.Enums;

/// <summary>
/// Synthesizes keyboard and mouse input with SendInput. Input goes to whatever window has the
/// focus, as if the user typed or clicked.
/// </summary>
internal static class InputSimulator
{
    private const uint INPUT_MOUSE = 0;
    private const uint INPUT_KEYBOARD = 1;

    private const uint KEYEVENTF_EXTENDEDKEY = 0x0001;
    private const uint KEYEVENTF_KEYUP = 0x0002;
    private const uint KEYEVENTF_UNICODE = 0x0004;

    private const uint MOUSEEVENTF_MOVE = 0x0001;
    private const uint MOUSEEVENTF_LEFTDOWN = 0x0002;
    private const uint MOUSEEVENTF_LEFTUP = 0x0004;
    private const uint MOUSEEVENTF_RIGHTDOWN = 0x0008;
    private const uint MOUSEEVENTF_RIGHTUP = 0x0010;
    private const uint MOUSEEVENTF_MIDDLEDOWN = 0x0020;
    private const uint MOUSEEVENTF_MIDDLEUP = 0x0040;
    private const uint MOUSEEVENTF_XDOWN = 0x0080;
    private const uint MOUSEEVENTF_XUP = 0x0100;
    private const uint MOUSEEVENTF_VIRTUALDESK = 0x4000;
    private const uint MOUSEEVENTF_ABSOLUTE = 0x8000;
    private const uint MOUSEEVENTF_WHEEL = 0x0800;
    private const uint MOUSEEVENTF_HWHEEL = 0x1000;
    private const int WHEEL_DELTA = 120;

    private const uint XBUTTON1 = 0x0001;
    private const uint XBUTTON2 = 0x0002;

    private const ushort VK_SHIFT = 0x10;
    private const ushort VK_CONTROL = 0x11;
    private const ushort VK_MENU = 0x12;
    private const ushort VK_RETURN = 0x0D;
    private const ushort VK_LWIN = 0x5B;

    private const int SM_XVIRTUALSCREEN = 76;
    private const int SM_YVIRTUALSCREEN = 77;
    private const int SM_CXVIRTUALSCREEN = 78;
    private const int SM_CYVIRTUALSCREEN = 79;

    private const uint MAPVK_VK_TO_VSC = 0;

    // Keys that sit in the extended block of the keyboard; without the flag they arrive as the
    // numeric keypad keys of the same code.
    private static readonly HashSet<ushort> ExtendedKeys = new HashSet<ushort>
    {
        0x21, 0x22, 0x23, 0x24, // Page Up, Page Down, End, Home
        0x25, 0x26, 0x27, 0x28, // arrows
        0x2C, 0x2D, 0x2E,       // Print Screen, Insert, Delete
        0x5B, 0x5C, 0x5D,       // Windows keys, Applications
        0x6F, 0x90,             // numeric keypad divide, Num Lock
        0xA3, 0xA5              // right Ctrl, right Alt
    };

    [StructLayout(LayoutKind.Sequential)]
    private struct MOUSEINPUT
    {
        public int dx;
        public int dy;
        public uint mouseData;
        public uint dwFlags;
        public uint time;
        public IntPtr dwExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct KEYBDINPUT
    {
        public ushort wVk;
        public ushort wScan;
        public uint dwFlags;
        public uint time;
        public IntPtr dwExtraInfo;
    }

    [StructLayout(LayoutKind.Explicit)]
    private struct InputUnion
    {
        [FieldOffset(0)]
        public MOUSEINPUT mi;

        [FieldOffset(0)]
        public KEYBDINPUT ki;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct INPUT
    {
        public uint type;
        public InputUnion u;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);

    [DllImport("user32.dll")]
    private static extern uint MapVirtualKey(uint uCode, uint uMapType);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern short VkKeyScan(char ch);

    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int nIndex);

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);

    /// <summary>
    /// Types the text as Unicode characters, so it arrives unchanged whatever the keyboard layout.
    /// A line break ("\n", "\r" or "\r\n") is sent as one Enter.
    /// </summary>
    public static void InputText(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        var inputs = new List<INPUT>(text.Length * 2);

        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];

            if (c == '\r' || c == '\n')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                {
                    i++;
                }

                inputs.Add(KeyInput(VK_RETURN, false));
                inputs.Add(KeyInput(VK_RETURN, true));
                continue;
            }

            inputs.Add(UnicodeInput(c, false));
            inputs.Add(UnicodeInput(c, true));
        }

        Send(inputs);
    }

    /// <summary>
    /// Keys is a comma-separated sequence of combinations, each a "+"-joined list of key names as
    /// the keyboard action records them: "Win", "Ctrl", "Shift", "Alt" and the names of
    /// System.Windows.Input.Key ("Enter", "F10", "Up", "A"); a single digit is its number key.
    /// "Ctrl+Shift+I" holds Ctrl and Shift while pressing I; "Down,Down,Enter" presses three keys
    /// in turn. Press releases each combination in reverse order before the next; Down only presses
    /// and Up only releases. Unknown names are skipped.
    /// </summary>
    public static void SendKeys(string keys, ButtonAction action)
    {
        if (string.IsNullOrWhiteSpace(keys))
        {
            return;
        }

        var inputs = new List<INPUT>();

        foreach (string combination in keys.Split(','))
        {
            var codes = new List<ushort>();

            foreach (string name in combination.Split('+'))
            {
                ushort code = ParseKey(name.Trim());
                if (code != 0)
                {
                    codes.Add(code);
                }
            }

            if (action != ButtonAction.Up)
            {
                foreach (ushort code in codes)
                {
                    inputs.Add(KeyInput(code, false));
                }
            }

            if (action != ButtonAction.Down)
            {
                for (int i = codes.Count - 1; i >= 0; i--)
                {
                    inputs.Add(KeyInput(codes[i], true));
                }
            }
        }

        Send(inputs);
    }

    /// <summary>
    /// Types a command's name as key presses of the current layout, so an open menu's type-ahead
    /// highlights the item of that name (e.g. "Copy" in a context menu). Characters the layout
    /// cannot type are skipped.
    /// </summary>
    public static void SendCommand(string command)
    {
        if (string.IsNullOrEmpty(command))
        {
            return;
        }

        var inputs = new List<INPUT>();

        foreach (char c in command)
        {
            short scan = VkKeyScan(c);
            if (scan == -1)
            {
                continue;
            }

            ushort code = (ushort)(scan & 0xFF);
            int shiftState = (scan >> 8) & 0xFF;
            var modifiers = new List<ushort>();

            if ((shiftState & 1) != 0)
            {
                modifiers.Add(VK_SHIFT);
            }

            if ((shiftState & 2) != 0)
            {
                modifiers.Add(VK_CONTROL);
            }

            if ((shiftState & 4) != 0)
            {
                modifiers.Add(VK_MENU);
            }

            foreach (ushort modifier in modifiers)
            {
                inputs.Add(KeyInput(modifier, false));
            }

            inputs.Add(KeyInput(code, false));
            inputs.Add(KeyInput(code, true));

            for (int i = modifiers.Count - 1; i >= 0; i--)
            {
                inputs.Add(KeyInput(modifiers[i], true));
            }
        }

        Send(inputs);
    }

    /// <summary>
    /// Presses, holds or releases a mouse button at the current cursor position.
    /// </summary>
    public static void SendMouseButton(ButtonAction action, MouseButton button)
    {
        uint down;
        uint up;
        uint data = 0;

        switch (button)
        {
            case MouseButton.Right:
                down = MOUSEEVENTF_RIGHTDOWN;
                up = MOUSEEVENTF_RIGHTUP;
                break;
            case MouseButton.Middle:
                down = MOUSEEVENTF_MIDDLEDOWN;
                up = MOUSEEVENTF_MIDDLEUP;
                break;
            case MouseButton.XButton1:
                down = MOUSEEVENTF_XDOWN;
                up = MOUSEEVENTF_XUP;
                data = XBUTTON1;
                break;
            case MouseButton.XButton2:
                down = MOUSEEVENTF_XDOWN;
                up = MOUSEEVENTF_XUP;
                data = XBUTTON2;
                break;
            default:
                down = MOUSEEVENTF_LEFTDOWN;
                up = MOUSEEVENTF_LEFTUP;
                break;
        }

        var inputs = new List<INPUT>(2);

        if (action != ButtonAction.Up)
        {
            inputs.Add(MouseInput(0, 0, data, down));
        }

        if (action != ButtonAction.Down)
        {
            inputs.Add(MouseInput(0, 0, data, up));
        }

        Send(inputs);
    }

    /// <summary>
    /// Moves the cursor. With MouseMoveType.Relative, x and y are an offset from the current
    /// position; otherwise they are a point. With MouseMoveTranslation.Relative that point is
    /// taken from the foreground window's top-left corner; otherwise it is a screen point.
    /// </summary>
    public static void MoveMouse(int x, int y, MouseMoveType type, MouseMoveTranslation translation)
    {
        if (type == MouseMoveType.Relative)
        {
            MouseWindowInfo.GetCursorPosition(out MouseWindowInfo.ScreenPoint cursor);
            x += cursor.X;
            y += cursor.Y;
        }
        else if (translation == MouseMoveTranslation.Relative)
        {
            if (MouseWindowInfo.GetWindowRect(MouseWindowInfo.GetForegroundWindow(), out MouseWindowInfo.WindowRect window))
            {
                x += window.Left;
                y += window.Top;
            }
        }

        // Absolute input is normalized to 0..65535 across the whole virtual desktop, so points on
        // every monitor can be reached.
        int left = GetSystemMetrics(SM_XVIRTUALSCREEN);
        int top = GetSystemMetrics(SM_YVIRTUALSCREEN);
        int width = Math.Max(GetSystemMetrics(SM_CXVIRTUALSCREEN) - 1, 1);
        int height = Math.Max(GetSystemMetrics(SM_CYVIRTUALSCREEN) - 1, 1);

        int dx = (int)Math.Round((x - left) * 65535.0 / width);
        int dy = (int)Math.Round((y - top) * 65535.0 / height);

        Send(new List<INPUT>
        {
            MouseInput(dx, dy, 0, MOUSEEVENTF_MOVE | MOUSEEVENTF_ABSOLUTE | MOUSEEVENTF_VIRTUALDESK)
        });
    }

    /// <summary>
    /// Turns the wheel at the cursor by whole notches: a positive count scrolls up (or right), a
    /// negative one down (or left).
    /// </summary>
    public static void ScrollMouse(int notches, MouseScrollType type)
    {
        Send(new List<INPUT>
        {
            MouseInput(0, 0, unchecked((uint)(notches * WHEEL_DELTA)), type == MouseScrollType.Horizontal ? MOUSEEVENTF_HWHEEL : MOUSEEVENTF_WHEEL)
        });
    }

    /// <summary>
    /// Blocks until a keyboard key goes down that was up when the wait began; the mouse buttons
    /// (virtual keys below Backspace) do not count.
    /// </summary>
    public static void WaitForKeyPress()
    {
        var held = new bool[256];
        for (int key = 8; key < 256; key++)
            held[key] = GetAsyncKeyState(key) < 0;

        while (true)
        {
            System.Threading.Thread.Sleep(20);
            for (int key = 8; key < 256; key++)
            {
                bool down = GetAsyncKeyState(key) < 0;
                if (down && !held[key])
                    return;
                held[key] = down;
            }
        }
    }

    private static ushort ParseKey(string name)
    {
        if (name.Length == 0)
        {
            return 0;
        }

        switch (name.ToLowerInvariant())
        {
            case "ctrl":
            case "control":
                return VK_CONTROL;
            case "shift":
                return VK_SHIFT;
            case "alt":
                return VK_MENU;
            case "win":
                return VK_LWIN;
        }

        // A bare digit would otherwise parse as the numeric value of the Key enum.
        if (name.Length == 1 && char.IsDigit(name[0]))
        {
            name = "D" + name;
        }

        if (!Enum.TryParse(name, true, out Key key) || int.TryParse(name, out _))
        {
            return 0;
        }

        return (ushort)KeyInterop.VirtualKeyFromKey(key);
    }

    private static INPUT KeyInput(ushort virtualKey, bool keyUp)
    {
        uint flags = keyUp ? KEYEVENTF_KEYUP : 0;
        if (ExtendedKeys.Contains(virtualKey))
        {
            flags |= KEYEVENTF_EXTENDEDKEY;
        }

        var input = new INPUT { type = INPUT_KEYBOARD };
        input.u.ki = new KEYBDINPUT
        {
            wVk = virtualKey,
            wScan = (ushort)MapVirtualKey(virtualKey, MAPVK_VK_TO_VSC),
            dwFlags = flags
        };
        return input;
    }

    private static INPUT UnicodeInput(char c, bool keyUp)
    {
        var input = new INPUT { type = INPUT_KEYBOARD };
        input.u.ki = new KEYBDINPUT
        {
            wVk = 0,
            wScan = c,
            dwFlags = KEYEVENTF_UNICODE | (keyUp ? KEYEVENTF_KEYUP : 0)
        };
        return input;
    }

    private static INPUT MouseInput(int dx, int dy, uint data, uint flags)
    {
        var input = new INPUT { type = INPUT_MOUSE };
        input.u.mi = new MOUSEINPUT
        {
            dx = dx,
            dy = dy,
            mouseData = data,
            dwFlags = flags
        };
        return input;
    }

    private static void Send(List<INPUT> inputs)
    {
        if (inputs.Count == 0)
        {
            return;
        }

        SendInput((uint)inputs.Count, inputs.ToArray(), Marshal.SizeOf(typeof(INPUT)));
    }
}
