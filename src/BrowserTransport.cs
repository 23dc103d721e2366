/*
 * Relays browser activity to the views and the command editor. ShowPublications raises
 * PublicationsChanged with a list ID and optional publications, and InvokeOnDispatcher raises
 * ItemSelected through RunOnUiThread. It also holds a selection that is either a publication or a
 * market pack, never both. Each setter clears the other kind, deselects an item that is chosen
 * twice, and applies a replacement item only after a short delay.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Ixrelio.Common.Model;
using Jaldenex;
using Ixrelio.Common.Enums;

internal class PublicationsChangedEventArgs : EventArgs
{
    // Fields
	private readonly Guid listId;
	private readonly Publication[] publications;

    // Properties
	public Guid ListId => this.listId;
	public Publication[] Publications => this.publications;
    
    // Constructors
	public PublicationsChangedEventArgs(Guid id, Publication[] publications = null)
	{
		listId = id;
		this.publications = publications;
	}
}

internal partial class BrowserTransport : ViewModelBase
{
    // Fields
    private CommandEditorViewModel editor;
    private bool navigateToChangeLog;
    private PublicationViewModel selectedPublication;
    private MarketPackViewModel selectedMarketPack;
    
    // Properties
	public CommandEditorViewModel Editor { get => editor; set => editor = value; }
	public event EventHandler<PublicationsChangedEventArgs> PublicationsChanged;
	public event EventHandler Changed;
	public event EventHandler<ActionResponse> ItemSelected;
    
    // Methods
	public void InvokeOnDispatcher(ActionResponse response)
	{
		// The response and this instance are captured in a DispatchState, and its Dispatch method,
		// which raises ItemSelected, is queued on RunOnUiThread at Normal priority.
		AppEnvironment.RunOnUiThread(new Action(new DispatchState { owner = this, item = response }.Dispatch), System.Windows.Threading.DispatcherPriority.Normal);
	}
	/// <summary>
	/// Asks the views to show the publications of a list (a user's ID opens that user's list); the
	/// publications just sent are passed along, null lets the view load them.
	/// </summary>
	public void ShowPublications(Guid listId, Publication[] publications)
	{
		PublicationsChanged?.Invoke(this, new PublicationsChangedEventArgs(listId, publications));
	}
	public bool NavigateToChangeLog { get => navigateToChangeLog; set => navigateToChangeLog = value; }
	public PublicationViewModel SelectedPublication
	{
		get => selectedPublication;
		set
		{
			// Clearing an empty selection returns early, so no change notification is raised.
			if (selectedPublication == null && value == null)
				return;
			// Assigning the publication that is already selected acts as a toggle: it is
			// deselected and the property becomes null.
			if (selectedPublication == value && value != null)
			{
				selectedPublication.IsSelected = false;
				selectedPublication = null;
			}
			else
			{
				// Choosing a publication clears any selected market pack through that property's
				// setter, which raises its own change notification.
				if (value != null && SelectedMarketPack != null)
				{
					SelectedMarketPack.IsSelected = false;
					SelectedMarketPack = null;
				}
				// When one publication replaces another, the old one is cleared and null is
				// announced first. The new one is applied later by SelectDeferred, so bindings see
				// null before the new value.
				if (selectedPublication != null)
				{
					selectedPublication.IsSelected = false;
					selectedPublication = null;
					RaisePropertyChanged("SelectedPublication");
					SelectDeferred(value);
					return;
				}
				selectedPublication = value;
				if (selectedPublication != null)
					selectedPublication.IsSelected = true;
			}
			RaisePropertyChanged("SelectedPublication");
		}
	}
	private async void SelectDeferred(PublicationViewModel publication)
	{
		if (publication == null)
			return;
		// Resumes after the delay, so the new selection is applied in a later step than the
		// cleared one, and IsSelected is set only then.
		await Task.Delay(1);
		selectedPublication = publication;
		selectedPublication.IsSelected = true;
		RaisePropertyChangedExplicit("SelectedPublication");
	}
	private async void SelectDeferred(MarketPackViewModel marketPack)
	{
		if (marketPack == null)
			return;
		await Task.Delay(1);
		selectedMarketPack = marketPack;
		selectedMarketPack.IsSelected = true;
		RaisePropertyChangedExplicit("SelectedMarketPack");
	}
	public MarketPackViewModel SelectedMarketPack
	{
		get => selectedMarketPack;
		set
		{
			if (selectedMarketPack == null && value == null)
				return;
			if (selectedMarketPack == value && value != null)
			{
				selectedMarketPack.IsSelected = false;
				selectedMarketPack = null;
			}
			else
			{
				// This mirrors the publication setter: picking a market pack clears any selected
				// publication first.
				if (value != null && SelectedPublication != null)
				{
					SelectedPublication.IsSelected = false;
					SelectedPublication = null;
				}
				if (selectedMarketPack != null)
				{
					selectedMarketPack.IsSelected = false;
					selectedMarketPack = null;
					RaisePropertyChanged("SelectedMarketPack");
					SelectDeferred(value);
					return;
				}
				selectedMarketPack = value;
				if (selectedMarketPack != null)
					selectedMarketPack.IsSelected = true;
			}
			RaisePropertyChanged("SelectedMarketPack");
		}
	}

    // Nested Types
	private sealed partial class DispatchState
	{
        // Fields
		public BrowserTransport owner;
		public ActionResponse item;

		// Hands the browser's element pick to the command editor (PacksViewModel).
		public void Dispatch()
		{
			owner.ItemSelected?.Invoke(owner, item);
		}
	}
}
