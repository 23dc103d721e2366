/*
 * Hides the gifts panel one second after the pointer leaves, unless it has come back.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Jaldenex.WPF.Controls;

public partial class GiftsPanel : Div
{
	public GiftsPanel()
	{
		InitializeComponent();
	}

	protected override async void OnMouseLeave(MouseEventArgs e)
	{
		base.OnMouseLeave(e);

		await Task.Delay(1000);

		// Brief exits keep it shown.
		if (!IsMouseOver) {
			MainWorkspace.Instance.IsGiftsPanelVisible = false;
		}
	}
}
