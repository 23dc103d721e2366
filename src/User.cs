/// <summary>
/// Turns model objects into values for WPF bindings and maps a JSON recognition response onto plain
/// classes. AchievementViewModel, PublicationViewModel and UserViewModel build display text,
/// brushes and geometries by composing resource keys from model fields. PublicationViewModel parses
/// its model's Value into a request pack when constructed and then loads a small image keyed by
/// that pack's ID. Its Open and Close commands set or clear the transport's SelectedPublication.
/// UserViewModel starts loading its avatar the first time Avatar is read. The Recognition classes
/// nest as response, then results, then alternatives carrying a transcript and confidence.
/// </summary>
[Newtonsoft.Json.JsonObjectAttribute( Newtonsoft.Json.MemberSerialization.OptIn )]
internal class AchievementViewModel : Jaldenex.ModelViewModelBase<Ixrelio.Common.Model.Interface.IAchievement> {
    public string DateString {
        // The label resource "_ReceiveDate" is joined to the formatted AchieveDate with ": "
        // between them, and false is passed as the formatting flag.
        get { return ResourceExtensions.GetResource("_ReceiveDate") + ": " + Jaldenex.DateTimeExtensions.ToNormalDateTimeString( base.Model.AchieveDate, false ) ; }
    }
    public System.Windows.Media.SolidColorBrush ColorBrush {
        get {
            // The brush key is "br_" followed by the enum member name for Color, so a member named
            // X gives "br_X". A value with no defined member makes GetName return null, and the
            // key is then just "br_".
            return ResourceExtensions.GetResource<System.Windows.Media.SolidColorBrush>("br_" + System.Enum.GetName( typeof( Ixrelio.Common.Enums.AchievementColor ) , base.Model.Color ) );
        }
    }
    public string Name {
        // Name and Description share the pattern "_Ach_" + Code + suffix, so Code "A1" gives
        // "_Ach_A1_Name" and "_Ach_A1_Desc".
        get { return ResourceExtensions.GetResource("_Ach_" + base.Model.Code + "_Name"); }
    }
    public string Description {
        get { return ResourceExtensions.GetResource("_Ach_" + base.Model.Code + "_Desc"); }
    }
    public AchievementViewModel(Ixrelio.Common.Model.Interface.IAchievement model) : base( model ) {}
}
/// <summary>
/// Under OptIn, Json.NET reads and writes only members marked with JsonProperty. The private
/// backing fields are therefore ignored, and the JSON names "result" and "result_index" map to the
/// two properties.
/// </summary>
[Newtonsoft.Json.JsonObjectAttribute( Newtonsoft.Json.MemberSerialization.OptIn )]
internal class RecognitionResponse {
    private RecognitionResult2[] results;
    private int resultIndex;
    [Newtonsoft.Json.JsonPropertyAttribute("result")]
    public RecognitionResult2[] Results {
        get { return this.results; }
        set { this.results = value; }
    }
    [Newtonsoft.Json.JsonPropertyAttribute("result_index")]
    public int ResultIndex {
        get { return this.resultIndex; }
        set { this.resultIndex = value; }
    }
}
/// <summary>
/// Maps one element of the "result" array. The JSON name "final" binds to IsFinal.
/// </summary>
[Newtonsoft.Json.JsonObjectAttribute( Newtonsoft.Json.MemberSerialization.OptIn )]
internal class RecognitionResult2 {
    private RecognitionAlternative[] alternatives;
    private double stability;
    private bool isFinal;
    [Newtonsoft.Json.JsonPropertyAttribute("alternative")]
    public RecognitionAlternative[] Alternatives {
        get { return this.alternatives; }
        set { this.alternatives = value; }
    }
    [Newtonsoft.Json.JsonPropertyAttribute("stability")]
    public double Stability {
        get { return this.stability; }
        set { this.stability = value; }
    }
    [Newtonsoft.Json.JsonPropertyAttribute("final")]
    public bool IsFinal {
        get { return this.isFinal; }
        set { this.isFinal = value; }
    }
}
/// <summary>
/// Maps one element of an "alternative" array.
/// </summary>
[Newtonsoft.Json.JsonObjectAttribute( Newtonsoft.Json.MemberSerialization.OptIn )]
internal class RecognitionAlternative {
    private string transcript;
    private double confidence;
    [Newtonsoft.Json.JsonPropertyAttribute("transcript")]
    public string Transcript {
        get { return this.transcript; }
        set { this.transcript = value; }
    }
    [Newtonsoft.Json.JsonPropertyAttribute("confidence")]
    public double Confidence {
        get { return this.confidence; }
        set { this.confidence = value; }
    }
}
/// <summary>
/// A bindable item whose setters each raise PropertyChanged with their own property name.
/// </summary>
internal class IconTextItem : Jaldenex.ViewModelBase {
    private System.Windows.Media.Geometry data;
    private int id;
    private string text;
    public System.Windows.Media.Geometry Data {
        get { return this.data; }
        set {
            this.data = value;
            base.RaisePropertyChanged("Data");
        }
    }
    public string Text {
        get { return this.text; }
        set {
            this.text = value;
            base.RaisePropertyChanged("Text");
        }
    }
    public int ID {
        get { return this.id; }
        set {
            this.id = value;
            base.RaisePropertyChanged("ID");
        }
    }
    public IconTextItem() {}
    /// <summary>
    /// Fields are assigned directly here, so construction raises no PropertyChanged. Data defaults
    /// to null when it is omitted.
    /// </summary>
    public IconTextItem(int id , string text , System.Windows.Media.Geometry data = null) {
        this.id = id;
        this.text = text;
        this.data = data;
    }
}
internal class PublicationViewModel : RatingViewModelBase<Ixrelio.Common.Model.Publication> {
    private readonly UserViewModel user;
    private System.Windows.Media.Imaging.BitmapImage image;
    private Ixrelio.Common.Requests.PublishRequest.PublishRequestPack requestPack;
    public UserViewModel User {
        get { return this.user; }
    }
    private readonly System.Windows.Input.ICommand clickCommand;
    public System.Windows.Media.Imaging.BitmapImage Image {
        get { return this.image; }
        set {
            // Assigning the same instance again returns early, so bindings are not refreshed for
            // nothing.
            if(this.image == value) {
                return;
            }
            this.image = value;
            // IsImageLoaded is derived from image, so it is notified together with Image.
            base.RaisePropertyChanged(new string[] { "Image" , "IsImageLoaded" });
        }
    }
    public bool IsImageLoaded {
        get { return this.image != null; }
    }
    public Ixrelio.Common.Requests.PublishRequest.PublishRequestPack RequestPack {
        get { return this.requestPack; }
        private set { this.requestPack = value; }
    }
    /// <summary>
    /// Parses the model's Value into a request pack and flags every entry in the six removal lists
    /// as IsRemoved. Any exception is logged and swallowed. If parsing fails, RequestPack keeps its
    /// earlier value. If a later list is null, foreach throws partway through and the lists before
    /// it stay flagged.
    /// </summary>
    public void LoadRequestPack() {
        try {
            this.RequestPack = Newtonsoft.Json.JsonConvert.DeserializeObject<Ixrelio.Common.Requests.PublishRequest.PublishRequestPack>( base.Model.Value );
            foreach(Ixrelio.Common.Requests.PublishRequest.PublishRequestVariable variable in this.RequestPack.VariablesToRemove) {
                variable.IsRemoved = true;
            }
            foreach(Ixrelio.Common.Requests.PublishRequest.PublishRequestQuestion question in this.RequestPack.QuestionsToRemove) {
                question.IsRemoved = true;
            }
            foreach(Ixrelio.Common.Requests.PublishRequest.PublishRequestAnswer answer in this.RequestPack.AnswersToRemove) {
                answer.IsRemoved = true;
            }
            foreach(Ixrelio.Common.Requests.PublishRequest.PublishRequestCommand command in this.RequestPack.CommandsToRemove) {
                command.IsRemoved = true;
            }
            foreach(Ixrelio.Common.Requests.PublishRequest.PublishRequestRule rule in this.RequestPack.RulesToRemove) {
                rule.IsRemoved = true;
            }
            foreach(Ixrelio.Common.Requests.PublishRequest.PublishRequestCategory category in this.RequestPack.CategoriesToRemove) {
                category.IsRemoved = true;
            }
        } catch(System.Exception e) {
            AppBootstrap.Logger.Log( e , LogLevel.Normal );
        }
    }
    public string Title {
        // Title is null while RequestPack is null.
        get { return RequestPack?.Name; }
    }
    public bool IsReasonVisible {
        get { return !string.IsNullOrWhiteSpace( base.Model.Reason ); }
    }
    public string Reason {
        get {
            // A blank reason returns null, so "  " yields null rather than the spaces.
            if(!this.IsReasonVisible) {
                return null;
            }
            return base.Model.Reason;
        }
    }
    public string CreationDateString {
        // CreationDateString and CreationDateTooltip format the same date and differ only in the
        // flag passed: true here, false for the tooltip.
        get { return Jaldenex.DateTimeExtensions.ToNormalDateTimeString( base.Model.CreationDate , true ); }
    }
    public string CreationDateTooltip {
        get { return Jaldenex.DateTimeExtensions.ToNormalDateTimeString( base.Model.CreationDate , false ); }
    }
    public System.Windows.Media.Geometry StatusIcon {
        get {
            // Any status other than Approved or Rejected keeps the plain "svg_Circled" icon.
            string str = "svg_Circled";
            if(base.Model.Status == Ixrelio.Common.Enums.PublicationStatus.Approved) {
                str = "svg_CircledOK";
            }
            if(base.Model.Status == Ixrelio.Common.Enums.PublicationStatus.Rejected) {
                str = "svg_CircledNO";
            }
            return ResourceExtensions.GetResource<System.Windows.Media.Geometry>(str);
        }
    }
    public bool IsUserLoggerIn {
        get { return this.userSession.IsLoggedIn; }
    }
    public System.Windows.Input.ICommand ClickCommand {
        get { return this.clickCommand; }
    }
    public System.Windows.Input.ICommand CloseCommand {
        get { return this.closeCommand; }
    }
    private readonly ImageLoader imageLoader;
    private readonly BrowserTransport transport;
    /// <summary>
    /// Services come from AppBootstrap before the loads run. LoadImageAsync needs imageLoader, and
    /// Open later uses notifier, logger and transport.
    /// </summary>
    public PublicationViewModel(Ixrelio.Common.Model.Publication model) : base( model ) {
        this.imageLoader = AppBootstrap.ImageLoader;
        this.transport = AppBootstrap.BrowserTransport;
        this.userSession = AppBootstrap.UserSession;
        this.notifier = AppBootstrap.Messenger;
        this.logger = AppBootstrap.Logger;
        this.clickCommand = new Jaldenex.RelayCommand( new System.Action( this.Open ) );
        this.closeCommand = new Jaldenex.RelayCommand( new System.Action( this.Close ) );
        this.user = new UserViewModel( model.CreatedBy );
        // This must precede LoadImageAsync, because the image key is built from RequestPack.ID.
        this.LoadRequestPack();
        this.LoadImageAsync();
    }
    /// <summary>
    /// As async void, it returns to the constructor at the first await, and callers cannot observe
    /// its failures. The Image setter then raises the change notices once the image arrives.
    /// </summary>
    public async void LoadImageAsync() {
        if(this.RequestPack == null) {
            return;
        }
        this.Image = await this.imageLoader.GetImageAsync( new ImageKey( Ixrelio.Common.Enums.ImageCategory.Publication , Ixrelio.Common.Enums.ImageSize.Small , this.RequestPack.ID ) );
    }
    private readonly INotifier notifier;
    /// <summary>
    /// A missing request pack, for example after a failed parse, shows an error notice for 3.0 and
    /// logs it at Error, then returns without selecting.
    /// </summary>
    public void Open() {
        if(this.RequestPack == null) {
            string errorDataProblem = ResourceExtensions.GetResource("_ConnectionProblems");
            this.notifier.Notify( errorDataProblem , Ixrelio.Common.Enums.NotificationType.Error , 3.0 , null , false );
            this.logger.Log( errorDataProblem , Ixrelio.Common.Enums.NotificationType.Error , LogLevel.Normal );
            return;
        }
        // ChangesCount above 1000 blocks opening: the notice and the log both record a Warning,
        // and SelectedPublication is left unchanged.
        if(RequestPack.ChangesCount > 1000) {
            string errorDataToBig = ResourceExtensions.GetResource("_DataIsToBig");
            this.notifier.Notify( errorDataToBig , Ixrelio.Common.Enums.NotificationType.Warning , 3.0 , null , false );
            this.logger.Log( errorDataToBig , Ixrelio.Common.Enums.NotificationType.Warning , LogLevel.Normal );
            return;
        }
        this.transport.SelectedPublication = this;
    }
    private readonly System.Windows.Input.ICommand closeCommand;
    public void Close() {
        // Clearing SelectedPublication undoes Open. It runs whatever the current selection is.
        this.transport.SelectedPublication = null;
    }
    private readonly UserSession userSession;
    private readonly Logger logger;
}
/// <summary>
/// Wraps a user model. Name writes through to the model, Reputation and Donated are formatted
/// numbers, and the avatar is fetched on demand.
/// </summary>
internal class UserViewModel : Jaldenex.ModelViewModelBase<Ixrelio.Common.Model.Interface.IUser> {
    public string Name {
        get { return base.Model.Name; }
        set {
            // The setter changes the wrapped model itself, not a copy held here.
            base.Model.Name = value;
            base.RaisePropertyChanged("Name");
        }
    }
    public string Reputation {
        get { return Jaldenex.IntegerExtensions.FormatNumber(base.Model.Reputation); }
    }
    public string Donated {
        get { return Jaldenex.IntegerExtensions.FormatNumber((int) base.Model.Donated); }
    }
    public System.Windows.Input.ICommand NavigateCommand {
        // The command is created on the first read and then reused, so every binding gets the same
        // instance.
        get { return this.navigateCommand ?? (this.navigateCommand = new Jaldenex.RelayCommand(new System.Action(this.Navigate))); }
    }
    public string Number { get; set; }
    private System.Windows.Input.ICommand navigateCommand;
    public bool IsAvatarVisible {
        get { return this.avatar != null; }
    }
    public bool IsAvatarLoading {
        get { return this.isAvatarLoading; }
        private set {
            this.isAvatarLoading = value;
            base.RaisePropertyChanged("IsAvatarLoading");
        }
    }
    private System.Windows.Media.ImageSource avatar;
    public System.Windows.Media.ImageSource Avatar {
        get {
            // A read while a load is pending starts no second load. If a load returns null, the
            // next read tries again.
            if (this.avatar == null && !IsAvatarLoading) {
                this.LoadAvatar();
            }
            return this.avatar;
        }
    }
    private bool isAvatarLoading;
    private readonly BrowserTransport transport;
    private readonly ImageLoader imageLoader;
    /// <summary>
    /// IsAvatarLoading is raised true before the await and false after it, so a spinner can bind to
    /// it.
    /// </summary>
    public async void LoadAvatar() {
        this.IsAvatarLoading = true;
        this.avatar = await this.imageLoader.GetImageAsync( new ImageKey( Ixrelio.Common.Enums.ImageCategory.User , Ixrelio.Common.Enums.ImageSize.Small , base.Model.ID ) );
        this.IsAvatarLoading = false;
        // Notices are raised only for a non-null avatar, so on a failed load bindings keep their
        // old value and no Avatar re-read is prompted by this method.
        if(this.avatar != null) {
            base.RaisePropertyChanged(new string[] { "IsAvatarVisible" , "Avatar" });
        }
    }
    public UserViewModel(Ixrelio.Common.Model.Interface.IUser model) : base( model ) {
        // Both services are taken from AppBootstrap at construction. The avatar is not loaded here
        // but on the first read of Avatar.
        this.transport = AppBootstrap.BrowserTransport;
        this.imageLoader = AppBootstrap.ImageLoader;
    }
    private void Navigate() {
        // Navigation is skipped when transport is null, and ShowPublications is passed the user ID.
        this.transport?.ShowPublications( base.Model.ID , null );
    }
}
