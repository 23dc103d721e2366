/// <summary>
/// Mouse messages the tray icon receives in lParam of its callback message; constants so they can
/// be switch cases.
/// </summary>
internal static class WindowMessage
{
    public const int WM_LBUTTONDOWN = 0x0201;
    public const int WM_RBUTTONDOWN = 0x0204;
}
