/*
 * Presents one publication. The constructor takes its services from acw, builds the commands and a
 * UserViewModel for the creator, parses the model's JSON Value into a PublishRequestPack, and then
 * starts loading the layout image by the pack's ID. Title, image, status icon and dates are
 * derived for display. ClickCommand makes this the shell's selected publication when a pack exists
 * and its change count is within the limit, while CloseCommand and CloseAction clear the
 * selection.
 */
using System;
using System.Windows;
using Newtonsoft.Json;

#region Using Directives

using Ixrelio.Common.Enums;
using Ixrelio.Common.Requests.PublishRequest;
using Jaldenex;

#endregion

internal class PublicationViewModel : mr<Ixrelio.Common.Model.Publication>
{
	#region Fields

	private readonly UserViewModel user;
	private System.Windows.Media.Imaging.BitmapImage image;
	private PublishRequestPack requestPack;

	private readonly System.Windows.Input.ICommand clickCommand;
	private readonly System.Windows.Input.ICommand closeCommand;
	private readonly Action<FrameworkElement, System.Windows.Input.MouseButtonEventArgs> closeAction;
	private readonly abv imageProvider;
	private readonly o1 shell;
	private readonly ME notifier;
	private readonly vZ account;
	private readonly Mx logger;

	#endregion

	#region Public Properties

	public UserViewModel User
	{
		get
		{
			return this.user;
		}
	}

	public System.Windows.Media.Imaging.BitmapImage Image
	{
		get
		{
			return this.image;
		}
		set
		{
			if ( this.image == value )
				return;

			this.image = value;
			// IsImageLoaded derives from image, so both names are raised together, and assigning
			// an unchanged value raises nothing.
			this.RaisePropertyChanged( new[] { "Image", "IsImageLoaded" } );
		}
	}

	public bool IsImageLoaded
	{
		get
		{
			return this.image != null;
		}
	}

	public PublishRequestPack RequestPack
	{
		get
		{
			return this.requestPack;
		}
		private set
		{
			this.requestPack = value;
		}
	}

	#region Redirections

	/// <summary>
	/// Sets IsRemoved on every entry of the six removal lists. Any exception during parsing or
	/// marking goes to Vr.Ox instead of propagating, which leaves RequestPack unset if parsing
	/// itself failed.
	/// </summary>
	public void LoadRequestPack()
	{
		try
		{
			this.RequestPack = JsonConvert.DeserializeObject<PublishRequestPack>( Model.Value );

			foreach ( var variableToRemove in this.RequestPack.VariablesToRemove )
			{
				variableToRemove.IsRemoved = true;
			}

			foreach ( var questionToRemove in this.RequestPack.QuestionsToRemove )
			{
				questionToRemove.IsRemoved = true;
			}

			foreach ( var answerToRemove in this.RequestPack.AnswersToRemove )
			{
				answerToRemove.IsRemoved = true;
			}

			foreach ( var commandToRemove in this.RequestPack.CommandsToRemove )
			{
				commandToRemove.IsRemoved = true;
			}

			foreach ( var ruleToRemove in this.RequestPack.RulesToRemove )
			{
				ruleToRemove.IsRemoved = true;
			}

			foreach ( var categoriesToRemove in this.RequestPack.CategoriesToRemove )
			{
				categoriesToRemove.IsRemoved = true;
			}
		}
		catch ( Exception ex )
		{
			Vr.Ox( ex, Sx.Normal );
		}
	}

	public string Title
	{
		get
		{
			// Null while no request pack is loaded.
			return this.RequestPack?.Name;
		}
	}

	public bool IsReasonVisible
	{
		get
		{
			return !string.IsNullOrWhiteSpace( Model.Reason );
		}
	}

	public string Reason
	{
		get
		{
			// A whitespace-only reason counts as absent and reads as null.
			if ( !IsReasonVisible )
				return null;

			return Model.Reason;
		}
	}

	public string CreationDateString
	{
		get
		{
			return Model.CreationDate.ToNormalDateTimeString( true );
		}
	}

	public string CreationDateTooltip
	{
		get
		{
			return Model.CreationDate.ToNormalDateTimeString( false );
		}
	}

	public System.Windows.Media.Geometry StatusIcon
	{
		get
		{
			// Statuses other than Approved and Rejected keep the plain circle, and the chosen key
			// goes to VI.wI.
			string iconName = "svg_Circled";

			if ( Model.Status == PublicationStatus.Approved )
				iconName = "svg_CircledOK";

			if ( Model.Status == PublicationStatus.Rejected )
				iconName = "svg_CircledNO";

			return VI.wI<System.Windows.Media.Geometry>( iconName );
		}
	}

	public bool IsUserLoggerIn => account.IsLoggedIn;

	public System.Windows.Input.ICommand ClickCommand
	{
		get
		{
			return this.clickCommand;
		}
	}

	public System.Windows.Input.ICommand CloseCommand
	{
		get
		{
			return this.closeCommand;
		}
	}

	public Action<FrameworkElement, System.Windows.Input.MouseButtonEventArgs> CloseAction
	{
		get
		{
			return this.closeAction;
		}
	}

	#endregion
	#endregion


	#region Constructors

	public PublicationViewModel( Ixrelio.Common.Model.Publication model )
		: base( model )
	{
		// Services are assigned first, and LoadRequestPack runs before LoadImageAsync, because the
		// image load needs imageProvider and returns early without a pack.
		this.imageProvider = acw.AZ;
		this.shell = acw.GZ;
		this.account = acw.fZ;
		this.notifier = acw.zK;
		this.logger = acw.Vr;
		this.clickCommand = new RelayCommand( OnClick );
		this.closeCommand = new RelayCommand( OnClose );
		this.closeAction = this.OnCloseMouseButton;
		this.user = new UserViewModel( model.CreatedBy );
		LoadRequestPack();
		LoadImageAsync();
	}

	#endregion

	#region Private Method

	public async void LoadImageAsync()
	{
		if ( this.RequestPack == null )
			return;

		// The image is keyed by the pack's ID, and assigning through Image raises the change
		// notifications.
		this.Image = await imageProvider.bcy( new xr( ImageCategory.UserLayout, ImageSize.Normal, RequestPack.ID ) );
	}


	#endregion

	#region Private Event Handler

	public void OnClick()
	{
		// A missing pack, for example after a parse failure, is reported as a warning instead of
		// being opened.
		if ( this.RequestPack == null )
		{
			string message = VI.wI( "_ConnectionProblems" );
			this.notifier.hE( message, NotificationType.Warning, 3d, null );
			this.logger.Ox( message, NotificationType.Warning, Sx.Normal );
		}
		else
		{
			// A pack with 1001 changes is refused, while exactly 1000 still opens.
			if ( this.RequestPack.ChangesCount > 1000 )
			{
				string message = VI.wI( "_DataIsToBig" );
				this.notifier.hE( message, NotificationType.Error, 3d, null );
				this.logger.Ox( message, NotificationType.Information, Sx.Normal );
				return;
			}

			this.shell.SelectedPublication = this;
		}
	}

	public void OnClose()
	{
		this.shell.SelectedPublication = null;
	}

	/// <summary>
	/// Adapts the mouse-button signature to OnClose; sender and arguments are ignored.
	/// </summary>
	private void OnCloseMouseButton( FrameworkElement sender, System.Windows.Input.MouseButtonEventArgs e )
	{
		OnClose();
	}
	#endregion
}
