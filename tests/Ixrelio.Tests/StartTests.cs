using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

public class StartTests
{
    /// <summary>Files of other program versions, kept out of the build (the csproj's Compile Remove list).</summary>
    static readonly string[] OldFiles = XDocument.Load(Path.Combine(FindSrc(), "Ixrelio.csproj")).Descendants("Compile").Select(c => Path.GetFileName((string)c.Attribute("Remove"))).ToArray();

    /// <summary>System.Windows.Input.MouseButton, a WPF enum that does not load here.</summary>
    static readonly string[] MouseButtonNames = { "Left", "Middle", "Right", "XButton1", "XButton2" };

    [Fact]
    public void EveryResourceKeyTheCodeAndXamlReadIsInTheStringsOrThemeDictionary()
    {
        string src = FindSrc();
        var defined = new HashSet<string>();
        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        foreach (string file in new[] { "Resources/Strings.xaml", "Resources/ThemeDictionary.xaml" })
            foreach (var key in XDocument.Load(Path.Combine(src, file)).Root.Elements().Attributes(x + "Key"))
                Assert.True(defined.Add(key.Value), "duplicate key " + key.Value);

        var used = new Dictionary<string, string>();
        foreach (string path in Directory.EnumerateFiles(src, "*.*", SearchOption.AllDirectories))
        {
            string name = Path.GetFileName(path);
            if (path.Contains("/obj/") || path.Contains("/bin/") || OldFiles.Contains(name))
                continue;
            if (name.EndsWith(".cs"))
                ReadCodeKeys(StripComments(File.ReadAllText(path)), name, used);
            else if (name.EndsWith(".xaml") && !path.Contains("/Resources/"))
                ReadXamlKeys(File.ReadAllText(path), name, used);
        }

        Assert.True(used.Count > 300, "keys found: " + used.Count);
        var missing = used.Keys.Where(k => !defined.Contains(k)).Select(k => k + " (" + used[k] + ")").ToList();
        Assert.True(missing.Count == 0, "missing: " + string.Join(", ", missing));
    }

    static void ReadCodeKeys(string code, string file, Dictionary<string, string> used)
    {
        // A literal next to '+' is a part of a built key; the enum-built keys are expanded below.
        foreach (Match m in Regex.Matches(code, @"(?<!\+\s*)""((?:_[A-Z]|br_|svg_|cur_)[A-Za-z0-9_]*[A-Za-z0-9])""(?!\s*\+)"))
            used[m.Groups[1].Value] = file;
        foreach (Match m in Regex.Matches(code, @"GetResource<[^>]+>\(\s*""([^""]+)""\s*\)"))
            used[m.Groups[1].Value] = file;
        foreach (Match m in Regex.Matches(code, @"""_([A-Za-z]+)_""\s*\+|\$""_([A-Za-z]+)_\{|EnumLabel<(?:[\w.]+\.)?(\w+)>"))
        {
            string enumName = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
            foreach (string value in EnumNames(enumName))
                used["_" + enumName + "_" + value] = file;
        }
    }

    static void ReadXamlKeys(string xaml, string file, Dictionary<string, string> used)
    {
        foreach (Match m in Regex.Matches(xaml, @"\{(?:StaticResource|DynamicResource)\s+([^}\s]+)\s*\}"))
            if (!xaml.Contains("x:Key=\"" + m.Groups[1].Value + "\""))
                used[m.Groups[1].Value] = file;
        foreach (Match m in Regex.Matches(xaml, @"""(_[A-Z][A-Za-z0-9_]*)"""))
            used[m.Groups[1].Value] = file;
    }

    static IEnumerable<string> EnumNames(string enumName)
    {
        if (enumName == "MouseButton")
            return MouseButtonNames;
        Type type = typeof(Ixrelio.Common.Enums.ActionType).Assembly.GetType("Ixrelio.Common.Enums." + enumName)
            ?? typeof(Ixrelio.Secure.RecordingStatus).Assembly.GetType("Ixrelio.Secure." + enumName);
        // Other built keys (achievement codes) come from the server and are not known here.
        return type != null ? Enum.GetNames(type) : new string[0];
    }

    static string StripComments(string code)
    {
        return Regex.Replace(code, @"//[^\n]*|/\*.*?\*/", "", RegexOptions.Singleline);
    }

    static string FindSrc()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "src", "Ixrelio.csproj")))
            dir = dir.Parent;
        return Path.Combine(dir.FullName, "src");
    }
}
