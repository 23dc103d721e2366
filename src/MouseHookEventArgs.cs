/// <summary>
/// Payload of MouseHookReceived: the mouse message, plus the X button for X-button messages and
/// None for all others.
/// </summary>
internal class MouseHookEventArgs
{
    public NativeMessages Message { get; set; }

    public MouseButtonType MouseButton { get; set; }
}
