/*
 * Presents one PackCategory to the UI. It offers add, delete, import, clipboard and drag-drop
 * actions for that category, and a filterable view over view models built from its commands. Each
 * command view model is created with the callbacks given to the constructor. Setting the filter
 * text refreshes the view, and any change to the command list announces IsRemovable again. CleanUp
 * removes that handler and disposes the view-model collection.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Ixrelio.Common.Model;
using Jaldenex;

class PackCategoryViewModel : ModelViewModelBase<PackCategory>
{
	readonly Action<CommandViewModel> editCommandAction;
	readonly Action<CommandViewModel> createSimilarCommandAction;
	readonly Action<CommandViewModel> updateCommandAction;
	readonly Action<CommandViewModel> commandClicked;

	public Action<FrameworkElement, GiveFeedbackEventArgs> GiveFeedback { get; }
	public Action<FrameworkElement, MouseButtonEventArgs> StartDragDrop { get; }
	public Action<FrameworkElement, DragEventArgs> DragCategory { get; }

	public ICommand CopyCommand { get; }
	public ICommand CutCommand { get; }
	public ICommand PasteCommandCommand { get; }
	public ICommand PasteCategoryCommand { get; }

	public ICommand DeleteCommand { get; }
	public ICommand AddCommand { get; }
	public ICommand ImportCommand { get; }

	public ModelToViewModelCollection<IxrelioCommand, CommandViewModel> CommandViewModels { get; }

	public ICollectionView CommandsView { get; }
	/// <summary>
	/// A category can be removed only when it holds no commands; CommandsOnCollectionChanged
	/// announces this again whenever that changes.
	/// </summary>
	public bool IsRemovable => Model.Commands.Count == 0;
	string commandsFilterString;

	public string CommandsFilterString
	{
		get => commandsFilterString;
		set
		{
			if (commandsFilterString != value)
			{
				commandsFilterString = value;
				// Refresh runs FilterCommands again over every item, so the field has to be set
				// before this call.
				CommandsView.Refresh();


				RaisePropertyChanged(nameof(CommandsFilterString));
			}
		}
	}

	public PackCategoryViewModel(
		PackCategory category,
		Action<CommandViewModel> editCommandAction,
		Action<CommandViewModel> createSimilarCommandAction,
		Action<CommandViewModel> updateCommandAction,
		Action<CommandViewModel> commandClicked,
		Action<PackCategory> addCommandAction,
		Action<PackCategory> deletePackCategoryAction
	)
		: base(category)
	{
		// The lambdas below capture these locals, so each command uses the clipboard that was
		// current when this view model was built.
		var clipboard = AppBootstrap.Clipboard;
		var dragDrop = AppBootstrap.DragDropController;

		this.editCommandAction = editCommandAction;
		this.createSimilarCommandAction = createSimilarCommandAction;
		this.updateCommandAction = updateCommandAction;

		GiveFeedback = DragDropHandlers.GiveFeedbackAction;
		StartDragDrop = DragDropHandlers.MouseDownAction;
		DragCategory = dragDrop.HandleCategoryDrop;

		this.commandClicked = commandClicked;

		AddCommand = new RelayCommand(() => addCommandAction(Model));
		CopyCommand = new RelayCommand(() => clipboard.CopyCategory(Model));
		CutCommand = new RelayCommand(() => clipboard.CutCategory(Model));
		// The second delegate is CanExecute, so the paste items are enabled only while something
		// of the matching kind is on the clipboard.
		PasteCommandCommand = new RelayCommand(() => clipboard.PasteCommandIntoCategory(Model), () => clipboard.IsCommandCopied);
		PasteCategoryCommand = new RelayCommand(() => clipboard.PasteCategoryAfterCategory(Model), () => clipboard.IsPackCategoryCopied);
		// Unlike the other commands, delete is not tied to Model; the category comes from the
		// command parameter.
		DeleteCommand = new RelayCommand<PackCategory>(deletePackCategoryAction);
		ImportCommand = new RelayCommand(HandleImport);

		CommandViewModels = new ModelToViewModelCollection<IxrelioCommand, CommandViewModel>(Model.Commands, CreateCommandViewModel);
		// GetDefaultView returns the view that WPF shares among all bindings to this collection,
		// so the filter applies everywhere it is shown.
		CommandsView = CollectionViewSource.GetDefaultView(CommandViewModels);
		CommandsView.Filter = FilterCommands;
		
		Model.Commands.CollectionChanged += CommandsOnCollectionChanged;
	}

	private void HandleImport()
	{
		AppBootstrap.Clipboard.ImportCommandIntoCategory(Model);
	}

	void CommandsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => RaisePropertyChangedExplicit(nameof(IsRemovable));

	private CommandViewModel CreateCommandViewModel(IxrelioCommand command)
	{
		return new CommandViewModel(command, editCommandAction, createSimilarCommandAction, updateCommandAction, commandClicked);
	}

	private bool FilterCommands(object o)
	{
		var command = (CommandViewModel)o;

		// Text that is blank or shorter than two characters shows every command. For example, "ab"
		// keeps a command if any action parameter or phrase contains "ab" in any letter case, so
		// "TAB" matches.
		return !string.IsNullOrWhiteSpace(commandsFilterString) && commandsFilterString.Length >= 2
			? command.Actions.SelectMany(a => a.Parameters).Any(Contains) || command.Phrases.Any(Contains)
			: true;

		// Local function that reads the field each time it runs, so it always uses the current
		// filter text.
		bool Contains(string s) => s.IndexOf(commandsFilterString, StringComparison.OrdinalIgnoreCase) != -1;
	}

	public override void CleanUp()
	{
		Model.Commands.CollectionChanged -= CommandsOnCollectionChanged;
		CommandViewModels.Dispose();
		base.CleanUp();
	}

	public bool IsOpened
	{
		// Stored on the model, so the expanded state stays with the category.
		get => Model.IsExpanded;
		set
		{
			Model.IsExpanded = value;
			RaisePropertyChanged(nameof(IsOpened));
		}
	}

	public string Name
	{
		get => Model.Name;
		set
		{
			Model.Name = value;
			RaisePropertyChanged(nameof(Name));
		}
	}
}
