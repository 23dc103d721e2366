/*
 * Takes one primary color from BrushUtil.GetRandomColor when the type is first used, then builds
 * four variants with the same red, green and blue and a lower alpha; all five stay fixed
 * afterwards.
 */
using Jaldenex;
using System.Windows.Media;

internal static class AccentPalette
{
    private static readonly Color primary;
    private static readonly Color dim;
    private static readonly Color faint;
    private static readonly Color subtle;
    private static readonly Color ghost;

    public static Color Primary => primary;

    public static Color Dim => dim;
    public static Color Faint => faint;
    public static Color Subtle => subtle;
    public static Color Ghost => ghost;

    static AccentPalette()
    {
        primary = BrushUtil.GetRandomColor(255, true);
        // Alpha 204 of 255 is 80% opaque; 17, 34 and 51 are about 7%, 13% and 20%. Primary is
        // already set by the line above, so its channels are valid here.
        dim = Color.FromArgb(204, Primary.R, Primary.G, Primary.B);
        faint = Color.FromArgb(17, Primary.R, Primary.G, Primary.B);
        subtle = Color.FromArgb(34, Primary.R, Primary.G, Primary.B);
        ghost = Color.FromArgb(51, Primary.R, Primary.G, Primary.B);
    }
}
