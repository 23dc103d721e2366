// Test stand-in for WPF's input types (see PresentationCore.csproj).
namespace System.Windows.Input
{
    public enum MouseButton
    {
        Left, Middle, Right, XButton1, XButton2
    }
}
