/*
 * A Grid-based view whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

public partial class YandexMoneyDonationView : Grid
{
    public YandexMoneyDonationView()
    {
        InitializeComponent();
    }
}
