/*
 * Shows an optional lead-in text followed by up to ten phrases, each in its own indexed text
 * brush, and collapses itself when there is nothing to show. Only a change to Phrases or the end
 * of initialization rebuilds the inlines; PreText and IsSplitByEnter are only read during that
 * rebuild.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Jaldenex;

internal class PhrasesTextBlock : TextBlock
{
    #region Dependency Properties

    public List<string> Phrases
    {
        get { return (List<string>)GetValue(PhrasesProperty); }
        set { SetValue(PhrasesProperty, value); }
    }

    public static readonly DependencyProperty PhrasesProperty = DependencyProperty.Register("Phrases", typeof(List<string>), typeof(PhrasesTextBlock), new PropertyMetadata((o, args) => ((PhrasesTextBlock)o).ListOrPrefixChanged()));

    public string PreText
    {
        get { return (string)GetValue(PreTextProperty); }
        set { SetValue(PreTextProperty, value); }
    }

    public static readonly DependencyProperty PreTextProperty = DependencyProperty.Register("PreText", typeof(string), typeof(PhrasesTextBlock), new PropertyMetadata());

    public bool IsSplitByEnter
    {
        get { return (bool)GetValue(IsSplitByEnterProperty); }
        set { SetValue(IsSplitByEnterProperty, value); }
    }

    public static readonly DependencyProperty IsSplitByEnterProperty = DependencyProperty.Register("IsSplitByEnter", typeof(bool), typeof(PhrasesTextBlock), new FrameworkPropertyMetadata(false));

    #endregion

    public PhrasesTextBlock()
    { Visibility = Visibility.Collapsed; }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        ListOrPrefixChanged();
    }

    private void ListOrPrefixChanged()
    {
        // Property callbacks that fire during loading are ignored until IsInitialized is true;
        // OnInitialized then performs the first build.
        if (!IsInitialized)
        { return; }

        bool splitByEnter = IsSplitByEnter;
        List<string> list = Phrases;

        Inlines.Clear();

        // Visible when PreText is non-blank or the list has items; otherwise the element stays
        // Collapsed, as it starts in the constructor.
        Visibility = !string.IsNullOrWhiteSpace(PreText) || (list != null && list.Count > 0) ? Visibility.Visible : Visibility.Collapsed;

        if (!string.IsNullOrWhiteSpace(PreText))
        { Inlines.Add(new Run(PreText) { Foreground = ("br_Text_" + 0).GetResource<SolidColorBrush>() }); }

        if (list == null)
        { return; }

        int maxCount = list.Count;
        // Output is capped at ten phrases. A 12-item list shows indices 0 to 9, using brushes
        // br_Text_0 to br_Text_9.
        if (maxCount > 10)
        { maxCount = 10; }

        for (int i = 0; i < maxCount; i++)
        {
            // The last shown phrase gets no separator; the others end with a newline or ", "
            // depending on IsSplitByEnter.
            string phrase = i == maxCount - 1 ? list[i] : list[i] + (splitByEnter ? Environment.NewLine : ", ");

            Inlines.Add(new Run(phrase) { Foreground = ("br_Text_" + i).GetResource<SolidColorBrush>() });
        }
    }
}
