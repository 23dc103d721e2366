/// <summary>
/// Backed by short, so it fits 16-bit fields; None means no extra button.
/// </summary>
public enum MouseButtonType : short {
    None = 0,
    XButton1 = 1,
    XButton2 = 2
}
