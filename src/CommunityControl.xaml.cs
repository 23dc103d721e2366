using Jaldenex.WPF.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

public partial class CommunityView : ViewModelGrid
{
    public CommunityView() : base()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Only acts when the hosted child is an AuthorizationPage; any other content is left
    /// untouched.
    /// </summary>
    public void RefreshContent()
    {
        var lazy = this.ContentHost.Child as AuthorizationPage;

        if (lazy != null)
            lazy.RegisterPasswordSetter();
    }
}
