using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Threading.Tasks;

using Jaldenex;

/// <summary>
/// Owns a single tray icon for the main window; all state is static, so Init must run once before
/// any other member and Dispose once at shutdown.
/// </summary>
class NotifyIcon {

    #region P-Invoke

    /// <summary>
    /// Bits tell the shell which NotifyIconData fields to read; fields whose bit is clear are
    /// ignored by Add and Modify.
    /// </summary>
    [Flags]
    public enum IconDataMembers {
        Message = 0x01,
        Icon = 0x02,
        Tip = 0x04,
        State = 0x08,
        Info = 0x10,
        Realtime = 0x40,
        UseLegacyToolTips = 0x80,
    }

    /// <summary>
    /// Type of operation being performed
    /// </summary>
    public enum IconDataCommand {
        Add = 0x00,
        Modify = 0x01,
        Delete = 0x02,
        SetFocus = 0x03,
        SetVersion = 0x04,
    }

    /// <summary>
    /// Used in IconData data structures to set features of the taskbar notification.
    /// </summary>
    public enum ToolTipState {
        Visible = 0x00,
        Hidden = 0x01,
    }

    /// <summary>
    /// Describes properties of the taskbar notification.
    /// </summary>
    /// <remarks>
    /// Social info:
    /// Some changes introduced across two release of the C structure is documented 
    /// in MSDN but the rule is rather simple. Take the size of the smallest structure 
    /// and add the extra ULong only in case it's needed. You'll have the exact size 
    /// of the 56-byte (in DWord Alignment) structure you need.
    /// </remarks>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NotifyIconData {

        /// <summary>
        /// Size of this data structure
        /// </summary>
        public uint IconDataSize;

        /// <summary>
        /// The window handle that receives notification messages
        /// </summary>
        public IntPtr WindowHandle;

        /// <summary>
        /// Unique identifier of the taskbar notification. 
        /// Not used if <see cref="WindowHandle"/> is specified.
        /// </summary>
        public uint TaskbarNotificationID;

        /// <summary>
        /// IconDataMembers values
        /// </summary>
        public IconDataMembers MembersToSet;

        /// <summary>
        /// If <see cref="MembersToSet"/> contains <see cref="IconDataMembers.Message"/>
        /// this identifies the message that is sent to WindowHandle window
        /// </summary>
        public uint CallbackMessageID;

        /// <summary>
        /// Handle to the icon to be displayed.
        /// </summary>
        /// <remarks>
        /// If only hWnd and hIcon are set, the item is treated as a shortcut to an 
        /// application. If hBalloonIcon is also set, the shortcut application can 
        /// provide additional data to be displayed in a popup balloon. 
        /// Not used if <see cref="MembersToSet"/> doesn't containt <see cref="IconDataMembers.Icon"/>.
        /// </remarks>
        public IntPtr IconHandle;

        /// <summary>
        /// ANSI or UNICODE NULL terminated string. Menaing depends on <see cref="MembersToSet"/> value.
        /// If <see cref="MembersToSet"/> contains <see cref="IconDataMembers.Tip"/> this parameter
        /// contains the comment (a text tooltip) for this taskbar notification.
        /// If <see cref="MembersToSet"/> contains <see cref="IconDataMembers.Info"/> this parameter
        /// contains the text of a balloon popup.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string TipText;

        /// <summary>
        /// TipState and TipMask work as a pair: only state bits also set in TipMask are applied.
        /// </summary>
        public ToolTipState TipState;
        public ToolTipState TipMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Message;
        public uint MessageTimeout;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string MessageTitle;
        public int MessageFlags;
        /// <summary>
        /// Unique ID of a taskbar notification.
        /// </summary>
        public Guid ID;
        public IntPtr BalloonIconHandle;
    }

    /// <summary>
    /// Takes a <see cref="IconData"/> structure
    /// stores or removes a taskbar icon.
    /// </summary>
    /// <remarks>
    /// By using <see cref="IconDataCommand.Modify"/> flag in <paramref name="Command"/>,
    /// This function can also be used to modify an item's icon, tooltip, 
    /// and callback message.
    /// </remarks>
    /// <param name="Command">Flag that describes the action to be taken by function</param>
    /// <param name="IconData">Taskbar data</param>
    /// <returns>
    /// Returns true if successful, or false otherwise.
    /// </returns>
    [DllImport("shell32.Dll", CharSet = CharSet.Unicode)]
    public static extern bool Shell_NotifyIcon(
        IconDataCommand Command,
        [In] ref NotifyIconData IconData
    );

    #endregion

    #region Properties

    /// <summary>
    /// Keyed by recording state; State_PropertyChanged looks up the current state here, so every
    /// state it can receive (other than Preparing, which maps to Working) must have an entry.
    /// </summary>
    public static Dictionary<Generation, Icon> Icons = new Dictionary<Generation, Icon>();

    /// <summary>
    /// Equal to WM_USER, the first id free for private use; the shell posts tray mouse events to
    /// the window under this id with the mouse message in lParam.
    /// </summary>
    public const int WM_TRAYNOTIFY = 0x0400;
    static NotifyIconData IconData;
    static ContextMenu Menu;
    static MenuItem ShowMenuItem;
    static Task AutoHideTask;

    #endregion

    #region Core

    /// <summary>
    /// Icons must exist before BuildIconData, which reads the Working icon, and the hook must be
    /// attached before Add so the first tray click is not lost.
    /// </summary>
    public static void Init() {
        try {
            Icons.Add(Generation.Paused, GetIcon(Generations.Default[Generation.Paused].Color));
            Icons.Add(Generation.Recording, GetIcon(Generations.Default[Generation.Recording].Color));
            Icons.Add(Generation.Working, GetIcon(Generations.Default[Generation.Working].Color));

            BuildIconData();

            // FromHwnd returns null when the window has no WPF source, and then clicks on the tray
            // icon are never received.
            HwndSource.FromHwnd(IconData.WindowHandle)?.AddHook(
                new HwndSourceHook(WndProc)
            );
            NotifyIcon.Shell_NotifyIcon(NotifyIcon.IconDataCommand.Add, ref IconData);

            // Subscribed only after the icon is added, so Modify never runs against an icon the
            // shell does not know.
            Speaker.State.PropertyChanged += State_PropertyChanged;

            // The menu is built last; a click before this point reaches ToggleMainWindow or
            // AutoHide while Menu is still null, and the catch in WndProc swallows the error.
            BuildMenu();
        } catch (Exception e) { CrashReporting.Send(e); }
    }
    
    private static void BuildMenu() {
        Menu = new ContextMenu();

        Menu.Items.Add(
            ShowMenuItem = new MenuItem() {
                Command = new RelayCommand(ToggleMainWindow),
            }
        );
        
        Menu.Items.Add(new Separator());

        MenuItem VoiceCommandsMenu = new MenuItem() {
            IsCheckable = true,
            Header = L10N.Get("_Settings_Label_VoiceCommands"),
        };
        // Two-way, so ticking the item writes straight into the speech settings and a change made
        // elsewhere updates the tick.
        VoiceCommandsMenu.SetBinding(MenuItem.IsCheckedProperty, new System.Windows.Data.Binding("IsVoiceCommandsEnabled") {
            Source = App.Settings.Speech,
            Mode = System.Windows.Data.BindingMode.TwoWay,
        });
        Menu.Items.Add(VoiceCommandsMenu);

        MenuItem VoiceDialingMenu = new MenuItem() {
            IsCheckable = true,
            Header = L10N.Get("_Settings_Label_VoiceDialing"),
        };
        VoiceDialingMenu.SetBinding(MenuItem.IsCheckedProperty, new System.Windows.Data.Binding("IsVoiceDialingEnabled") {
            Source = App.Settings.Speech,
            Mode = System.Windows.Data.BindingMode.TwoWay,
        });
        Menu.Items.Add(VoiceDialingMenu);

        Menu.Items.Add(new Separator());

        Menu.Items.Add(
            new MenuItem() {
                Header = L10N.Get("_Exit"),
                Command = new RelayCommand(App.Window.Close),
            }
        );
    }

    /// <summary>
    /// The same struct is reused by every later Modify and by Delete, so window handle and id must
    /// stay as set here for the shell to match the icon.
    /// </summary>
    private static void BuildIconData() {
        IconData = new NotifyIconData();
        // Must be the size of the full struct as marshalled; the shell uses it to tell which
        // layout it is reading.
        IconData.IconDataSize = (uint) Marshal.SizeOf(IconData);
        IconData.WindowHandle = App.Window.Handle;
        IconData.TaskbarNotificationID = 0;
        IconData.CallbackMessageID = WM_TRAYNOTIFY;
        IconData.MessageFlags = 0;
        IconData.MessageTimeout = 4;
        IconData.TipState = ToolTipState.Visible;
        IconData.TipMask = ToolTipState.Visible;
        // The icon starts as Working until the first state change replaces it.
        IconData.IconHandle = NotifyIcon.Icons[Generation.Working].Handle;
        // Empty strings, because ByValTStr fields cannot be marshalled as null.
        IconData.MessageTitle = IconData.Message = IconData.TipText = String.Empty;
        IconData.MembersToSet = IconDataMembers.Message
                                | 
                                IconDataMembers.Icon
                                |
                                IconDataMembers.Tip;
    }

    public static void Dispose() {
        Speaker.State.PropertyChanged -= State_PropertyChanged;
        
        NotifyIcon.Shell_NotifyIcon(NotifyIcon.IconDataCommand.Delete, ref IconData);
    }

    /// <summary>
    /// Always returns zero and leaves handled false, so the window still processes every message
    /// itself.
    /// </summary>
    private static IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
        try {
            if (msg == WM_TRAYNOTIFY) {
                switch (lParam.ToInt32()) {
                    case WindowMessage.WM_LBUTTONDOWN:
                        ToggleMainWindow();
                        break;

                    case WindowMessage.WM_RBUTTONDOWN:
                        AutoHide();
                        break;
                }
            }
        } catch { }

        return IntPtr.Zero;
    }
    
    private static void ToggleMainWindow() {
        // Closes the menu first so a left click while it is open does not leave it showing over
        // the toggled window.
        Menu.IsOpen = false;
        App.UIInvoke(() => {
            try {
                // Any running capture is stopped whether the window is being shown or hidden.
                if (App.Capture.IsWorking) App.Capture.Stop();
                if (App.Window.Visibility == Visibility.Visible) {
                    App.Window.Hide();
                } else {
                    App.ShowMainWindow();
                }
            } catch (Exception e) { CrashReporting.Send(e); }
        });
    }

    /// <summary>
    /// Right click toggles the menu; an opened menu closes by itself after 3 seconds.
    /// </summary>
    private static async void AutoHide() {
        try {
            if (Menu.IsOpen) {
                Menu.IsOpen = false;
            } else {
                ShowMenuItem.Header = L10N.Get(App.Window.Visibility == Visibility.Visible ? "_ShowWindowCommandType_Hide" : "_ShowWindowCommandType_Show");
                Menu.IsOpen = true;

                // Each opening stores a new delay task; only the latest one may close the menu, so
                // an older timer from an earlier right click does nothing.
                var task = AutoHideTask = Task.Delay(3000);
                
                await task;
                if (AutoHideTask == task) Menu.IsOpen = false;
            }
        } catch (Exception e) { CrashReporting.Send(e); }
    }

    private static void State_PropertyChanged(object sender, Generation e) {
        App.UIInvoke(() => {
            try {
                // Preparing has no icon of its own and shows the Working icon.
                Icon ico = Icons[e == Generation.Preparing ? Generation.Working : e];
                IconData.IconHandle = ico.Handle;
                Shell_NotifyIcon(IconDataCommand.Modify, ref IconData);
            } catch { }
        });
    }

    /// <summary>
    /// Draws a full-colour square with two transparent gaps, scaled from a 16x16 layout. At 32x32
    /// pixels the ratio is 2, so rows 0-23 leave columns 2-6 empty and rows 24-29 leave columns
    /// 2-22 empty. Returns null on failure, which then fails later where Handle is read.
    /// </summary>
    public static Icon GetIcon(System.Windows.Media.Color color) {
        try {
            double normalIconWidth = SystemParameters.SmallIconWidth, normalIconHeight = SystemParameters.SmallIconHeight;
            double ratioW = normalIconWidth / 16, ratioH = normalIconHeight / 16;
            System.Drawing.Color clrColor = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
            using (var bmp = new System.Drawing.Bitmap((int) normalIconWidth, (int) normalIconHeight)) {
                for (int iX = 0; iX < (int) normalIconWidth; iX++) {
                    for (int iY = 0; iY < (int) normalIconHeight; iY++) {
                        if (iY < ratioH * 12) {
                            if (iX >= ratioW * 1 && iX <= ratioW * 3) continue;
                        } else if (iY < ratioH * 15) {
                            if (iX >= ratioW * 1 && iX <= ratioW * 11) continue;
                        }

                        bmp.SetPixel(iX, iY, clrColor);
                    }
                }
                // The handle from GetHicon is owned by the returned icon and outlives the disposed
                // bitmap.
                return Icon.FromHandle(bmp.GetHicon());
            }
        } catch (Exception e) {
            CrashReporting.Send(e);
            return null;
        }
    }

    #endregion
}
