using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixrelio.Common.Enums;
using Jaldenex;
using Jaldenex.WPF.Controls;

/// <summary>
/// The sign-in and registration page (AuthorizationPage). The page's password boxes write into the
/// PasswordHolder objects kept here; signing in and registering go through UserSession.
/// </summary>
internal class AuthorizationViewModel : ViewModelBase
{
    private readonly UserSession session;
    private readonly ServerApi server;
    private readonly SettingsManager settings;
    private readonly INotifier notifier;

    private string email;
    private string registrationEmail;
    private string nickname;
    private CheckResult emailCheck;
    private CheckResult nameCheck;
    private bool isLoading;

    public AuthorizationViewModel()
    {
        session = AppBootstrap.UserSession;
        server = AppBootstrap.ApiClient;
        settings = AppBootstrap.SettingsRoot;
        notifier = AppBootstrap.Messenger;
        email = settings.Main.LastProfileEmail;
        session.LoadStateChanged += OnLoadStateChanged;
    }

    /// <summary>The sign-in e-mail (LoginTextBox).</summary>
    public string Email
    {
        get => email;
        set { email = value; RaisePropertyChanged(nameof(Email)); }
    }

    /// <summary>The sign-in password (FirstPasswordBox).</summary>
    public PasswordHolder Password { get; } = new PasswordHolder();

    /// <summary>The e-mail of a new user; checked with the server as it is typed.</summary>
    public string RegistrationEmail
    {
        get => registrationEmail;
        set
        {
            registrationEmail = value;
            RaisePropertyChanged(nameof(RegistrationEmail));
            CheckEmailAsync(value);
        }
    }

    /// <summary>The name of a new user; checked with the server as it is typed.</summary>
    public string Nickname
    {
        get => nickname;
        set
        {
            nickname = value;
            RaisePropertyChanged(nameof(Nickname));
            CheckNameAsync(value);
        }
    }

    public PasswordHolder RegistrationPassword { get; } = new PasswordHolder();

    public PasswordHolder RegistrationPasswordRepeat { get; } = new PasswordHolder();

    /// <summary>Valid when the e-mail is free, Invalid when it is taken.</summary>
    public CheckResult EmailCheck
    {
        get => emailCheck;
        private set { emailCheck = value; RaisePropertyChanged(nameof(EmailCheck)); }
    }

    public CheckResult NameCheck
    {
        get => nameCheck;
        private set { nameCheck = value; RaisePropertyChanged(nameof(NameCheck)); }
    }

    public bool IsLoading
    {
        get => isLoading;
        private set { isLoading = value; RaisePropertyChanged(nameof(IsLoading)); }
    }

    public bool IsLoggedIn => session.IsLoggedIn;

    public ICommand SignInCommand => GetCommand(SignIn, nameof(SignInCommand));

    public ICommand RegisterCommand => GetCommand(Register, nameof(RegisterCommand));

    /// <summary>
    /// The page hands over the action that fills its first password box; the remembered password
    /// is put there at once, so a returning user only has to press sign in.
    /// </summary>
    public void SetPasswordSetter(Action<string> setPassword)
    {
        var remembered = settings.Main.LastProfilePassword;
        if (setPassword != null && !string.IsNullOrEmpty(remembered))
            setPassword(remembered);
    }

    private async void SignIn()
    {
        if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrEmpty(Password.Text))
        {
            notifier.Notify(ResourceExtensions.GetResource("_AuthorizationNeeded"), NotificationType.Warning, 3, null, false);
            return;
        }
        IsLoading = true;
        await session.SignInAsync(Email.Trim(), Password.Text);
        IsLoading = false;
    }

    private async void Register()
    {
        if (EmailCheck != CheckResult.Valid || NameCheck != CheckResult.Valid || string.IsNullOrEmpty(RegistrationPassword.Text))
        {
            notifier.Notify(ResourceExtensions.GetResource("_AuthorizationNeeded"), NotificationType.Warning, 3, null, false);
            return;
        }
        if (RegistrationPassword.Text != RegistrationPasswordRepeat.Text)
        {
            notifier.Notify(ResourceExtensions.GetResource("_PasswordsDoNotMatch"), NotificationType.Warning, 3, null, false);
            return;
        }
        IsLoading = true;
        await session.RegisterAsync(RegistrationEmail.Trim(), Nickname.Trim(), RegistrationPassword.Text);
        IsLoading = false;
    }

    private async void CheckEmailAsync(string value)
    {
        EmailCheck = CheckResult.NotValidated;
        EmailCheck = await CheckAsync(value, server.CheckEmailAvailable, () => registrationEmail) ?? EmailCheck;
    }

    private async void CheckNameAsync(string value)
    {
        NameCheck = CheckResult.NotValidated;
        NameCheck = await CheckAsync(value, server.CheckNameAvailable, () => nickname) ?? NameCheck;
    }

    /// <summary>
    /// Asks the server about the text; an answer for text that has been changed since is dropped (null).
    /// </summary>
    private async Task<CheckResult?> CheckAsync(string value, Func<string, CheckResult> check, Func<string> current)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;
        var result = await Task.Run(() => check(value.Trim()));
        return value == current() ? result : (CheckResult?)null;
    }

    private void OnLoadStateChanged(object sender, AppLoadState state)
    {
        RaisePropertyChangedExplicit(nameof(IsLoggedIn));
    }

    public override void CleanUp()
    {
        session.LoadStateChanged -= OnLoadStateChanged;
        base.CleanUp();
    }
}
