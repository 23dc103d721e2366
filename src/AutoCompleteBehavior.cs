/*
 * Attached properties turn autocomplete on for TextBoxes and editable ComboBoxes, wiring their
 * events to the one static instance recorded by Attach, so Attach must run before either property
 * is set to true. In a text box, Shift with Oem4 opens a popup of variables from the registered
 * providers and the execution context. Later text, selection and focus changes refilter that
 * popup, or close it once the caret leaves an open brace or nothing matches. While the popup is
 * open, Up and Down move its selection and Enter commits it, but only its owning text box drives
 * it.
 */
using Ixrelio.Common.Model.Interface;
using Jaldenex.WPF.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

internal class AutoCompleteBehavior {
    /// <summary>
    /// The getters are stored rather than their results, so every GetCustomVariables call sees
    /// current values; removing one needs the same delegate that was added.
    /// </summary>
    private readonly List<Func<IEnumerable<IVariable>>> customVariablesGetters = new List<Func<IEnumerable<IVariable>>>();

    public void AddVariableProvider(Func<IEnumerable<IVariable>> getter) => customVariablesGetters.Add(getter);

    public void RemoveVariableProvider(Func<IEnumerable<IVariable>> getter) => customVariablesGetters.Remove(getter);

    /// <summary>
    /// Each call overwrites the static instance; the attached properties bind handlers to whichever
    /// instance is current when they become true.
    /// </summary>
    public void Attach(ExecutionContext executionContext) {
        instance = this;
        this.executionContext = executionContext;
    }

    public static bool GetIsEnabled(DependencyObject d) => (bool)d.GetValue(IsEnabledProperty);

    public static void SetIsEnabled(DependencyObject d, bool v) => d.SetValue(IsEnabledProperty, v);

    /// <summary>
    /// Only a change to true wires handlers: a TextBox gets the four editing handlers, and an
    /// editable ComboBox gets only a key handler.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(AutoCompleteBehavior), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, (d, e) => {
        if (!(bool)e.NewValue) return;
        var textBox = d as TextBox;
        if (textBox != null) {
            textBox.TextChanged += instance.TextEditor_TextChanged;
            textBox.LostFocus += instance.TextEditor_LostFocus;
            textBox.PreviewKeyDown += instance.TextEditor_PreviewKeyDown;
            textBox.SelectionChanged += instance.TextEditor_SelectionChanged;
        }
        var comboBox = d as ComboBox;
        // The handler goes on the ComboBox's parent, so arrow keys are caught during its preview
        // pass and checked against focus within that parent.
        if (comboBox != null && comboBox.IsEditable) (((ComboBox)d).Parent as FrameworkElement).PreviewKeyDown += instance.EditableComboBox_PreviewKeyDown;
    }));

    public static bool GetIsKeyField(DependencyObject d) => (bool)d.GetValue(IsKeyFieldProperty);

    public static void SetIsKeyField(DependencyObject d, bool v) => d.SetValue(IsKeyFieldProperty, v);

    /// <summary>
    /// Key fields also listen for keyboard focus, so the popup can open on entry even with empty
    /// text, because IsKeyEditor accepts a blank token for them.
    /// </summary>
    public static readonly DependencyProperty IsKeyFieldProperty = DependencyProperty.RegisterAttached("IsKeyField", typeof(bool), typeof(AutoCompleteBehavior), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, (d, e) => {
        if (!(bool)e.NewValue) return;
        var textBox = d as TextBox;
        if (textBox != null) {
            textBox.TextChanged += instance.TextEditor_TextChanged;
            textBox.LostFocus += instance.TextEditor_LostFocus;
            textBox.PreviewKeyDown += instance.TextEditor_PreviewKeyDown;
            textBox.SelectionChanged += instance.TextEditor_SelectionChanged;
            textBox.GotKeyboardFocus += instance.KeyTextEditor_GotKeyboardFocus;
        }
    }));

    /// <summary>
    /// Pressing a modifier on its own must not move or close the popup, so these keys are ignored.
    /// </summary>
    private static readonly Key[] additionalKeysDown = new[] { Key.RightShift, Key.LeftShift, Key.RightAlt, Key.LeftAlt, Key.RightCtrl, Key.LeftCtrl };

    private void EditableComboBox_PreviewKeyDown(object sender, KeyEventArgs e) {
        // There is nothing to navigate unless a popup is open.
        if (additionalKeysDown.Any(key => key == e.Key) || keyListBoxList == null) return;
        if (!((FrameworkElement)sender).IsKeyboardFocusWithin) return;
        if (e.Key == Key.Up) {
            keyListBoxList.SelectPrevious();
            e.Handled = true;
        } else if (e.Key == Key.Down) {
            keyListBoxList.SelectNext();
            e.Handled = true;
        }
    }

    void TextEditor_PreviewKeyDown(object sender, KeyEventArgs e) {
        if (additionalKeysDown.Any(key => key == e.Key)) return;
        var textBox = (TextBox)sender;
        if (!textBox.IsKeyboardFocused) return;
        try {
            if (keyListBoxList != null) {
                // A popup opened for another text box is left alone.
                if (!keyListBoxList.IsOwnerTextBox(textBox)) return;
                // Shift with Oem6 closes the popup without committing and without setting Handled,
                // so the key still reaches the text box.
                if (e.Key == Key.Oem6 && Keyboard.Modifiers == ModifierKeys.Shift) {
                    Close();
                } else if (e.Key == Key.Enter || e.Key == Key.Return) {
                    keyListBoxList.CommitSelection();
                    Close();
                    e.Handled = true;
                } else if (e.Key == Key.Up) {
                    keyListBoxList.SelectPrevious();
                    e.Handled = true;
                } else if (e.Key == Key.Down) {
                    keyListBoxList.SelectNext();
                    e.Handled = true;
                }
            } else {
                // With no popup open, Shift with Oem4 is the only key that opens one.
                if (e.Key == Key.Oem4 && Keyboard.Modifiers == ModifierKeys.Shift) ShowPopup(textBox);
            }
        } catch (Exception ex) {
            // Exceptions from the popup logic are logged here and not propagated.
            AppBootstrap.Logger.Log(ex, LogLevel.Normal);
        }
    }

    private AutoCompletePopup keyListBoxList;
    private ExecutionContext executionContext;
    private static AutoCompleteBehavior instance;

    /// <summary>
    /// Providers are queried again on each call, so the list reflects current variables; the
    /// entries from the attached context come last.
    /// </summary>
    private IEnumerable<IVariable> GetCustomVariables() => customVariablesGetters.SelectMany(getter => getter()).Concat(executionContext.Variables);

    /// <summary>
    /// The popup is stored so that the key and text handlers can find it, and it opens at once.
    /// </summary>
    private void ShowPopup(TextBox textBox) => keyListBoxList = new AutoCompletePopup(this, textBox, GetCustomVariables()) { IsOpen = true};

    /// <summary>
    /// Once the field is null, further calls do nothing; the other handlers treat a null field as
    /// "no popup".
    /// </summary>
    public void Close() {
        if (keyListBoxList == null) return;
        keyListBoxList.IsOpen = false;
        keyListBoxList = null;
    }

    void TextEditor_LostFocus(object sender, RoutedEventArgs e) {
        var textBox = (TextBox)sender;
        if (keyListBoxList?.IsOwnerTextBox(textBox) ?? false) Close();
    }

    void TextEditor_TextChanged(object sender, TextChangedEventArgs e) => UpdateKeyListBoxList((TextBox)sender);

    void TextEditor_SelectionChanged(object sender, RoutedEventArgs e) => UpdateKeyListBoxList((TextBox)sender);

    void KeyTextEditor_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) => UpdateKeyListBoxList((TextBox)sender);

    /// <summary>
    /// This runs only for the focused box. If that box owns the popup, the popup closes when IsEnd
    /// says the caret has left the token; otherwise it refilters and closes when empty. If the box
    /// does not own the popup, one opens when IsKeyEditor finds a completable token.
    /// </summary>
    void UpdateKeyListBoxList(TextBox textBox) {
        if (!textBox.IsKeyboardFocused) return;
        if (keyListBoxList?.IsOwnerTextBox(textBox) ?? false) {
            if (IsEnd(textBox)) {
                Close();
            } else {
                keyListBoxList.RefreshFilter();
                if (keyListBoxList.IsEmpty) Close();
            }
        } else {
            if (IsKeyEditor(textBox)) ShowPopup(textBox);
        }
    }

    /// <summary>
    /// Key fields use their whole text. Otherwise the token runs from just after the nearest '{'
    /// left of the caret up to the caret: "a{us" with caret 4 finds '{' at 1 and returns
    /// Substring(2, 2) = "us". With no '{' to the left, the token is empty.
    /// </summary>
    public string GetCurrentToken(TextBox textBox) {
        if (GetIsKeyField(textBox)) return textBox.Text;
        int currentPosition = textBox.SelectionStart;
        for (int i = textBox.SelectionStart - 1; i >= 0; i--) {
            if (textBox.Text[i] == '{') {
                if (i + 1 == textBox.Text.Length) return "";
                return textBox.Text.Substring(i + 1, currentPosition - i - 1);
            }
        }
        return "";
    }

    /// <summary>
    /// A variable matches when its key starts with the token, ignoring case, but is not exactly
    /// equal to it: token "user" matches key "User", but "User" does not.
    /// </summary>
    bool Contains(string part, IVariable keySymbol) => keySymbol.Key != null && keySymbol.Key != part && keySymbol.Key.StartsWith(part, StringComparison.OrdinalIgnoreCase);

    bool IsKeyEditor(TextBox textBox) {
        var key = GetCurrentToken(textBox);
        // A blank token opens the popup only in key fields.
        if (string.IsNullOrWhiteSpace(key)) {
            if (GetIsKeyField(textBox)) return true;
            return false;
        }
        // No variable extends the token, so there is nothing to offer.
        if (GetCustomVariables().All(ks => !Contains(key, ks))) return false;
        if (GetIsKeyField(textBox)) return true;
        // For other fields, the caret must follow a '{' with no '}' between them. To the right,
        // the text must reach another '{' or the end before any '}', which means the brace is
        // still unclosed.
        for (int i = textBox.SelectionStart - 1; i >= 0; i--) {
            if (textBox.Text[i] == '{') {
                for (int j = textBox.SelectionStart; j < textBox.Text.Length; j++) {
                    if (textBox.Text[j] == '{') return true;
                    if (textBox.Text[j] == '}') return false;
                }
                return true;

            }
            if (textBox.Text[i] == '}') return false;
        }
        return false;
    }

    /// <summary>
    /// A key field ends once no variable's key extends its whole text.
    /// </summary>
    bool IsEnd(TextBox textBox) {
        // no suggestions when caret is out of brackets
        if (GetIsKeyField(textBox)) return GetCustomVariables().All(ks => !Contains(textBox.Text, ks));
        // Scanning left, a '}' before any '{', or no '{' at all, puts the caret outside braces.
        bool opened = false;
        for (int i = textBox.SelectionStart - 1; i >= 0; i--) {
            if (textBox.Text[i] == '{') {
                opened = true;
                break;
            }
            if (textBox.Text[i] == '}') return true;
        }
        if (!opened) return true;
        // Scanning right, a '}' before the next '{' also ends suggestions: "{ab}" with caret 2
        // sees '}' at 3 and returns true.
        for (int i = textBox.SelectionStart; i < textBox.Text.Length; i++) {
            if (textBox.Text[i] == '{') {
                break;
            }
            if (textBox.Text[i] == '}') return true;
        }
        return false;
    }
}
