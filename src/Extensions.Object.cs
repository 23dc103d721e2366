using System.Linq;

public static class ResourceExtensions {
    public static string GetResource(this string key) {
        return key.GetResource<string>();
    }

    public static T GetResource<T>(this string key) {
        // Null when there is no application or no such resource; for a value type T that null
        // cast throws.
        return (T) System.Windows.Application.Current?.Resources[key];
    }

    public static bool HasResource(this string key) {
        return System.Windows.Application.Current?.Resources.Contains(key) ?? false;
    }

    public static string UnescapeNewlines(this string text) {
        // Turns literal backslash-r and backslash-n sequences into real line breaks.
        return text.Replace("\\r", "\r").Replace("\\n", "\n");
    }

    /// <summary>
    /// Appends the first free number from 2, case-sensitively: "Item" with ["Item", "Item 2"] gives
    /// "Item 3".
    /// </summary>
    public static string UniqueName(this string baseName, string[] existingNames) {
        string candidate;
        int m = 1;
        do {
            candidate = m == 1 ? baseName : $"{baseName} {m}";
            m++;
        }
        while (existingNames.Any(z => z.Equals(candidate)));

        return candidate;
    }
}
