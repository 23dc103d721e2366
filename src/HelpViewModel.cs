using Jaldenex;

internal class HelpViewModel : ViewModelBase
{
	private double verticalOffset;
	
    /// <summary>
    /// Represents the VerticalOffset property.
    /// </summary>
    public double VerticalOffset
	{
		get => verticalOffset;
		set
		{
			// Keeps the help view's scroll position. Every assignment raises the change.
			verticalOffset = value;
			RaisePropertyChanged("VerticalOffset");
		}
	}
}
