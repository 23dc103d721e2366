// Stand-in for the outside UI/MVVM library "Jaldenex" (also written "Mikolaitis"):
// the WPF controls the program's XAML and code use, each in its plainest working form.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jaldenex.WPF.Controls
{
    /// <summary>A Grid used as the root of a view whose DataContext is a view model.</summary>
    public class ViewModelGrid : Grid
    {
    }

    /// <summary>A ContentControl used as the root of a view whose DataContext is a view model.</summary>
    public class ViewModelControl : ContentControl
    {
    }

    /// <summary>A ScrollViewer used as the root of a view whose DataContext is a view model.</summary>
    public class ViewModelScrollViewer : ScrollViewer
    {
    }

    /// <summary>A plain layout panel (a Grid) that holds any number of children.</summary>
    public class Div : Grid
    {
    }

    /// <summary>A Button whose content sits inside InnerMargin (kept as the button's Padding).</summary>
    public class VectorButton : Button
    {
        public static readonly DependencyProperty InnerMarginProperty =
            DependencyProperty.Register("InnerMargin", typeof(Thickness), typeof(VectorButton),
                new PropertyMetadata(new Thickness(0), OnInnerMarginChanged));

        public Thickness InnerMargin
        {
            get { return (Thickness)GetValue(InnerMarginProperty); }
            set { SetValue(InnerMarginProperty, value); }
        }

        static void OnInnerMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VectorButton)d).Padding = (Thickness)e.NewValue;
        }
    }

    /// <summary>A Button with a text caption.</summary>
    public class VectorTextButton : Button
    {
    }

    /// <summary>A single-child container for content that is put in later.</summary>
    public class Lazy : Decorator
    {
    }

    /// <summary>Shown over content while something loads.</summary>
    public class LoadingIndicator : Control
    {
    }

    /// <summary>Holds the text of a PasswordBox (kept in the box's Tag).</summary>
    public class PasswordHolder
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// A ScrollViewer that can be scrolled by a wheel-style delta and runs a command when it reaches
    /// the end or the start of its content.
    /// </summary>
    public class FlowScrollViewer : ScrollViewer
    {
        public static readonly DependencyProperty ScrolledToEndCommandProperty =
            DependencyProperty.Register("ScrolledToEndCommand", typeof(ICommand), typeof(FlowScrollViewer));

        public static readonly DependencyProperty ScrolledToStartCommandProperty =
            DependencyProperty.Register("ScrolledToStartCommand", typeof(ICommand), typeof(FlowScrollViewer));

        public ICommand ScrolledToEndCommand
        {
            get { return (ICommand)GetValue(ScrolledToEndCommandProperty); }
            set { SetValue(ScrolledToEndCommandProperty, value); }
        }

        public ICommand ScrolledToStartCommand
        {
            get { return (ICommand)GetValue(ScrolledToStartCommandProperty); }
            set { SetValue(ScrolledToStartCommandProperty, value); }
        }

        /// <summary>Scrolls like a mouse wheel: a negative delta moves the content up (towards its end).</summary>
        public void Scroll(int delta)
        {
            ScrollToVerticalOffset(VerticalOffset - delta);
        }

        protected override void OnScrollChanged(ScrollChangedEventArgs e)
        {
            base.OnScrollChanged(e);
            if (e.VerticalChange == 0)
                return;
            if (VerticalOffset >= ScrollableHeight)
                Run(ScrolledToEndCommand);
            else if (VerticalOffset <= 0)
                Run(ScrolledToStartCommand);
        }

        static void Run(ICommand command)
        {
            if (command != null && command.CanExecute(null))
                command.Execute(null);
        }
    }

    /// <summary>Scrolls a FlowDocumentScrollViewer by the mouse wheel until disposed.</summary>
    public class FlowScroller : IDisposable
    {
        readonly FlowDocumentScrollViewer viewer;

        public FlowScroller(FlowDocumentScrollViewer viewer)
        {
            this.viewer = viewer;
            viewer.PreviewMouseWheel += OnPreviewMouseWheel;
        }

        void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = viewer.GetScrollViewer();
            if (scrollViewer == null)
                return;
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        public void Dispose()
        {
            viewer.PreviewMouseWheel -= OnPreviewMouseWheel;
        }
    }
}
