/*
 * Shows a popup listing the variables whose keys start with the token being typed in one text box,
 * driven by an autocomplete behaviour. The constructor reads the current token and filters the
 * default view of the variables by it. RefreshFilter rereads the token after each edit. SelectNext
 * and SelectPrevious move through the list and wrap around at the ends. CommitSelection writes the
 * chosen key into the text box.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Ixrelio.Common;
using Ixrelio.Common.Model.Interface;

internal partial class AutoCompletePopup
{
    private readonly TextBox _textbox;
    private readonly AutoCompleteBehavior _intellisense;
    private string _textFragment;

    private readonly ICollectionView _collectionView;
    public ICollectionView Items { get { return _collectionView; } }

    public AutoCompletePopup(AutoCompleteBehavior intellisense, TextBox tb, System.Collections.Generic.IEnumerable<IVariable> variables)
    {
        _textbox = tb;
        _intellisense = intellisense;
        _textFragment = _intellisense.GetCurrentToken(_textbox);

        // The default view is shared with any other binding to the same collection, so this filter
        // applies there too.
        _collectionView = CollectionViewSource.GetDefaultView(variables);
        Items.Filter = MatchesPrefix;

        InitializeComponent();

        PlacementTarget = _textbox;
    }

    public bool IsOwnerTextBox(TextBox tb)
    {
        return ReferenceEquals(tb, _textbox);
    }

    public bool MatchesPrefix(object item)
    {
        var variable = item as IVariable;
        if (variable == null) return false;
        // Null keys never match. Case is ignored, so "ab" matches "ABC", and an empty token
        // matches every key.
        return variable.Key?.StartsWith(_textFragment, StringComparison.OrdinalIgnoreCase) == true;
    }

    public bool IsEmpty
    {
        get { return suggestionList.Items.Count == 0; }
    }

    public void RefreshFilter()
    {
        _textFragment = _intellisense.GetCurrentToken(_textbox);
        Items.Refresh();
        // Selection returns to the first match after each refresh, so the arrow keys start from
        // the top.
        suggestionList.SelectedIndex = 0;
    }

    public void CommitSelection()
    {
        var input = _intellisense.GetCurrentToken(_textbox);
        var selected = GetSelectedKey();
        // Skips when nothing is selected or the key is shorter than the typed token, since the
        // Substring below needs the key to be at least that long.
        if (string.IsNullOrWhiteSpace(selected) || selected.Length < input.Length) return;

        if (AutoCompleteBehavior.GetIsKeyField(_textbox))
        {
            _textbox.Text = selected;
            // Key fields hold only the key, so the whole text is replaced and the caret goes to
            // its end.
            _textbox.SelectionStart = selected.Length;
        }
        else
        {
            // Example: token "na" and key "name" insert "me}" at the caret, and the caret moves 3
            // places forward. The new position is read before the text is replaced.
            var completionText = selected.Substring(input.Length) + "}";
            var newPosition = _textbox.SelectionStart + completionText.Length;

            _textbox.Text = _textbox.Text.Insert(_textbox.SelectionStart, completionText);
            _textbox.SelectionStart = newPosition;
        }
    }

    public string GetSelectedKey()
    {
        var variable = suggestionList.SelectedValue as IVariable;
        return variable?.Key;
    }

    public void SelectNext()
    {
        if (suggestionList.SelectedIndex == -1)
        {
            suggestionList.SelectedIndex = 0;
        }
        else if (suggestionList.SelectedIndex == suggestionList.Items.Count - 1)
        {
            suggestionList.SelectedIndex = 0;
        }
        else
        {
            suggestionList.SelectedIndex = suggestionList.SelectedIndex + 1;
        }
        // The guard skips scrolling when no item ends up selected.
        if (suggestionList.SelectedIndex >= 0) suggestionList.ScrollIntoView(suggestionList.Items[suggestionList.SelectedIndex]);
    }

    public void SelectPrevious()
    {
        if (suggestionList.SelectedIndex == -1)
        {
            suggestionList.SelectedIndex = 0;
        }
        else if (suggestionList.SelectedIndex == 0 && suggestionList.Items.Count > 0 )
        {
            // From the first item, selection wraps to the last.
            suggestionList.SelectedIndex = suggestionList.Items.Count - 1;
        }
        else
        {
            suggestionList.SelectedIndex = suggestionList.SelectedIndex - 1;
        }
        if (suggestionList.SelectedIndex >= 0) suggestionList.ScrollIntoView(suggestionList.Items[suggestionList.SelectedIndex]);
    }

    void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        ((ListBoxItem)sender).IsSelected = true;
        // Selecting the clicked item first makes CommitSelection read that item's key.
        CommitSelection();
    }
}
