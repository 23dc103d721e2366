// Test stand-in for System.Xaml (see System.Xaml.csproj): the tests load no markup.
namespace System.Windows.Markup
{
    public interface IComponentConnector
    {
        void Connect(int connectionId, object target);

        void InitializeComponent();
    }
}
