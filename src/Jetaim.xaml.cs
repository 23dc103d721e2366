/*
 * Drives the mouse pointer by spoken digits on a full-virtual-screen overlay split into a 3×3
 * grid. Each digit from 1 to 9 narrows to one cell of the current cell, recorded in _path, and
 * Display resizes the grid rows and columns so the chosen cell becomes the new 3×3 area. A 0 or
 * reaching MaxDigits digits commits: Click moves the pointer to the centre of the chosen cell and
 * the window closes. BindInputSource registers the digit, back and cancel handlers with a
 * PhraseMatcher, and closing removes those same instances. OnLoaded computes the device-pixel size
 * Click needs, then runs any command line text as if it were spoken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

using Ixrelio.Common.Enums;

/// <summary>
/// Interaction logic for Jetaim.xaml
/// </summary>
public partial class JetAimDialog : Window
{
    /// <summary>
    /// Depth limit: the fifth digit commits the click immediately.
    /// </summary>
    public const int MaxDigits = 5;

    /// <summary>
    /// Window size in device pixels, set in OnLoaded; Click divides these, so they stay 0 until the
    /// window has loaded.
    /// </summary>
    private double w;
    private double h;
    
    private readonly List<int> _path = new List<int>();
    private readonly TextBlock[] tbs;

    private PhraseMatcher _phraseMatcher;
    private string _commandLine;

    private readonly PhraseCheck _backPhrase;
    private readonly PhraseCheck[] _cancelPhrases;

    public JetAimDialog()
    {
        InitializeComponent();
        // Cell order matches keypad numbering: index digit-1, so 1 is top-left and 9 is
        // bottom-right.
        tbs = new[] { TopLeftCell, TopCenterCell, TopRightCell, MiddleLeftCell, MiddleCenterCell, MiddleRightCell, BottomLeftCell, BottomCenterCell, BottomRightCell };
        Top = SystemParameters.VirtualScreenTop;
        Left = SystemParameters.VirtualScreenLeft;
        Width = SystemParameters.VirtualScreenWidth;
        Height = SystemParameters.VirtualScreenHeight;
        // An empty path lays out the grid over the whole window.
        Display(new int[0]);
        _backPhrase = new PhraseCheck(ResourceExtensions.GetResource("_Back"), OnBack);
        // Union removes duplicates when the expansions of the close and cancel words overlap.
        _cancelPhrases = WordVariationStore.ExpandWordVariations(ResourceExtensions.GetResource("_Close"))
            .Union(WordVariationStore.ExpandWordVariations(ResourceExtensions.GetResource("_Cancel")))
            .Select(CreateCancelPhrase)
            .ToArray();
    }
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // The window handle exists only once the source is initialized, so exclusion from Alt+Tab
        // cannot be done in the constructor.
        MouseWindowInfo.ExcludeFromAltTab(new WindowInteropHelper(this).Handle);
    }
    internal void BindInputSource(PhraseMatcher phraseMatcher, string commandLine)
    {
        _phraseMatcher = phraseMatcher;
        _commandLine = commandLine;
        // Must be called before the window loads for _commandLine to be run in OnLoaded;
        // Jetaim_OnClosed removes these exact instances.
        _phraseMatcher.AddMatcher(DoubleClickCheck);
        _phraseMatcher.AddPhrase(_backPhrase);
        foreach (var phrase in _cancelPhrases)
        {
            _phraseMatcher.AddPhrase(phrase);
        }
    }
    private void Jetaim_OnClosed(object sender, EventArgs e)
    {
        if (_phraseMatcher != null)
        {
            _phraseMatcher.RemoveMatcher(DoubleClickCheck);
            _phraseMatcher.RemovePhrase(_backPhrase);
            foreach (var phrase in _cancelPhrases)
            {
                _phraseMatcher.RemovePhrase(phrase);
            }
        }
    }
    private PhraseCheck CreateCancelPhrase(string phrase)
    {
        return new PhraseCheck(phrase, OnCancel);
    }
    private bool OnCancel()
    {
        AppEnvironment.RunOnUiThread(new Action(Close), DispatcherPriority.Normal);
        return true;
    }
    /// <summary>
    /// With no digits entered, back closes the overlay; otherwise it drops the last digit and
    /// redraws one level up.
    /// </summary>
    private bool OnBack()
    {
        if (_path.Count == 0)
        {
            AppEnvironment.RunOnUiThread(new Action(Close), DispatcherPriority.Normal);
        }
        else
        {
            _path.RemoveAt(_path.Count - 1);
            AppEnvironment.RunOnUiThread(new Action(Redisplay), DispatcherPriority.Normal);
        }
        return true;
    }
    private bool DoubleClickCheck(string text)
    {
        int number;
        // Spaces and commas are stripped, so "3 4" and "3,4" both parse as 34; non-numeric text,
        // negative numbers or values beyond int range are not handled and return false.
        if (!int.TryParse(text.Replace(" ", "").Replace(",", ""), out number) || number < 0)
        {
            return false;
        }
        if (number == 0)
        {
            Click(_path);
            AppEnvironment.RunOnUiThread(new Action(Close), DispatcherPriority.Normal);
        }
        else if (number < 10)
        {
            _path.Add(number);
            if (_path.Count >= MaxDigits)
            {
                Click(_path);
                AppEnvironment.RunOnUiThread(new Action(Close), DispatcherPriority.Normal);
            }
            else
            {
                AppEnvironment.RunOnUiThread(new Action(Redisplay), DispatcherPriority.Normal);
            }
        }
        else
        {
            // Multi-digit input is taken one digit at a time; for "340" digits 3 and 4 are added,
            // then the 0 commits.
            var values = number.ToString();
            for (int i = 0; i < values.Length; i++)
            {
                char value = values[i];
                int digit = int.Parse(value.ToString());
                if (digit == 0)
                {
                    Click(_path);
                    AppEnvironment.RunOnUiThread(new Action(Close), DispatcherPriority.Normal);
                    return true;
                }
                _path.Add(digit);
                if (_path.Count >= MaxDigits)
                {
                    Click(_path);
                    AppEnvironment.RunOnUiThread(new Action(Close), DispatcherPriority.Normal);
                    return true;
                }
            }
            AppEnvironment.RunOnUiThread(new Action(Redisplay), DispatcherPriority.Normal);
        }
        return true;
    }
    /// <summary>
    /// For w = 1920 and path [9, 1], the first step gives cellWidth 640 and x 1280, the second
    /// gives cellWidth about 213.3 and adds 0, so the pointer goes to x ≈ 1386; an empty path
    /// targets the centre of the whole area.
    /// </summary>
    private void Click(IEnumerable<int> path)
    {
        double y = 0;
        double x = 0;
        var cellWidth = w;
        var cellHeight = h;
        foreach (var digit in path)
        {
            cellWidth /= 3;
            cellHeight /= 3;
            y += ((digit - 1) / 3) * cellHeight;
            x += ((digit - 1) % 3) * cellWidth;
        }
        InputSimulator.MoveMouse((int)(x + cellWidth / 2), (int)(y + cellHeight / 2), MouseMoveType.Absolute, MouseMoveTranslation.None);
    }
    private void Redisplay()
    {
        Display(_path);
    }
    private void Display(IEnumerable<int> path)
    {
        double top = Top;
        double left = Left;
        double width = Width;
        double height = Height;

        var count = path.Count();
        foreach (int v in path)
        {
            width /= 3;
            height /= 3;
            top += ((v - 1) / 3) * height;
            left += ((v - 1) % 3) * width;

        }
        // Text shrinks with the cell, and the glow halves with each level: blur radius 8 with no
        // digits, 4 after one, 2 after two.
        foreach (var tb in tbs)
        {
            tb.FontSize = height / 4;
            tb.Effect =
                new DropShadowEffect
                {
                    Color = Colors.White,
                    ShadowDepth = 0,
                    BlurRadius = count == 0 ? 8d : 8d / (2 * count),
                };
        }
        // Rows and columns sized to the cell's offset and size place the middle row and column
        // exactly over the chosen cell.
        LeftColumn.Width = new GridLength(left);
        MiddleColumn.Width = new GridLength(width);
        TopRow.Height = new GridLength(top);
        MiddleRow.Height = new GridLength(height);

    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        var presentationSource = System.Windows.PresentationSource.FromVisual(this);
        if (presentationSource != null)
        {
            var m =
                presentationSource.CompositionTarget.TransformToDevice;
            // to correct dpi "problem" 
            w = Width * m.M11;
            // Multiplying by the device transform converts WPF units to pixels; at 125% scaling
            // 1536×864 becomes 1920×1080.
            h = Height * m.M22;
        }

        WindowState = WindowState.Maximized;
        if (!string.IsNullOrWhiteSpace(_commandLine))
        {
            // Runs after w and h are set, because a committing command line calls Click, which
            // depends on them.
            DoubleClickCheck(_commandLine);
        }

    }
}
