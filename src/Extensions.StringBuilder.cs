using System.Text;

/// <summary>
/// Extensions to be applied to the StringBuilder Object
/// </summary>
public static class StringBuilderExtensions {
    /// <summary>
    /// Appends multiple strings from a simple array
    /// </summary>
    /// <param name="builder"></param>
    /// <param name="values"></param>
    public static void AppendAll(this StringBuilder builder, params string[] values) {
        // Values are appended back to back with no separator.
        foreach (string value in values) builder.Append(value);
    }
}
