using Ixrelio.Common;
using Microsoft.Win32;
using NanoJson;
using System.Windows.Controls;

public partial class PublisherView : Grid {
    public PublisherView() {
        // Builds this Grid from its markup; call before adding children in code.
        InitializeComponent();
    }
}
