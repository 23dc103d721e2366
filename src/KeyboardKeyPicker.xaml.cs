/*
 * Holds one chosen key or mouse button, saved as JSON, and a picker control that offers buttons
 * whose Tag is a key or mouse button. Clicking a button builds a fresh binding from its Tag and
 * stores it in SelectedKey. Every change of SelectedKey then disables the matching button and
 * enables the rest, so the disabled button marks the current choice.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jaldenex.WPF;
using Newtonsoft.Json;

/// <summary>
/// Only M and K are serialized, and both go through Bind. Setting one clears the other, a null
/// value leaves the binding as it was, and when both are non-null the one set last wins.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class MouseKeyBinding {
	[JsonProperty("M")] public int? MouseButtonCode {
		get => (int?)MouseButton;
		set => Bind((MouseButton?)value);
	}

	[JsonProperty("K")] public int? KeyCode {
		get => (int?)Key;
		set => Bind((Key?)value);
	}

	public MouseButton? MouseButton { get; private set; }
	/// <summary>
	/// A new binding starts as LeftCtrl, which stays when neither stored value is set.
	/// </summary>
	public Key? Key { get; private set; } = System.Windows.Input.Key.LeftCtrl;

	public void Bind(MouseButton button)
	{
		MouseButton = button;
		Key         = null;
	}
	public void Bind(Key button)
	{
		MouseButton = null;
		Key         = button;
	}
	public void Bind(object button)
	{
		if (button is Key key)
			Bind(key);
		if (button is MouseButton mouseButton)
			Bind(mouseButton);
	}

	public override bool Equals(object other)
	{
		if (other == null)
			return false;

		// Lets a bare Key or MouseButton, such as a button Tag, be compared directly with the
		// binding.
		if (other is Key key)
			return key == Key;

		if (other is MouseButton button)
			return button == MouseButton;

		return other is MouseKeyBinding binding && Equals(binding);
	}

	protected bool Equals(MouseKeyBinding mouseKeyBinding)
	{
		return MouseButton == mouseKeyBinding.MouseButton && Key == mouseKeyBinding.Key;
	}

	public override int GetHashCode()
	{
		unchecked {
			return (MouseButton.GetHashCode() * 397) ^ Key.GetHashCode();
		}
	}

	public string Name => ToString();

	override public string ToString()
	{
		// Key is named first; with neither set the text is None.
		return Key?.ToString()
			   ?? MouseButton?.ToString()
			   ?? "None";
	}
}

public partial class KeyboardKeyPicker
{
	private readonly List<Button> _buttons;
	private List<Button> Buttons => _buttons;
	public KeyboardKeyPicker()
	{
		InitializeComponent();

		// Gathers the Button children of the nine rows; other child elements are skipped.
		_buttons = new[] {
			           Row1, Row2, Row3,
			           Row4, Row5, Row6,
			           Row7, Row8, Row9
		           }
		          .SelectMany(b => new ArrayList(b.Children).ToArray())
		          .Where(b => b is Button)
		          .Cast<Button>()
		          .ToList();

		foreach (var button in Buttons)
			button.Click += ButtonOnClick;
	}

	private void ButtonOnClick(object sender, RoutedEventArgs e)
	{
		foreach (var other in Buttons)
			other.IsEnabled = true;

		var button = sender as Button;
		if (button != null) {
			button.IsEnabled = false;
			// A new binding rather than the shared instance changed in place: SetValue sees the
			// same reference as no change, and the settings would never hear of the new key.
			var selectedKey = new MouseKeyBinding();
			// A Tag that is neither a Key nor a MouseButton leaves the default LeftCtrl.
			selectedKey.Bind(button.Tag);
			SelectedKey = selectedKey;
		}
	}

	public static readonly DependencyProperty SelectedKeyProperty =
		DependencyProperty.Register(nameof(SelectedKey),
		                            typeof(MouseKeyBinding),
		                            typeof(KeyboardKeyPicker),
		                            new PropertyMetadata(
		                                                 new MouseKeyBinding(),
		                                                 (d, e) => {
			                                                 if (!(d is KeyboardKeyPicker picker))
				                                                 return;

			                                                 // Null is ignored, so the buttons keep their
			                                                 // previous enabled states.
			                                                 if (!(e.NewValue is MouseKeyBinding selectedKey))
				                                                 return;

			                                                 foreach (var button in picker.Buttons)
				                                                 button.IsEnabled = !selectedKey.Equals(button.Tag);
		                                                 }
		                                                ));

	public MouseKeyBinding SelectedKey {
		get => (MouseKeyBinding) GetValue(SelectedKeyProperty);
		set => SetValue(SelectedKeyProperty, value);
	}
}
