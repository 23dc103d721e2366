using Ixrelio.Common;
using Jaldenex;

/// <summary>
/// Extensions to be applied to the Array Object
/// </summary>
internal static class RangeExtensions {
    /// <summary>
    /// Turns a ScreenPoint[] array to string
    /// </summary>
    /// <param name="points"></param>
    /// <returns></returns>
    public static string ToRangeString(this MouseWindowInfo.ScreenPoint[] points) {
        // Fewer than two points yields an empty string; otherwise coordinates are joined with
        // IxrelioConst.Coma as x,y,x,y.
        if (points == null || points.Length < 2) return "";

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        for (int i = 0; i < points.Length; i++) {
            sb.AppendAll(points[i].X.ToString(), IxrelioConst.Coma, points[i].Y.ToString());
            if (i != points.Length - 1) sb.Append(IxrelioConst.Coma);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Transforms a simple string into a ScreenPoint array
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static MouseWindowInfo.ScreenPoint[] ParseRanges(this string text) {
        // Pairs consecutive parts into points: an odd trailing part is ignored, text that is not a
        // number becomes 0, and fewer than two parts gives null.
        var splitted = text.Split(new[] { IxrelioConst.Coma });

        if (splitted.Length < 2) return null;

        MouseWindowInfo.ScreenPoint[] result = new MouseWindowInfo.ScreenPoint[splitted.Length / 2];

        for (int i = 0; i < splitted.Length / 2; i++) {
            int.TryParse(splitted[i * 2], out int xRand);
            int.TryParse(splitted[i * 2 + 1], out int yRand);

            result[i] = new MouseWindowInfo.ScreenPoint(xRand, yRand);
        }

        return result;
    }
}
