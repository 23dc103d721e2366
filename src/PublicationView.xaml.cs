public partial class PublicationView : AutoScrollViewer {
    public PublicationView() {
        // Loads the view's XAML markup; skipping it leaves the view without its declared content.
        InitializeComponent();
    }
}
