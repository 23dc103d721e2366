using System;
using System.Windows;
using System.Windows.Input;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;

public static class DragDropHandlers
{
	private static class DragDropHandlerCache
	{
		public static Action<FrameworkElement, GiveFeedbackEventArgs> CachedGiveFeedback;
		public static Action<FrameworkElement, MouseButtonEventArgs> CachedMouseDown;
	}

	/// <summary>
	/// Created on first access and cached, so every call returns the same delegate instance.
	/// </summary>
	public static Action<FrameworkElement, GiveFeedbackEventArgs> GiveFeedbackAction => DragDropHandlerCache.CachedGiveFeedback ?? (DragDropHandlerCache.CachedGiveFeedback = OnGiveFeedback);

	public static Action<FrameworkElement, MouseButtonEventArgs> MouseDownAction => DragDropHandlerCache.CachedMouseDown ?? (DragDropHandlerCache.CachedMouseDown = StartDragOnMouseDown);

	public static void OnGiveFeedback(FrameworkElement element, GiveFeedbackEventArgs e)
	{
		// Only Move drags get the grabbing cursor. Turning off the default cursors and Handled
		// stop the default drag cursor from replacing it.
		if (e.Effects != DragDropEffects.Move)
			return;
		e.UseDefaultCursors = false;
		Mouse.SetCursor(ResourceExtensions.GetResource<Cursor>("cur_Grabbing"));
		e.Handled = true;
	}

	public static void StartDragOnMouseDown(FrameworkElement element, MouseButtonEventArgs e)
	{
		var parent = element.Parent as FrameworkElement;
		// Only the left button starts a drag, and the element needs a FrameworkElement parent.
		if (e.ChangedButton != MouseButton.Left || parent == null)
			return;
		e.Handled = true;
		element.Cursor = ResourceExtensions.GetResource<Cursor>("cur_Grabbing");
		try
		{
			// Drags the parent with its DataContext as the data, and a command or category row
			// with its model too, which a pack tile takes (HandleCommandToPackDrop). The call
			// returns only when the drag ends.
			var data = new DataObject(parent.DataContext);
			if (parent.DataContext is CommandViewModel command)
				data.SetData(typeof(IxrelioCommand), command.Model);
			if (parent.DataContext is PackCategoryViewModel category)
				data.SetData(typeof(PackCategory), category.Model);
			DragDrop.DoDragDrop(parent, data, DragDropEffects.Move);
		}
		catch
		{
			AppBootstrap.Logger.Log(ResourceExtensions.GetResource("_DragDropFailed"), NotificationType.Error, LogLevel.Normal);
		}
		// Cursors are restored whether the drag succeeded or failed.
		element.Cursor = ResourceExtensions.GetResource<Cursor>("cur_Grab");
		Mouse.SetCursor(Cursors.Arrow);
	}
}
