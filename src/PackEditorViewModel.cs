/*
 * Backs an editor for the categories and commands of one pack. Setting SelectedPack rebuilds the
 * category view models, passes each the current search filter and restores the command whose ID
 * matches the device state's saved selection. Category view models report selection through
 * OnCommandSelected and removal through RemoveCategory. Edit, duplicate, update and add requests
 * go straight to the callbacks given to the constructor. The selection is kept both as the
 * IsSelected flag on the chosen view model and as SelectedCommandID in the device state, and the
 * selection setter keeps the two in step. Delete, copy, cut and new-category commands act on the
 * current selection and return early while the transport has an Editor set.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Jaldenex;
using Ixrelio.Common.Model.Interface;
using Ixrelio.Common.Model;
using Ixrelio.Common.Enums;

class PackEditorViewModel : ViewModelBase
{
    private readonly ClipboardViewModel clipboard;
    private readonly BrowserTransport transport;
    private readonly Action<CommandViewModel> onCreateSameCommand;
    private readonly Action<CommandViewModel> onEditCommand;
    private readonly Action<CommandViewModel> onUpdateCommand;
    private readonly Action<PackCategory> onAddCommand;
    private readonly Logger logger;
    private readonly DeviceViewState deviceState;
    private ModelToViewModelCollection<PackCategory, PackCategoryViewModel> packCategoryViewModels;
    private CommandViewModel selectedCommandViewModel;
    /// <summary>
    /// Static, so every instance shares it; it is stamped with local time on each real selection
    /// change.
    /// </summary>
    public static DateTime lastSelectionTime;
    private ICommand deleteCommand;
    private ICommand copyCommand;
    private ICommand cutCommand;
    private ICommand newCategoryCommand;
    private Pack selectedPack;
    private string searchString;
    public ModelToViewModelCollection<PackCategory, PackCategoryViewModel> PackCategoryViewModels
    {
        get { return packCategoryViewModels; }
        private set { packCategoryViewModels = value; }
    }
    public Pack SelectedPack
    {
        get { return selectedPack; }
        set
        {
            if (selectedPack == value) return;
            selectedPack = value;
            // A null pack is shown as an empty collection, so the bindings and the loop below
            // never meet a null.
            var packCategories = selectedPack?.Categories ?? new ObservableCollection<PackCategory>();
            PackCategoryViewModels = new ModelToViewModelCollection<PackCategory, PackCategoryViewModel>(packCategories, this.CreateCategoryViewModel);
            // New category view models do not know the current search, so the filter is applied to
            // each one here.
            foreach (var packCategoryViewModel in PackCategoryViewModels)
            {
                packCategoryViewModel.CommandsFilterString = this.SearchString;
            }
            // Restores the saved selection by ID. If no command matches, the selection becomes
            // null, and the setter then writes null back to deviceState, which clears the saved
            // ID.
            SelectedCommandViewModel = PackCategoryViewModels.SelectMany(category => category.CommandViewModels).FirstOrDefault(command => IsSelectedCommand(command));
            // The PackCategoryViewModels setter does not notify, so the change is raised here
            // after the collection and the selection are both in place.
            RaisePropertyChanged(nameof(PackCategoryViewModels));
        }
    }
    /// <summary>
    /// Services are read from AppBootstrap once, here. The four callbacks are handed unchanged to
    /// every category view model.
    /// </summary>
    public PackEditorViewModel(Action<CommandViewModel> onCreateSameCommand, Action<CommandViewModel> onEditCommand, Action<CommandViewModel> onUpdateCommand, Action<PackCategory> onAddCommand)
    {
        clipboard = AppBootstrap.Clipboard;
        transport = AppBootstrap.BrowserTransport;
        this.onCreateSameCommand = onCreateSameCommand;
        this.onEditCommand = onEditCommand;
        this.onUpdateCommand = onUpdateCommand;
        this.onAddCommand = onAddCommand;
        logger = AppBootstrap.Logger;
        deviceState = AppBootstrap.SettingsRoot.Device.State;
    }
    private PackCategoryViewModel CreateCategoryViewModel(PackCategory category)
    {
        return new PackCategoryViewModel(category, this.onEditCommand, this.onCreateSameCommand, this.onUpdateCommand, OnCommandSelected, this.onAddCommand, RemoveCategory);
    }
    private void OnCommandSelected(CommandViewModel command)
    {
        SelectedCommandViewModel = command;
    }
    private void RemoveCategory(PackCategory category)
    {
        // Does nothing when no pack is selected.
        SelectedPack?.Categories.Remove(category);
    }
    public IxrelioCommand SelectedCommand
    {
        get { return SelectedCommandViewModel?.Model; }
    }
    public CommandViewModel SelectedCommandViewModel
    {
        get { return selectedCommandViewModel; }
        set
        {
            if (selectedCommandViewModel == value) return;
            // Equal values return above, so the timestamp moves only on a real change.
            lastSelectionTime = DateTime.Now;
            // The old flag is cleared before switching, so a selection made through this setter
            // leaves only one view model marked.
            if (selectedCommandViewModel != null) selectedCommandViewModel.IsSelected = false;
            selectedCommandViewModel = value;
            // Persists the choice so the next SelectedPack assignment can restore it; null clears
            // it.
            deviceState.SelectedCommandID = value?.ID;
            if (selectedCommandViewModel != null) selectedCommandViewModel.IsSelected = true;
            RaisePropertyChanged("SelectedCommandViewModel");
        }
    }
    public string SearchString
    {
        get { return searchString; }
        set
        {
            if (searchString == value) return;
            searchString = value;
            RaisePropertyChanged(nameof(SearchString));
            // Every category view model gets the new filter; the collection is replaced only
            // through SelectedPack, which is first set when the commands tab is shown and then
            // passes the filter on.
            foreach (var packCategoryViewModel in PackCategoryViewModels ?? new PackCategoryViewModel[0].AsEnumerable())
            {
                packCategoryViewModel.CommandsFilterString = value;
            }
        }
    }
    public ICommand DeleteCommand
    {
        // Created on first access and cached, so bindings always receive the same instance.
        get { return this.deleteCommand ?? (this.deleteCommand = new RelayCommand(DeleteSelectedCommand)); }
    }
    public ICommand CopyCommand
    {
        // Unlike the others, this command is built with a parameter type of object.
        get { return this.copyCommand ?? (this.copyCommand = new RelayCommand<object>(CopySelectedCommand)); }
    }
    public ICommand CutCommand
    {
        get { return this.cutCommand ?? (this.cutCommand = new RelayCommand(CutSelectedCommand)); }
    }
    public ICommand NewCategoryCommand
    {
        get { return this.newCategoryCommand ?? (this.newCategoryCommand = new RelayCommand(AddNewCategory)); }
    }
    private bool IsSelectedCommand(CommandViewModel command)
    {
        return command.ID == deviceState.SelectedCommandID;
    }
    private void DeleteSelectedCommand()
    {
        // Nothing happens without a selection or while the transport's Editor is set.
        if (SelectedCommand == null || transport.Editor != null) return;
        try
        {
            clipboard.DeleteCommand(SelectedCommand);
        }
        catch (Exception ex)
        {
            // Failures are logged as errors with only their message and are not rethrown, so the
            // command returns normally.
            logger.Log(ex.Message, NotificationType.Error, LogLevel.Normal);
        }
    }
    private void CopySelectedCommand(object parameter)
    {
        // Copy also needs a selected pack, which the other clipboard commands do not check.
        if (SelectedPack == null || SelectedCommand == null || transport.Editor != null) return;
        try
        {
            clipboard.CopyCommand(SelectedCommand);
        }
        catch (Exception ex)
        {
            logger.Log(ex.Message, NotificationType.Error, LogLevel.Normal);
        }
    }
    private void CutSelectedCommand()
    {
        if (SelectedCommand == null || transport.Editor != null) return;
        try
        {
            clipboard.CutCommand(SelectedCommand);
        }
        catch (Exception ex)
        {
            logger.Log(ex.Message, NotificationType.Error, LogLevel.Normal);
        }
    }
    private void AddNewCategory()
    {
        if (SelectedPack == null || transport.Editor != null) return;
        // Existing names are passed so that UniqueName can choose a name for the new category that
        // avoids them.
        var existingNames = SelectedPack.Categories.Select(category => category.Name).ToArray();
        // The new category is inserted at the front, and Order is then called on the collection.
        SelectedPack.Categories.Insert(0, new PackCategory { Name = ResourceExtensions.UniqueName(ResourceExtensions.GetResource("_NewCategory"), existingNames) });
        SelectedPack.Categories.Order();
    }
}
