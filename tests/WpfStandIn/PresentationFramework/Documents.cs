// Test stand-in for WPF's flow document types that the log view writes to (see
// PresentationFramework.csproj): the document really holds its paragraphs and their text, and the
// viewer holds the scroll host its template builds; nothing is laid out or scrolled.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Media;

namespace System.Windows
{
    public class FrameworkElement : Visual
    {
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
    }

    public class ScrollViewer : Control
    {
        public double ScrollableHeight => 0;

        public double VerticalOffset => 0;

        public void ScrollToEnd()
        {
        }
    }

    public class FlowDocumentScrollViewer : Control
    {
        private readonly ScrollViewer scrollHost = new ScrollViewer();

        public FlowDocument Document { get; set; }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => scrollHost;
    }
}

namespace System.Windows.Documents
{
    public abstract class TextElement : DependencyObject
    {
        public Brush Foreground { get; set; }
    }

    public abstract class Inline : TextElement
    {
    }

    public class Run : Inline
    {
        public Run(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
    }

    public class TextElementCollection<TextElementType> : Collection<TextElementType> where TextElementType : TextElement
    {
    }

    public class InlineCollection : TextElementCollection<Inline>
    {
        public Inline FirstInline => this.FirstOrDefault();
    }

    public abstract class Block : TextElement
    {
    }

    public class Paragraph : Block
    {
        public Paragraph(Inline inline)
        {
            Inlines.Add(inline);
        }

        public InlineCollection Inlines { get; } = new InlineCollection();
    }

    public class BlockCollection : TextElementCollection<Block>
    {
        public Block FirstBlock => this.FirstOrDefault();
    }

    public class FlowDocument
    {
        public BlockCollection Blocks { get; } = new BlockCollection();
    }
}
