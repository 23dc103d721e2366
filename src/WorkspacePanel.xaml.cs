/*
 * Code-behind for a WPF panel that forwards clicks and hovers to its WorkspaceViewModel and runs
 * small decorative animations. The constructor puts the view model's current page into
 * LazyContainer and swaps it whenever CurrentPage changes. Hovering a tab selects it after a 500
 * ms delay, and a per-hover token cancels stale delays. StartIdleAnimation notifies the view
 * model, refreshes a shown CommunityView and starts a repeating button pulse.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Jaldenex.WPF.Controls;

public partial class WorkspacePanel
{
	private FrameworkElement hoveredElement;
	private Guid hoverToken;
	private AnimationTimeline wiggleAnimation;

	/// <summary>
	/// The cast throws unless DataContext is a WorkspaceViewModel, and the constructor reads it
	/// right after InitializeComponent, so it must be set by then.
	/// </summary>
	private WorkspaceViewModel ViewModel => (WorkspaceViewModel)DataContext;

	public WorkspacePanel()
	{
		InitializeComponent();
		// Lazy.Child is no dependency property, so the selected page is put in by hand.
		LazyContainer.Child = ViewModel.CurrentPage;
		ViewModel.PropertyChanged += (s, e) =>
		{
			if (e.PropertyName == nameof(WorkspaceViewModel.CurrentPage) && LazyContainer.Child != ViewModel.CurrentPage)
				LazyContainer.Child = ViewModel.CurrentPage;
		};
	}

	private void OnTabClick(object sender, MouseButtonEventArgs e)
	{
		// Tag must hold a boxed int, or the unboxing cast throws.
		ViewModel.SelectedTab = (int) ((FrameworkElement) sender).Tag;
	}

	private void OnDonationClick(object sender, RoutedEventArgs e)
	{
		ViewModel.IsDonationPanelVisible = !ViewModel.IsDonationPanelVisible;
	}

	private void OnGiftsClick(object sender, RoutedEventArgs e)
	{
		ViewModel.IsGiftsPanelVisible = !ViewModel.IsGiftsPanelVisible;
	}

	private void OnHelpClick(object sender, RoutedEventArgs e)
	{
		ViewModel.IsHelpPanelVisible = !ViewModel.IsHelpPanelVisible;
	}

	private void OnEventsClick(object sender, RoutedEventArgs e)
	{
		ViewModel.IsEventsPanelVisible = !ViewModel.IsEventsPanelVisible;
	}

	private async void OnTabMouseEnter(object sender, MouseEventArgs e)
	{
		hoveredElement = sender as FrameworkElement;
		// Each enter issues a new token, so a later enter makes any earlier pending delay give up.
		hoverToken = Guid.NewGuid();
		var token = hoverToken;

		await Task.Delay(500);
		// Selects only if no other tab was entered during the 500 ms and the pointer is still over
		// this one.
		if (hoverToken != token || hoveredElement == null || !hoveredElement.IsMouseOver) return;
		ViewModel.SelectedTab = (int) hoveredElement.Tag;
	}

	public void StartIdleAnimation()
	{
		ViewModel.OnShown();

		if (LazyContainer.Child is CommunityView communityView)
		{
			communityView.RefreshContent();
		}

		// With a 55 s delay the margin holds at 10,9 until 55 s, shrinks to 7,6 by 55.2 s, returns
		// by 55.4 s, then the cycle repeats.
		var pulse = CreatePulseAnimation(TimeSpan.FromSeconds(55));
		AnimatedButton.BeginAnimation(VectorButton.InnerMarginProperty, pulse);
	}

	private static AnimationTimeline CreatePulseAnimation(TimeSpan delay) =>
		new ThicknessAnimationUsingKeyFrames
		{
			RepeatBehavior = RepeatBehavior.Forever,
			KeyFrames =
			{
				new LinearThicknessKeyFrame(new Thickness(10, 9, 10, 9), KeyTime.FromTimeSpan(TimeSpan.Zero)),
				new LinearThicknessKeyFrame(new Thickness(10, 9, 10, 9), KeyTime.FromTimeSpan(delay)),
				new LinearThicknessKeyFrame(new Thickness(7, 6, 7, 6), KeyTime.FromTimeSpan(delay + TimeSpan.FromMilliseconds(200))),
				new LinearThicknessKeyFrame(new Thickness(10, 9, 10, 9), KeyTime.FromTimeSpan(delay + TimeSpan.FromMilliseconds(400))),
			},
		};

	private void OnHoverButtonMouseEnter(object sender, MouseEventArgs e)
	{
		// No wiggle while the gifts panel is open.
		if (ViewModel.IsGiftsPanelVisible)
		{
			return;
		}

		// Expects the button's first visual child to be a Border holding a Path; any other
		// template does nothing.
		var icon = (VisualTreeHelper.GetChild(HoverButton, 0) as Border)?.Child as Path;
		if (icon == null)
		{
			return;
		}

		// Centers the pivot so the icon rotates about its middle.
		icon.RenderTransformOrigin = new Point(0.5, 0.5);
		var rotation = icon.RenderTransform as RotateTransform;
		if (rotation == null)
		{
			icon.RenderTransform = rotation = new RotateTransform(0);
		}
		// Built once and reused on every later hover.
		wiggleAnimation = wiggleAnimation ?? (wiggleAnimation = CreateWiggleAnimation());
		rotation.BeginAnimation(RotateTransform.AngleProperty, wiggleAnimation);
	}

	/// <summary>
	/// Swings 8 to -8 to 8 to 0 degrees over 300 ms, playing once.
	/// </summary>
	private static AnimationTimeline CreateWiggleAnimation() =>
		new DoubleAnimationUsingKeyFrames
		{
			KeyFrames =
			{
				new LinearDoubleKeyFrame(8, KeyTime.FromTimeSpan(TimeSpan.Zero)),
				new LinearDoubleKeyFrame(-8, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(100))),
				new LinearDoubleKeyFrame(8, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(200))),
				new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(300))),
			}
		};
}
