using Ixrelio.Common;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Windows.Controls;

public partial class PublisherView : Grid {
    public PublisherView() {
        // Builds this Grid from its markup; call before adding children in code.
        InitializeComponent();
        // Until the user accepts the publishing rules, they stand over the change lists.
        if (!AppBootstrap.SettingsRoot.User.IsPublisherFUECompleted)
            RulesHost.Content = new PublisherFueControl { DataContext = new AcceptRulesViewModel() };
    }
}
