/*
 * Backs the packs screen: it wraps the settings' pack list in view models, filters them by the
 * chosen culture, keeps one pack selected and feeds that pack to the commands, question-answer and
 * rules/variables tabs. Screen state such as culture, selected pack ID, selected tab, scroll
 * position and the editor-open flag lives in Settings.Device, so setters write there and getters
 * read it back. One command editor, held on the browser transport, is opened by create, edit,
 * new-in-category or a transport selection, and closed through a callback that clears it.
 * Publishing, downloading and pasting are guarded operations that report problems through the
 * notifier or logger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Interface;
using Jaldenex;
using Newtonsoft.Json;

/// <summary>
/// All services are read from AppBootstrap statics in the constructor, so AppBootstrap must be
/// populated before this view model is built.
/// </summary>
internal sealed class PacksViewModel : ViewModelBase
{
    /// <summary>
    /// Holds the per-pack summary tabs. UpdateTabs builds them on the first selection and empties
    /// them when no pack is selected.
    /// </summary>
    private readonly ObservableCollection<NamedCountViewModel> tabs = new ObservableCollection<NamedCountViewModel>();

    public bool isInitialized = true;

    /// <summary>
    /// The order matters: child view models are created before the pack collection, the culture is
    /// defaulted before the filter first runs, and RestoreEditor runs last because it reads
    /// SelectedPack, which can trigger the first selection.
    /// </summary>
    public PacksViewModel()
    {
        this.settings = AppBootstrap.SettingsRoot;
        this.transport = AppBootstrap.BrowserTransport;
        this.session = AppBootstrap.UserSession;
        this.notifier = AppBootstrap.Messenger;
        this.autoComplete = AppBootstrap.AutoComplete;
        this.logger = AppBootstrap.Logger;
        this.commandIndex = AppBootstrap.CommandIndex;
        this.clipboard = AppBootstrap.Clipboard;
        this.dragDropController = AppBootstrap.DragDropController;
        this.localization = AppBootstrap.Localization;
        this.commandRegistry = AppBootstrap.CommandRegistry;
        this.commandRunner = AppBootstrap.ModeManager;
        this.rules = new RuleListViewModel();
        this.variables = new StaticVariablesViewModel();
        this.qaTab = new QuestionAnswerViewModel();
        // The editor view model gets this class's callbacks, so create, edit, update and
        // new-in-category requests raised in the commands list come back here.
        this.commands = new PackEditorViewModel(this.CreateFromCommand, this.EditCommandViewModel, this.UpdateFromServer, this.StartNewCommandInCategory);
        // An empty stored culture is replaced with the current UI language so the filter and the
        // Culture getter have a code to match.
        if (string.IsNullOrWhiteSpace(this.Settings.Device.State.Culture))
        {
            this.Settings.Device.State.Culture = LocalizationManager.CurrentLanguage;
        }
        // The rest of the class relies on this collection following Settings.Data.Packs.
        // OnActionRequested adds a pack to the settings and then finds its view model here.
        this.packViewModels = new ModelToViewModelCollection<Pack, PackViewModel>(this.Settings.Data.Packs, this.CreatePackViewModel);
        this.packsView = CollectionViewSource.GetDefaultView(this.PackViewModels);
        // Only packs of the current culture pass FilterPack; the Culture setter calls Refresh to
        // apply a change.
        this.PacksView.Filter = this.FilterPack;
        this.editCommand = new RelayCommand(this.EditSelectedCommand);
        this.createSameCommand = new RelayCommand(this.CreateFromSelectedCommand);
        this.updateCommand = new RelayCommand(this.UpdateSelectedCommand);
        this.downloadPacksCommand = new RelayCommand(this.DownloadPacks);
        this.publishPackCommand = new RelayCommand(this.PublishPack);
        this.addPackCommand = new RelayCommand(this.AddPack);
        this.pasteCommand = new RelayCommand(this.PastePack);
        // Unsubscribed in CleanUp; the handler either feeds the open editor or opens a new one.
        this.transport.ItemSelected += this.OnActionRequested;
        // If packs exist but none matches the current culture, the culture switches to the first
        // pack's. For example, with culture en-US and every pack in de-DE, the de-DE entry is
        // chosen. First requires Cultures to contain that code.
        if (this.Settings.Data.Packs.Count > 0 && this.Settings.Data.Packs.All(this.HasOtherCulture))
        {
            this.Culture = this.Cultures.First(this.IsFirstPackCulture);
        }
        // This reads SelectedPack, whose getter runs EnsurePackSelected when nothing is selected,
        // so the initial selection happens here.
        this.UpdateSelectedTab();
        this.RestoreEditor();
    }

    public SettingsManager Settings => this.settings;

    public RuleListViewModel Rules => this.rules;

    public StaticVariablesViewModel Variables => this.variables;

    public QuestionAnswerViewModel QaTab => this.qaTab;

    public PackEditorViewModel Commands => this.commands;

    public ModelToViewModelCollection<Pack, PackViewModel> PackViewModels => this.packViewModels;

    public ICollectionView PacksView => this.packsView;

    public ObservableCollection<CodeName> Cultures => this.localization.AvailableLanguages;

    public CodeName Culture
    {
        // Returns null when the stored code is not among the available languages.
        get => this.Cultures.FirstOrDefault(this.IsCurrentCulture);
        set
        {
            // Null and unchanged values are ignored. A real change persists the code and refilters
            // the pack list.
            if (value == null)
            {
                return;
            }

            if (this.Settings.Device.State.Culture == value.Code)
            {
                return;
            }

            this.Settings.Device.State.Culture = value.Code;
            this.PacksView.Refresh();
            this.RaisePropertyChanged(nameof(Culture));
        }
    }

    /// <summary>
    /// Null when no pack is selected or the list is empty.
    /// </summary>
    public Pack SelectedPack => this.SelectedPackViewModel?.Model;

    public PackViewModel SelectedPackViewModel
    {
        get
        {
            // The getter has a side effect: it selects a pack lazily. With an empty list it
            // returns null.
            if (this.selectedPackViewModel == null && this.PackViewModels.Count > 0)
            {
                this.EnsurePackSelected();
            }

            return this.selectedPackViewModel;
        }

        set
        {
            if (this.selectedPackViewModel == value)
            {
                return;
            }

            // The ID is persisted so EnsurePackSelected can select the same pack later. The scroll
            // is reset because the saved offset belonged to the previous pack's command list.
            this.Settings.Device.State.SelectedPackID = value?.ID;
            this.Settings.Device.State.CommandsScroll = 0d;
            this.selectedPackViewModel = value;
            // Keeps drag and drop working on the pack now shown.
            this.dragDropController.ActivePack = this.selectedPackViewModel?.Model;
            // Tabs are retargeted first, then the active tab's content is loaded for the new pack.
            this.UpdateTabs();
            this.UpdateSelectedTab();
            this.RaisePropertyChanged(nameof(SelectedPackViewModel));
        }
    }

    public ObservableCollection<NamedCountViewModel> Tabs => this.tabs;

    /// <summary>
    /// The index is stored in device state: 0 is commands, 1 is questions and answers, and 2 is
    /// rules and variables, as dispatched in UpdateSelectedTab.
    /// </summary>
    public int SelectedTab
    {
        get => this.Settings.Device.State.CommandsSelectedTab;

        set
        {
            if (this.SelectedTab == value)
            {
                return;
            }

            this.Settings.Device.State.CommandsSelectedTab = value;
            this.RaisePropertyChanged(nameof(SelectedTab));
            this.UpdateSelectedTab();
            // IsQaTabOpened depends on this index, so it is raised explicitly.
            this.RaisePropertyChangedExplicit(nameof(IsQaTabOpened));
        }
    }

    public bool IsQaTabOpened => this.SelectedTab == 1;

    /// <summary>
    /// One search box drives both the commands list and the question-answer tab.
    /// </summary>
    public string SearchString
    {
        get => this.searchString;
        set
        {
            if (this.searchString == value)
            {
                return;
            }

            this.searchString = value;
            this.Commands.SearchString = value;
            this.QaTab.SearchString = value;
            this.RaisePropertyChanged(nameof(SearchString));
        }
    }

    /// <summary>
    /// Raises a change on every set, even when the value is the same.
    /// </summary>
    public bool IsLoadingVisible
    {
        get => this.isLoadingVisible;

        set
        {
            this.isLoadingVisible = value;
            this.RaisePropertyChanged(nameof(IsLoadingVisible));
        }
    }

    public bool IsPacksLoading
    {
        get => this.isPacksLoading;

        set
        {
            this.isPacksLoading = value;
            this.RaisePropertyChanged(nameof(IsPacksLoading));
        }
    }

    public ICommand DownloadPacksCommand => this.downloadPacksCommand;

    /// <summary>
    /// IsPacksLoading blocks a second download while one is running. The fetch runs on the thread
    /// pool, and LoadPacksFromServer catches its own failures, so the flag is cleared after the
    /// await.
    /// </summary>
    public async void DownloadPacks()
    {
        if (this.IsPacksLoading)
        {
            return;
        }

        this.IsPacksLoading = true;
        await Task.Run(this.LoadPacksFromServer);
        this.IsPacksLoading = false;
    }

    public ICommand PublishPackCommand => this.publishPackCommand;

    /// <summary>
    /// Checks run in order: signed in with a registration date, account at least three days old,
    /// role other than Invited, a pack selected with no editor or load in progress, and a pack name
    /// of at least four characters. For example, a user registered 2.5 days ago gets the blocked
    /// message because 2.5 &lt; 3.
    /// </summary>
    public async void PublishPack()
    {
        if (this.session.User?.RegistrationDate == null)
        {
            this.notifier.Notify(ResourceExtensions.GetResource("_AuthorizationNeeded"), NotificationType.Error, 3d, null, false);
            return;
        }

        if ((DateTime.Now - this.session.User.RegistrationDate.Value).TotalDays < 3d)
        {
            this.notifier.Notify(ResourceExtensions.GetResource("_ThisOperationIsBlocked3Days"), NotificationType.Info, 3d, null, false);
            return;
        }

        if (this.session.User.Role == UserRole.Invited)
        {
            this.notifier.Notify(ResourceExtensions.GetResource("_ThisOperationIsBlockedForYou"), NotificationType.Error, 3d, null, false);
            return;
        }

        if (this.SelectedPack == null || this.Editor != null || this.IsLoadingVisible)
        {
            this.notifier.Notify(ResourceExtensions.GetResource("_Error"), NotificationType.Error, 3d, null, false);
            return;
        }

        if (this.SelectedPack.Name.Length < 4)
        {
            this.notifier.Notify(ResourceExtensions.GetResource("_CollectionNameIsTooShort"), NotificationType.Info, 3d, null, false);
            return;
        }

        // The loading overlay covers LoadPackAsync. On success the publisher is shown until its
        // PublisherClosedTask completes, then it is cleaned up and removed, and focus is
        // re-raised. On failure it is cleaned up without being shown.
        this.IsLoadingVisible = true;
        var publisherViewModel = new PublisherViewModel();
        if (await publisherViewModel.LoadPackAsync(this.SelectedPack))
        {
            this.IsLoadingVisible = false;
            this.Publisher = publisherViewModel;
            await this.Publisher.PublisherClosedTask;
            this.Publisher.CleanUp();
            this.Publisher = null;
            this.RaisePropertyChangedExplicit("IsFocused");
        }
        else
        {
            publisherViewModel.CleanUp();
            this.IsLoadingVisible = false;
        }
    }

    public ICommand AddPackCommand => this.addPackCommand;

    /// <summary>
    /// Ignored while the editor is open. The new pack's name is made unique against the existing
    /// names, it takes the current culture so the filter shows it, and it gets one default
    /// category.
    /// </summary>
    public void AddPack()
    {
        if (this.Editor != null)
        {
            return;
        }

        var names = this.Settings.Data.Packs.Select(existing => existing.Name).ToArray();
        var pack = new Pack
        {
            Name = ResourceExtensions.UniqueName(ResourceExtensions.GetResource("_NewPack"), names), Culture = this.Culture.Code, IsEnabled = true
        };

        pack.Categories.Add(new PackCategory {Name = ResourceExtensions.GetResource("_Common")});
        this.Settings.Data.Packs.Add(pack);
        // The new pack was appended, so its view model is expected at the end of PackViewModels.
        this.SelectLastPack();
    }

    public ICommand PasteCommand => this.pasteCommand;

    /// <summary>
    /// A copied pack takes precedence and goes after the selected pack. Otherwise, with no selected
    /// command, a copied command or category goes into the pack; with one, it goes after that
    /// command. Exceptions are only logged.
    /// </summary>
    public void PastePack()
    {
        try
        {
            if (this.SelectedPack == null || this.Editor != null)
            {
                return;
            }

            if (this.clipboard.IsPackCopied)
            {
                this.clipboard.PastePackAfter(this.SelectedPack);
            }
            else if (this.Commands.SelectedCommand == null)
            {
                if (this.clipboard.IsCommandCopied)
                {
                    this.clipboard.PasteCommandIntoPack(this.SelectedPack);
                }
                else if (this.clipboard.IsPackCategoryCopied)
                {
                    this.clipboard.PasteCategoryIntoPack(this.SelectedPack);
                }
            }
            else if (this.clipboard.IsCommandCopied)
            {
                this.clipboard.PasteCommandAfter(this.Commands.SelectedCommand);
            }
            else if (this.clipboard.IsPackCategoryCopied)
            {
                this.clipboard.PasteCategoryAfterCommand(this.Commands.SelectedCommand);
            }
        }
        catch (Exception ex)
        {
            this.logger.Log(ex.Message, NotificationType.None, LogLevel.Normal);
        }
    }

    /// <summary>
    /// The open flag is persisted so RestoreEditor can reopen the editor. The editor is bound to
    /// the pack selected at this moment and calls onClosed when it closes.
    /// </summary>
    private CommandEditorViewModel CreateEditor(Action onClosed)
    {
        this.Settings.Device.EditorState.IsOpened = true;
        MainWorkspace.Instance.Tabs[1].Text = "_Editor";
        return new CommandEditorViewModel(this.Settings.Device.EditorState, this.SelectedPack, onClosed, this.commandIndex, this.commandRegistry, this.commandRunner, this.autoComplete,
            this.logger);
    }

    /// <summary>
    /// Undoes CreateEditor's flag and tab caption after raising the focus notification.
    /// </summary>
    private void CloseEditor()
    {
        this.RaisePropertyChangedExplicit("IsFocused");
        this.Editor = null;
        this.Settings.Device.EditorState.IsOpened = false;
        MainWorkspace.Instance.Tabs[1].Text = "_Commands";
    }

    public ICommand CreateSameCommand => this.createSameCommand;

    /// <summary>
    /// The category is found by the command's ID. First requires the command to belong to one of
    /// the selected pack's categories.
    /// </summary>
    private void CreateFromCommand(CommandViewModel commandViewModel)
    {
        if ((this.SelectedPack == null) || (commandViewModel == null) || (this.Editor != null))
        {
            return;
        }

        var packCategory = this.SelectedPack.Categories.First(c => c.Commands.Any(d => d.ID == commandViewModel.ID));
        this.Editor = this.CreateEditor(this.CloseEditor);
        this.Editor.LoadCommand(commandViewModel.Model, packCategory);
    }

    public ICommand EditCommand => this.editCommand;

    /// <summary>
    /// Closing also refreshes the edited command's derived properties so the list reflects the
    /// changes.
    /// </summary>
    private void EditCommandViewModel(CommandViewModel commandViewModel)
    {
        if ((commandViewModel == null) || (this.SelectedPack == null) || (this.Editor != null))
        {
            return;
        }

        this.Editor = this.CreateEditor(() =>
        {
            this.CloseEditor();
            commandViewModel.RefreshDerivedProperties();
        });

        this.Editor.LoadEditableCommand(commandViewModel.Model);
    }

    private void RestoreEditor()
    {
        // With no pack to select (all were removed) the editor is not reopened, as it needs a pack
        // to save into.
        if (this.Settings.Device.EditorState.IsOpened && this.SelectedPack != null)
        {
            this.Editor = this.CreateEditor(this.CloseEditorAndRefresh);
            // On restore, the category may not be found; FirstOrDefault then passes null.
            var packCategory = this.SelectedPack.Categories.FirstOrDefault(this.ContainsSelectedCommand);
            this.Editor.SetCommandContext(this.Commands.SelectedCommand, packCategory);
        }
    }

    /// <summary>
    /// Invoked by the commands list for a specific category; opens the editor and starts a new
    /// command there.
    /// </summary>
    private void StartNewCommandInCategory(PackCategory category)
    {
        if (this.SelectedPack == null)
        {
            return;
        }

        this.Editor = this.CreateEditor(this.CloseEditor);
        this.Editor.StartNewCommand(category);
    }

    /// <summary>
    /// When an editor is open, the incoming action is appended and the main window is brought
    /// forward on the UI thread. Otherwise the pack named by the _MyCommands resource is selected,
    /// and created with a default category if absent. A new command is then started in its last
    /// category with the action added.
    /// </summary>
    private void OnActionRequested(object sender, ActionResponse response)
    {
        if (this.Editor != null)
        {
            this.Editor.AddActionFromRequest(response);
            AppEnvironment.RunOnUiThread(AppEnvironment.ShowMainWindow, DispatcherPriority.Normal);
            return;
        }

        var text = ResourceExtensions.GetResource("_MyCommands");
        if (this.SelectedPack == null || this.SelectedPack.Name != text)
        {
            // Matched by exact name, so a renamed pack is not found and a new one is created.
            var packViewModel = this.PackViewModels.FirstOrDefault(vm => vm.Model.Name.Equals(text));
            if (packViewModel == null)
            {
                var pack = new Pack {Name = text, Culture = LocalizationManager.CurrentLanguage, IsEnabled = true};
                pack.Categories.Add(new PackCategory {Name = ResourceExtensions.GetResource("_Common")});
                this.Settings.Data.Packs.Add(pack);
                packViewModel = this.PackViewModels.FirstOrDefault(vm => vm.Model.Name.Equals(text));
            }

            this.SelectedPackViewModel = packViewModel;
        }

        // Covers the case where no view model was found even after adding the pack.
        if (this.SelectedPack == null)
        {
            return;
        }

        this.Editor = this.CreateEditor(this.CloseEditor);
        this.Editor.StartNewCommand(this.SelectedPack.Categories.Last());
        this.Editor.AddActionFromRequest(response);
        AppEnvironment.RunOnUiThread(AppEnvironment.ShowMainWindow, DispatcherPriority.Normal);
    }

    public ICommand UpdateCommand => this.updateCommand;

    /// <summary>
    /// Runs only when the server copy has both actions and phrases. The command is removed from the
    /// index before its actions and phrases are replaced, then re-indexed, so the index matches the
    /// new phrases. Its state is reset to NotChecked and the server copy is dropped.
    /// </summary>
    private void UpdateFromServer(CommandViewModel commandViewModel)
    {
        if (commandViewModel == null || this.SelectedPack == null || this.Editor != null || commandViewModel.Model.ServerCommand?.Actions == null ||
            commandViewModel.Model.ServerCommand.Phrases == null)
        {
            return;
        }

        AppBootstrap.CommandIndex.UnindexCommand(commandViewModel.Model);
        commandViewModel.Model.Actions = commandViewModel.Model.ServerCommand.Actions;
        commandViewModel.Model.Phrases = commandViewModel.Model.ServerCommand.Phrases;
        commandViewModel.Model.State = CommandState.NotChecked;
        commandViewModel.Model.ServerCommand = null;
        commandViewModel.RefreshDerivedProperties();
        AppBootstrap.CommandIndex.IndexCommand(commandViewModel.Model);
    }

    /// <summary>
    /// Passed to each PackViewModel as its remove callback. A selection is made before the pack
    /// leaves the settings list.
    /// </summary>
    private void RemovePack(Pack pack)
    {
        this.EnsurePackSelected();
        this.Settings.Data.Packs.Remove(pack);
    }

    /// <summary>
    /// Tries, in order, the stored pack ID within the current culture, then the first pack of that
    /// culture, then the first pack of any culture. For example, with stored ID 7 and culture
    /// en-US, pack 7 is chosen only if it is en-US. An empty list leaves the selection unchanged.
    /// </summary>
    internal void EnsurePackSelected()
    {
        if (this.PackViewModels.Count == 0)
        {
            return;
        }

        var culture = this.Settings.Device.State.Culture;
        var selectedId = this.Settings.Device.State.SelectedPackID;
        this.SelectedPackViewModel = this.PackViewModels.FirstOrDefault(vm =>
                                         vm.Model.Culture == culture && vm.ID.Equals(selectedId)) ??
                                     this.PackViewModels.FirstOrDefault(vm =>
                                         vm.Model.Culture == culture) ?? this.PackViewModels.First();
    }

    /// <summary>
    /// Selects the last item, which AddPack relies on being the pack it just appended.
    /// </summary>
    internal void SelectLastPack()
    {
        if (this.PackViewModels.Count > 0)
        {
            this.SelectedPackViewModel = this.PackViewModels[this.PackViewModels.Count - 1];
        }
    }

    public PublisherViewModel Publisher
    {
        get => this.publisher;

        // Both the publisher and its visibility flag are raised so the overlay binding updates.
        private set
        {
            this.publisher = value;
            this.RaisePropertyChanged(nameof(Publisher), nameof(IsPublisherVisible));
        }
    }

    /// <summary>
    /// The editor is held on the transport rather than here, so the transport and this view model
    /// share the same instance.
    /// </summary>
    public CommandEditorViewModel Editor
    {
        get => this.transport.Editor;

        private set
        {
            this.transport.Editor = value;
            this.RaisePropertyChanged(nameof(Editor), nameof(IsEditorVisible));
        }
    }

    public bool IsPublisherVisible => this.Publisher != null;

    public bool IsEditorVisible => this.Editor != null;

    /// <summary>
    /// The event is unsubscribed first so no transport selection arrives during teardown.
    /// Selections are cleared before the collections are disposed.
    /// </summary>
    public override void CleanUp()
    {
        this.transport.ItemSelected -= this.OnActionRequested;
        this.Commands.SelectedCommandViewModel = null;
        this.SelectedPackViewModel = null;
        this.PackViewModels?.Dispose();
        this.Commands.PackCategoryViewModels?.Dispose();
        base.CleanUp();
    }

    private void EditSelectedCommand()
    {
        this.EditCommandViewModel(this.Commands.SelectedCommandViewModel);
    }

    private void CreateFromSelectedCommand()
    {
        this.CreateFromCommand(this.Commands.SelectedCommandViewModel);
    }

    private void UpdateSelectedCommand()
    {
        this.UpdateFromServer(this.Commands.SelectedCommandViewModel);
    }

    /// <summary>
    /// A pack with no culture has ru-RU written onto its model when it is filtered. A pack is shown
    /// when no culture is stored or its culture equals the current one.
    /// </summary>
    private bool FilterPack(object item)
    {
        var packViewModel = (PackViewModel) item;
        if (packViewModel.Model.Culture == null)
        {
            packViewModel.Model.Culture = "ru-RU";
        }

        return string.IsNullOrWhiteSpace(this.Settings.Device.State.Culture) ||
               packViewModel.Model.Culture.Equals(this.Culture.Code);
    }

    private PackViewModel CreatePackViewModel(Pack pack)
    {
        return new PackViewModel(pack, this.RemovePack);
    }

    /// <summary>
    /// Used by the constructor to detect that no pack matches the current culture.
    /// </summary>
    private bool HasOtherCulture(Pack pack)
    {
        return pack.Culture != this.Culture.Code;
    }

    /// <summary>
    /// Compares against the first pack in settings order, not the first visible pack.
    /// </summary>
    private bool IsFirstPackCulture(CodeName culture)
    {
        return culture.Code == this.Settings.Data.Packs[0].Culture;
    }

    private bool IsCurrentCulture(CodeName culture)
    {
        return culture.Code.Equals(this.Settings.Device.State.Culture);
    }

    /// <summary>
    /// Runs on a worker thread: it requests data for the current culture code, deserializes it into
    /// packs, and appends them on the UI thread because the pack list is bound to the view. Any
    /// failure produces one connection-problem notification.
    /// </summary>
    private void LoadPacksFromServer()
    {
        try
        {
            var packs = Newtonsoft.Json.JsonConvert.DeserializeObject<Pack[]>(AppBootstrap.ApiClient.GetData(this.Culture.Code));
            AppEnvironment.RunOnUiThread(() => this.Settings.Data.Packs.AddRange(packs), DispatcherPriority.Normal);
        }
        catch
        {
            AppBootstrap.Messenger.Notify(ResourceExtensions.GetResource("_Load_Data") + ": " + ResourceExtensions.GetResource("_ConnectionProblems"), NotificationType.Error, 3d, null, false);
        }
    }

    /// <summary>
    /// Used for an editor reopened at startup, where the edited command is whichever one is
    /// selected in the commands list.
    /// </summary>
    private void CloseEditorAndRefresh()
    {
        this.CloseEditor();
        this.Commands.SelectedCommandViewModel?.RefreshDerivedProperties();
    }

    /// <summary>
    /// Loads content only for the active tab index; other values do nothing. Tabs 1 and 2 clear the
    /// command selection.
    /// </summary>
    private void UpdateSelectedTab()
    {
        switch (this.SelectedTab)
        {
            case 0:
                this.Commands.SelectedPack = this.SelectedPack;
                break;

            case 1:
                this.QaTab.LoadCollections(this.SelectedPackViewModel, this.SelectedPack?.Questions, this.SelectedPack?.Answers);
                this.Commands.SelectedCommandViewModel = null;
                break;

            case 2:
                this.Variables.SetVariables(this.SelectedPack?.Variables);
                this.Rules.SetRules(this.SelectedPack?.Rules);
                this.Commands.SelectedCommandViewModel = null;
                break;
        }
    }

    /// <summary>
    /// Old tabs are cleaned up first. The first selection builds the three tabs in a fixed order,
    /// and later selections retarget them by position, so the casts depend on that order.
    /// </summary>
    private void UpdateTabs()
    {
        foreach (var tab in this.Tabs)
        {
            tab.CleanUp();
        }

        if (this.SelectedPack == null)
        {
            this.Tabs.Clear();
        }
        else if (this.Tabs.Count == 0)
        {
            this.Tabs.Add(new CategoriesAndCommandsViewModel("_Commands", this.SelectedPack?.Categories));
            this.Tabs.Add(new QuestionsAndAnswersViewModel("_Communication", this.SelectedPack?.Questions, this.SelectedPack?.Answers));
            this.Tabs.Add(new RulesAndVariablesViewModel("_Other", this.SelectedPack?.Rules, this.SelectedPack?.Variables));
            // Re-raised so the tab control reapplies the stored index once the items exist.
            this.RaisePropertyChangedExplicit(nameof(SelectedTab));
        }
        else
        {
            ((CategoriesAndCommandsViewModel) this.Tabs[0]).SetCategories(this.SelectedPack?.Categories);
            ((QuestionsAndAnswersViewModel) this.Tabs[1]).SetSources(this.SelectedPack?.Questions, this.SelectedPack?.Answers);
            ((RulesAndVariablesViewModel) this.Tabs[2]).SetSources(this.SelectedPack?.Rules, this.SelectedPack?.Variables);
        }

        this.RaisePropertyChangedExplicit(nameof(Tabs));
    }

    private bool ContainsSelectedCommand(PackCategory category)
    {
        return category.Commands.Any(this.IsSelectedCommand);
    }

    /// <summary>
    /// With no selected command, null is compared with each command's ID.
    /// </summary>
    private bool IsSelectedCommand(IxrelioCommand command)
    {
        return this.Commands.SelectedCommand?.ID == command.ID;
    }

    private readonly SettingsManager settings;

    private readonly BrowserTransport transport;

    private readonly UserSession session;

    private readonly INotifier notifier;

    private readonly Logger logger;

    private readonly ClipboardViewModel clipboard;

    private readonly PackDragDropController dragDropController;

    private readonly CommandIndex commandIndex;

    private readonly LocalizationManager localization;

    private readonly CommandRegistry commandRegistry;

    private readonly ICommandRunner commandRunner;

    private readonly AutoCompleteBehavior autoComplete;

    private readonly RuleListViewModel rules;

    private readonly StaticVariablesViewModel variables;

    private readonly QuestionAnswerViewModel qaTab;

    private readonly PackEditorViewModel commands;

    /// <summary>
    /// Created in the constructor and disposed in CleanUp.
    /// </summary>
    private readonly ModelToViewModelCollection<Pack, PackViewModel> packViewModels;

    private readonly ICollectionView packsView;

    /// <summary>
    /// Backing field for SelectedPackViewModel; read through the property so the lazy selection
    /// runs.
    /// </summary>
    private PackViewModel selectedPackViewModel;

    private string searchString;

    private bool isLoadingVisible;

    private bool isPacksLoading;

    private readonly ICommand downloadPacksCommand;

    private readonly ICommand publishPackCommand;

    private readonly ICommand addPackCommand;

    private readonly ICommand pasteCommand;

    private readonly ICommand createSameCommand;

    private readonly ICommand editCommand;

    private readonly ICommand updateCommand;

    /// <summary>
    /// Non-null only while the publish overlay is shown.
    /// </summary>
    private PublisherViewModel publisher;
}
