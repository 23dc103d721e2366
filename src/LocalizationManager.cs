/*
 * Holds the UI language choice and an attached ToolTip property for WPF elements. The UI language
 * is fixed once per process from the system UI culture. LoadLanguagesAsync reads Languages.json on
 * a worker thread into Languages and falls back to a new instance when that fails.
 */
using Ixrelio.Common.Model;
using Jaldenex;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

internal class LocalizationManager
{
    /// <summary>
    /// Setting the attached property rebuilds the element's tooltip. A '|' becomes a line break,
    /// and a leading '^' shows the whole text gray at size 12; otherwise the part after the first
    /// '^' goes gray on a new line. For example, "Save^Ctrl+S" gives a normal "Save" with a gray
    /// "Ctrl+S" below it, and only the first two segments are used.
    /// </summary>
    public static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(string), typeof(LocalizationManager), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
        (d, e) =>
        {
            var element = (FrameworkElement)d;
            String text = (string)e.NewValue;

            // A null value clears the tooltip instead of building an empty one.
            if (e.NewValue == null)
            {
                element.ToolTip = null;
                return;
            }

            var toolTipText = new TextBlock();

            text = text.Replace("|", Environment.NewLine);

            if (text.StartsWith("^"))
            {
                ToPlainText(toolTipText, text.Substring(1));
            }
            else
            {
                if (text.Contains("^"))
                {
                    var strings = text.Split("^");

                    if (strings.Length > 1)
                    {
                        toolTipText.Inlines.Add(new Run(strings[0]));
                        ToPlainText(toolTipText, Environment.NewLine + strings[1]);
                    }
                }
                else
                    toolTipText.Inlines.Add(new Run(text));
            }

            element.ToolTip = toolTipText;
        }));

    private static readonly string currentLanguage = "en-US";

    private readonly ObservableCollection<CodeName> uiLanguages = new ObservableCollection<CodeName>() { new CodeName("ru-RU", "Pусский"), new CodeName("en-US", "English"), new CodeName("uk-UA", "Українська") };

    /// <summary>
    /// Russian, Belarusian and Kazakh cultures map to ru-RU and Ukrainian to uk-UA; any other
    /// culture, or a failure reading it, keeps en-US.
    /// </summary>
    static LocalizationManager()
    {
        try
        {
            string lang = CultureInfo.CurrentUICulture.Name;

            if (lang == "ru-RU" || lang == "be-BY" || lang == "kk-KZ")
                currentLanguage = "ru-RU";
            else if (lang == "uk-UA")
                currentLanguage = "uk-UA";
        }
        catch { }
    }

    private static void ToPlainText(TextBlock toolTipText, String text)
    {
        toolTipText.Inlines.Add(new Run(text) { Foreground = ResourceExtensions.GetResource<SolidColorBrush>("br_Gray"), FontSize = 12 });
    }

    public static string GetToolTip(DependencyObject d)
    {
        return (string)d.GetValue(ToolTipProperty);
    }

    public static void SetToolTip(DependencyObject d, string v)
    {
        d.SetValue(ToolTipProperty, v);
    }

    public static string CurrentLanguage => currentLanguage;

    public ObservableCollection<CodeName> AvailableLanguages => uiLanguages;
    public VoiceDialing Languages { get; set; }

    public Task LoadLanguagesAsync()
    {
        return Task.Run(InitLanguages);
    }

    private void InitLanguages()
    {
        try
        {
            var langFile = Path.Combine(AppEnvironment.ResourcesFolder, "Languages.json");
            Languages = JsonConvert.DeserializeObject<VoiceDialing>(File.ReadAllText(langFile));
        }
        catch (Exception ex)
        {
            AppBootstrap.Logger.Log(ex, LogLevel.Normal);
        }

        // A missing file, a parse error, a null result or an empty Acapela list all leave a new
        // default VoiceDialing in place.
        if (Languages == null || Languages.Acapela.Length == 0)
            Languages = new VoiceDialing();
    }
}
