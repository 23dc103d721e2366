/*
 * Defines a Border-derived splash element whose content is loaded from its markup.
 */
using Ixrelio.Common;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

public partial class SplashScreen : Border
{
    public SplashScreen()
    {
        InitializeComponent();
    }
}
