public partial class MarketPackView : AutoScrollViewer
{
    /// <summary>
    /// Only loads the XAML-defined layout and adds no behaviour of its own.
    /// </summary>
    public MarketPackView()
    {
        InitializeComponent();
    }
}
