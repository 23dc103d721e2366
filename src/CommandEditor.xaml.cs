/*
 * Code-behind for a command editor view. Hovering a command button runs its command if the pointer
 * is still over it, after a 200 ms wait when the commands panel is hidden. Backspace in an empty
 * phrase box removes that phrase. Drag and drop and key presses on phrase and action rows go to
 * the row's view model. Hovering an action type sets ActionWiki on the editor's view model only
 * when every catalog command of that type has a text resource. Both hover handlers check
 * IsMouseOver after an await, so a pointer that has already left cancels the action.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jaldenex;
using Jaldenex.WPF.Controls;

/// <summary>
/// Интерактивная логика для CommandEditor.xaml
/// </summary>
public partial class CommandEditor : Div
{
    public CommandEditor()
    {
        InitializeComponent();
    }

    /// <summary>
    /// ActionWiki is cleared first, so a description opened by OnMouseEnterResultPattern does not
    /// stay open over the button now hovered.
    /// </summary>
    async void OnMouseEnter(object sender, MouseEventArgs e)
    {
        ((CommandEditorViewModel)DataContext).ActionWiki = null;

        VectorButton button = (VectorButton)sender;

        // A pointer that only passes over a button while the panel is hidden leaves before the 200
        // ms are up, and the IsMouseOver check below then drops it.
        if (!CommandsBorder.IsVisible)
        {
            await Task.Delay(200);
        }

        if (!button.IsMouseOver)
        {
            return;
        }

        Behaviours.ClearCurrentPopupWait();

        button.Command.Execute(button.CommandParameter);
    }

    void OnKeyDownOneCommand(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Back)
        {
            return;
        }

        if (!(sender is TextBox tb))
        {
            return;
        }

        if (!(tb.DataContext is ListItemViewModel phrase))
        {
            return;
        }

        // A box with any visible text keeps Backspace for normal editing, and e.Handled stays
        // false.
        if (!string.IsNullOrWhiteSpace(tb.Text))
        {
            return;
        }

        phrase.RemoveCommand.Execute(phrase);

        // Marking the key handled stops other handlers from acting on the same Backspace after the
        // phrase is gone.
        e.Handled = true;
    }

    // Phrase and step rows hand drag and drop and key presses to their view model's handlers.
    void OnGripMouseDown(object sender, MouseButtonEventArgs e) => DragDropHandlers.MouseDownAction((FrameworkElement)sender, e);

    void OnGiveFeedback(object sender, GiveFeedbackEventArgs e) => DragDropHandlers.GiveFeedbackAction((FrameworkElement)sender, e);

    void OnPhraseDrop(object sender, DragEventArgs e)
    {
        var element = (FrameworkElement)sender;
        ((ListItemViewModel)element.DataContext).DragItem(element, e);
    }

    void OnActionDrop(object sender, DragEventArgs e)
    {
        var element = (FrameworkElement)sender;
        ((ActionItemViewModel)element.DataContext).DragItem(element, e);
    }

    void OnActionPreviewKeyDown(object sender, KeyEventArgs e)
    {
        var element = (FrameworkElement)sender;
        ((ActionItemViewModel)element.DataContext).PreviewKeyDown(element, e);
    }

    async void OnMouseEnterResultPattern(object sender, MouseEventArgs e)
    {
        var viewModel = (CommandEditorViewModel)DataContext;
        var element = (FrameworkElement)sender;
        var action = (ActionTypeViewModel)element.DataContext;

        // The 40 ms wait, followed by the IsMouseOver check, ignores action types the pointer only
        // sweeps across.
        await Task.Delay(40);

        if (!element.IsMouseOver)
        {
            return;
        }

        var key = action.Value;

        // The description is shown only if the type has catalog entries and each entry's TextKey
        // resolves to a resource; otherwise ActionWiki is cleared.
        if (CommandCatalog.CommandsByType.ContainsKey(key) && CommandCatalog.CommandsByType[key].All(item => ResourceExtensions.HasResource(item.TextKey)))
        {
            Scroller.ScrollToTop();

            await Task.Delay(40);

            // The delegate lets the group clear ActionWiki itself, closing its own description.
            viewModel.ActionWiki = new ActionGroupViewModel(action, delegate
            {
                viewModel.ActionWiki = null;
            });
        }
        else
        {
            viewModel.ActionWiki = null;
        }
    }
}
