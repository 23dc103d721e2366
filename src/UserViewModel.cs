/*
 * Wraps a user model for display. Name writes through to the model and notifies, while Reputation
 * and Donated are formatted on each read. Avatar loads lazily: the first read of a null avatar
 * starts LoadAvatar, which marks IsAvatarLoading around the await and notifies Avatar and
 * IsAvatarVisible once an image arrives. NavigateCommand calls the shell with the user's ID.
 */
using System.Windows.Input;
using Ixrelio.Common.Enums;
using Jaldenex;

internal class UserViewModel : ModelViewModelBase<Ixrelio.Common.Model.Interface.IUser>
{
    #region Fields

    private ICommand navigateCommand;
    private string number;

    private System.Windows.Media.ImageSource avatar;
    private bool isAvatarLoading;

    private readonly o1 shell;
    private readonly abv imageProvider;

    #endregion

    #region Public Properties

    public string Name
    {
        get
        {
            return Model.Name;
        }
        set
        {
            Model.Name = value;
            RaisePropertyChanged( "Name" );
        }
    }

    public string Reputation => Model.Reputation.FormatNumber();

    public string Donated => ( (int)Model.Donated ).FormatNumber();

    /// <summary>
    /// Created on first read and reused afterwards.
    /// </summary>
    public ICommand NavigateCommand => this.navigateCommand ?? ( this.navigateCommand = new Jaldenex.RelayCommand( Navigate ) );

    public string Number
    {
        get
        {
            return this.number;
        }
        // Stored without change notification, so bindings do not see updates.
        set
        {
            this.number = value;
        }
    }

    public bool IsAvatarVisible => this.avatar != null;

    public bool IsAvatarLoading
    {
        get
        {
            return this.isAvatarLoading;
        }
        private set
        {
            this.isAvatarLoading = value;
            RaisePropertyChanged( "IsAvatarLoading" );
        }
    }

    public System.Windows.Media.ImageSource Avatar
    {
        get
        {
            // The loading flag stops repeated reads from starting parallel loads. A null result
            // leaves the avatar null, so the next read tries again.
            if ( this.avatar == null && !IsAvatarLoading )
                LoadAvatar();

            return this.avatar;
        }
    }
    #endregion


    #region Private Method

    public async void LoadAvatar()
    {
        this.IsAvatarLoading = true;
        this.avatar = await imageProvider.bcy( new xr( ImageCategory.UserAvatar, ImageSize.Normal, this.Model.ID ) );
        this.IsAvatarLoading = false;

        // A null result raises nothing, so bindings keep showing no avatar.
        if ( this.avatar != null )
            RaisePropertyChanged( new[] { "IsAvatarVisible", "Avatar" } );
    }

    #endregion

    #region Constructors

    public UserViewModel( Ixrelio.Common.Model.Interface.IUser model ) : base( model )
    {
        this.shell = acw.GZ;
        this.imageProvider = acw.AZ;
    }
    #endregion


    #region Event Handlers

    private void Navigate()
    {
        // The null-conditional call does nothing when no shell was obtained.
        this.shell?.S1( this.Model.ID, null );
    }
    #endregion
}
