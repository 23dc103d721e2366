// Test stand-in for WPF's input types and clipboard (see PresentationCore.csproj).
namespace System.Windows
{
    /// <summary>The text clipboard of the test process.</summary>
    public static class Clipboard
    {
        private static string text;

        public static bool ContainsText() => text != null;

        public static string GetText() => text ?? string.Empty;

        public static void SetText(string value) => text = value;
    }
}

namespace System.Windows.Input
{
    public enum MouseButton
    {
        Left, Middle, Right, XButton1, XButton2
    }
}
