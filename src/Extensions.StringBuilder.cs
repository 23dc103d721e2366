using System.Text;

/// <summary>
/// Extensions to be applied to the StringBuilder Object
/// </summary>
public static class StringBuilderExtensions {
    /// <summary>
    /// Appends multiple strings from a simple array
    /// </summary>
    /// <param name="b"></param>
    /// <param name="c"></param>
    public static void AppendAll(this StringBuilder b, params string[] c) {
        // Values are appended back to back with no separator.
        foreach (string value in c) b.Append(value);
    }
}
