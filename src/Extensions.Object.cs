using System.Linq;

public static class ResourceExtensions {
    public static string GetResource(this string b) {
        return b.GetResource<string>();
    }

    public static T0 GetResource<T0>(this string b) {
        // Null when there is no application or no such resource; for a value type T0 that null
        // cast throws.
        return (T0) System.Windows.Application.Current?.Resources[b];
    }

    public static bool HasResource(this string b) {
        return System.Windows.Application.Current?.Resources.Contains(b) ?? false;
    }

    public static string UnescapeNewlines(this string b) {
        // Turns literal backslash-r and backslash-n sequences into real line breaks.
        return b.Replace("\\r", "\r").Replace("\\n", "\n");
    }

    /// <summary>
    /// Appends the first free number from 2, case-sensitively: "Item" with ["Item", "Item 2"] gives
    /// "Item 3".
    /// </summary>
    public static string UniqueName(this string b, string[] c) {
        string candidate;
        int m = 1;
        do {
            candidate = m == 1 ? b : $"{b} {m}";
            m++;
        }
        while (c.Any(z => z.Equals(candidate)));

        return candidate;
    }
}
