/*
 * A view model for editing one command: a list of trigger phrases and an ordered list of actions,
 * both kept in `editorData` and shown through `ModelToViewModelCollection` wrappers that the code
 * treats as matching those model lists index for index. A caller first fills the editor with
 * `LoadCommand`, `LoadEditableCommand`, `StartNewCommand` or `SetCommandContext`. Edits then go
 * through relay commands, drag-and-drop callbacks and hotkeys, which insert actions at a moving
 * cursor and re-run phrase validation against `commandIndex`. `Save` writes the phrases and
 * actions into the edited command or a new one, re-indexes it and files a new command under a
 * category. Closing always runs `CleanUp`, which removes the variable provider registered in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Comparers;
using Ixrelio.Common.Model.Interface;
using Ixrelio.Secure;
using Jaldenex;
using Jaldenex.WPF.Controls;
using CommandAction = Ixrelio.Common.Model.CommandAction;

internal class CommandEditorViewModel : ViewModelBase
{
	/// <summary>
	/// Cap on phrases: a trailing blank entry is only appended while fewer than 50 phrases exist.
	/// </summary>
	private const int MaxPhrases = 50;
	
	#region UI
	
	/// <summary>
	/// Supplies `IsEnabled` for new commands and the category list used when `Save` needs a
	/// fallback category.
	/// </summary>
	private readonly Pack pack;
	/// <summary>
	/// Category that receives a newly created command on `Save`; null after `LoadEditableCommand`,
	/// because an edited command stays where it is.
	/// </summary>
	private PackCategory category;
	
	/// <summary>
	/// Null means `Save` builds a new command; otherwise `Save` updates this instance in place.
	/// </summary>
	private IxrelioCommand editedCommand;
	
	#endregion
	
	#region Models

	/// <summary>
	/// Queried during validation, and in `Save` unindexed before and indexed after the command
	/// changes.
	/// </summary>
	private CommandIndex commandIndex;
	private CommandRegistry commandRegistry;
	private Logger log;
	private ICommandRunner commandRunner;
	/// <summary>
	/// `GetVariables` is registered here in the constructor and removed in `CleanUp`; the two must
	/// stay paired.
	/// </summary>
	private AutoCompleteBehavior autoComplete;
	/// <summary>
	/// Owns the phrase and action model lists; all edits go to these lists, not to the wrapper
	/// collections.
	/// </summary>
	private EditorData editorData;
	private Action closeAction;
	
	#endregion

	#region Caches
	
	/// <summary>
	/// Name for the category created when the pack has none at save time.
	/// </summary>
	private readonly string defaultCategoryName = ResourceExtensions.GetResource("_Common");
	/// <summary>
	/// Static and shared by every editor instance; `SelectedActionsCategory` indexes the outer
	/// list, and `CategoryHotkey` picks an entry by its position in the inner list, not by the
	/// number passed to the constructor.
	/// </summary>
	private static readonly ObservableCollection<ObservableCollection<ActionTypeViewModel>> actionCategories = new ObservableCollection<ObservableCollection<ActionTypeViewModel>>
	{
		new ObservableCollection<ActionTypeViewModel>
		{
			new ActionTypeViewModel(ActionType.DelayEvent, 1),
			new ActionTypeViewModel(ActionType.KeyPress, 2),
			new ActionTypeViewModel(ActionType.MouseClick, 3),
			new ActionTypeViewModel(ActionType.MoveMouse, 4),
			new ActionTypeViewModel(ActionType.ScrollTop, 5),
			new ActionTypeViewModel(ActionType.PressKeyDown, 6),
			new ActionTypeViewModel(ActionType.PressKeyUp, 7),
			new ActionTypeViewModel(ActionType.DragMouse, 8),
			new ActionTypeViewModel(ActionType.DropMouse, 9),
			new ActionTypeViewModel(ActionType.LetterSound, 0),
			new ActionTypeViewModel(ActionType.VariableWriteString, -1)
		},
		new ObservableCollection<ActionTypeViewModel>
		{
			new ActionTypeViewModel(ActionType.LaunchNote, 1),
			new ActionTypeViewModel(ActionType.WriteString, 2),
			new ActionTypeViewModel(ActionType.LaunchExplorer, 3),
			new ActionTypeViewModel(ActionType.MouseClickSpecial, 4),
			new ActionTypeViewModel(ActionType.ProcessHide, 5),
			new ActionTypeViewModel(ActionType.ShowDesktop, 6),
			new ActionTypeViewModel(ActionType.RunProgram, 7),
			new ActionTypeViewModel(ActionType.ShowNotification, 8)
		},
		new ObservableCollection<ActionTypeViewModel>
		{
			new ActionTypeViewModel(ActionType.IfElse, 1),
			new ActionTypeViewModel(ActionType.GoToCommand, 2),
			new ActionTypeViewModel(ActionType.ExitCommand, 3),
			new ActionTypeViewModel(ActionType.CancelRecording, 4),
			new ActionTypeViewModel(ActionType.ClearAllPhrases, 5),
			new ActionTypeViewModel(ActionType.OpenActionsCategory, 6),
			new ActionTypeViewModel(ActionType.DisableSounds, 7)
		},
		new ObservableCollection<ActionTypeViewModel>
		{
			new ActionTypeViewModel(ActionType.FocusElement, 1),
			new ActionTypeViewModel(ActionType.ClickElement, 2),
			new ActionTypeViewModel(ActionType.OpenPage, 3),
			new ActionTypeViewModel(ActionType.ScrollElement, 4),
			new ActionTypeViewModel(ActionType.ScrollElementBack, 5),
			new ActionTypeViewModel(ActionType.InvokePattern, 6),
			new ActionTypeViewModel(ActionType.PressButton, 7)
		},
		new ObservableCollection<ActionTypeViewModel>
		{
			new ActionTypeViewModel(ActionType.ClearCellValue, 1),
			new ActionTypeViewModel(ActionType.ClickCell, 2),
			new ActionTypeViewModel(ActionType.ExecuteMachineLearning, 3),
			new ActionTypeViewModel(ActionType.WriteStringWithVariables, 4),
			new ActionTypeViewModel(ActionType.LearnNeuralNetwork, 5),
			new ActionTypeViewModel(ActionType.SearchTable, 6),
			new ActionTypeViewModel(ActionType.WriteCellValue, 7),
			new ActionTypeViewModel(ActionType.WriteDataTable, 8),
			new ActionTypeViewModel(ActionType.ReadDataTable, 9)
		}
	};
	/// <summary>
	/// Types offered as ready-made actions; `AddPredefinedAction` puts a helper action in front of
	/// some of them.
	/// </summary>
	private static readonly ObservableCollection<ActionTypeViewModel> predefinedActions = new ObservableCollection<ActionTypeViewModel>
	{
		new ActionTypeViewModel(ActionType.LaunchNote, 0),
		new ActionTypeViewModel(ActionType.WriteString, 0),
		new ActionTypeViewModel(ActionType.LaunchExplorer, 0),
		new ActionTypeViewModel(ActionType.ProcessHide, 0),
		new ActionTypeViewModel(ActionType.ExitCommand, 0),
		new ActionTypeViewModel(ActionType.FocusElement, 0),
		new ActionTypeViewModel(ActionType.ScrollElementBack, 0),
		new ActionTypeViewModel(ActionType.ScrollElement, 0),
		new ActionTypeViewModel(ActionType.ShowDesktop, 0),
		new ActionTypeViewModel(ActionType.PressButton, 0),
		new ActionTypeViewModel(ActionType.ClearCellValue, 0),
		new ActionTypeViewModel(ActionType.ExecuteMachineLearning, 0),
		new ActionTypeViewModel(ActionType.WriteStringWithVariables, 0),
		new ActionTypeViewModel(ActionType.ClickCell, 0),
		new ActionTypeViewModel(ActionType.WriteDataTable, 0)
	};
	#endregion
	
	#region Phrases
	
	public ModelToViewModelCollection<ItemModel, ListItemViewModel> Phrases { get { return phrases; } }
	
	public ModelToViewModelCollection<CommandAction, ActionItemViewModel> Actions { get { return actions; } }
	private readonly ModelToViewModelCollection<CommandAction, ActionItemViewModel> actions;
	
	#region Commands
	
	public ICommand RunCommand { get { return runCommand; } }
	private readonly ICommand runCommand;
	/// <summary>
	/// Run is only enabled when there is at least one action.
	/// </summary>
	public bool CanRunAction()
	{
		return Actions.Count > 0;
	}

	private void Run()
	{
		// `ShowDialog` blocks until the dialog closes, so the actions start only after it.
		new RecordingDialog(TimeSpan.FromSeconds(2)).ShowDialog();
		// Runs on the thread pool so the UI stays responsive while actions execute.
		Task.Run(RunInBackground);
	}

	private void RunInBackground()
	{
		ExecuteActions();
	}

	private void ExecuteActions()
	{
		ActiveProcessInfo.Refresh();
		
		// The actions are run from an array of models taken at this point, on the UI thread that
		// owns the bound collection.
		CommandAction[] actionModels = null;
		// Without taking this snapshot, the background thread would be reading a collection the UI
		// can change.
		AppEnvironment.RunOnUiThread(() => actionModels = Actions.Select(action => action.Model).ToArray());
		
		RecordingSession session = AppBootstrap.DiagnosticsLogger.CreateRecordingSession();
		session.SetStatus(RecordingStatus.LaunchedManually);
		
		commandRunner.ExecuteCommands(actionModels, session);
	}
	
	public ICommand AddItemCommand { get { return addItemCommand; } }
	private readonly ICommand addItemCommand;
	
	public ICommand AddPredefinedItemCommand { get { return addPredefinedItemCommand; } }
	private readonly ICommand addPredefinedItemCommand;
	#endregion
	#endregion

	public CommandEditorViewModel(EditorData state, Pack currentPack, Action onClose, CommandIndex fastSearchService, CommandRegistry failedPhrasesStorage, ICommandRunner actionsInvoker, AutoCompleteBehavior intellisense, Logger logger)
	{
		// Called before any action view model is built by the `actions` wrapper below.
		ActionItemViewModel.InitializeLookups();

		closeAction = onClose;
		editorData = state;
		commandRunner = actionsInvoker;
		pack = currentPack;
		autoComplete = intellisense;
		log = logger;
		commandIndex = fastSearchService;
		commandRegistry = failedPhrasesStorage;
		
		phrases = new ModelToViewModelCollection<ItemModel, ListItemViewModel>(editorData.Phrases, CreatePhraseViewModel);
		actions = new ModelToViewModelCollection<CommandAction, ActionItemViewModel>(editorData.Actions, CreateActionViewModel);
		// Failed phrases come from `commandRegistry`, not from `editorData`.
		failedPhrases = new ModelToViewModelCollection<FailedPhraseModel, PhraseViewModel>(commandRegistry.Phrases, CreateFailedPhraseViewModel);
		addItemCommand = new RelayCommand<ActionType>(AddAction);
		addPredefinedItemCommand = new RelayCommand<ActionType>(AddPredefinedAction);
		hideCommand = new RelayCommand(Close);
		// `Save` and `Run` are gated by `CanSave` and `CanRunAction`.
		saveCommand = new RelayCommand(Save, CanSave);
		openActionsCategoryCommand = new RelayCommand<string>(OpenActionsCategory);
		categoryHotkeyCommand = new RelayCommand<string>(CategoryHotkey);
		runCommand = new RelayCommand(Run, CanRunAction);

		// The provider lets autocomplete offer placeholder phrases of the command being edited.
		autoComplete.AddVariableProvider(GetVariables);
	}
	
	#region ModelToViewModelCollection creator 

	private ActionItemViewModel CreateActionViewModel(CommandAction model)
	{
		// Passing `RemoveAction` and `DropAction` lets each row ask the editor to remove or
		// reorder it.
		return new ActionItemViewModel(model, RemoveAction, DropAction);
	}
	private ListItemViewModel CreatePhraseViewModel(ItemModel model)
	{
		return new ListItemViewModel(model, RemovePhrase, CompletePhrase, OnPhraseChanged, DropPhrase);
	}
	private PhraseViewModel CreateFailedPhraseViewModel(FailedPhraseModel model)
	{
		return new PhraseViewModel(model, commandRegistry, AddFailedPhrase);
	}
	#endregion
	
	#region ViewModelBase 

	public override void CleanUp()
	{
		// Unregisters the provider added in the constructor; `Close` calls this, so it runs after
		// both save and hide.
		autoComplete.RemoveVariableProvider(GetVariables);
		base.CleanUp();
	}
	
	#endregion
	
	#region IntellisenseSource 

	private IEnumerable<IVariable> GetVariables()
	{
		// Lazily yields one variable for each non-blank phrase that contains a placeholder,
		// re-evaluated each time the provider is enumerated.
		foreach (StaticVariable newVariable in Phrases
			.Select(tp => tp.Value)
			.Where(phrase => !string.IsNullOrWhiteSpace(phrase) && PatternHelper.ContainsPlaceholder(phrase))
			.Select(phrase => new StaticVariable(phrase, null, ResourceExtensions.GetResource("_CurrentCommand"))))
		{
			yield return newVariable;
		}
	}

	#endregion

	#region Actions & Tips

	public static ObservableCollection<ObservableCollection<ActionTypeViewModel>> ActionCategories { get { return actionCategories; } }
	public static ObservableCollection<ActionTypeViewModel> PredefinedActions { get { return predefinedActions; } }
	
	#region Actions
	
	/// <summary>
	/// Inserts at the cursor, closes the category panel by setting -1, then recomputes indents.
	/// </summary>
	private void AddAction(ActionType type)
	{
		InsertAction(type);
		SelectedActionsCategory = -1;
		
		RefreshIndents();
	}
	
	private void AddPredefinedAction(ActionType type)
	{
		// Some predefined types get a helper action first. Because `InsertAction` advances the
		// cursor, the helper lands before the chosen action: `WriteString` yields `KeyPress`, then
		// `WriteString`. Types not listed are inserted alone.
		switch (type)
		{
			case ActionType.WriteString:
				InsertAction(ActionType.KeyPress);
				break;
			case ActionType.FocusElement:
			case ActionType.ScrollElementBack:
			case ActionType.ScrollElement:
				InsertAction(ActionType.DelayEvent);
				break;
			case ActionType.ClickCell:
			case ActionType.WriteStringWithVariables:
			case ActionType.ExecuteMachineLearning:
			case ActionType.WriteDataTable:
				InsertAction(ActionType.MouseClick);
				break;
		}

		InsertAction(type);
		
		RefreshIndents();
	}
	
	private void InsertAction(ActionType type, string[] parameters = null)
	{
		// Clamps the cursor to 0..Count. With 3 actions and a cursor of 5, the action is appended
		// at 3 and the cursor becomes 4.
		if (SelectedCommand < 0)
			SelectedCommand = 0;
		else if (SelectedCommand > Actions.Count)
			SelectedCommand = Actions.Count;

		// Without explicit parameters, the type's default parameters are used.
		parameters = parameters ?? ActionDefinitions.GetDefaultParameters(type);

		editorData.Actions.Insert(SelectedCommand, new CommandAction(type, parameters));

		// Advancing the cursor makes consecutive inserts keep their order, which is what the load
		// methods rely on when copying actions.
		SelectedCommand++;
	}
	
	public void RemoveAction(ActionItemViewModel action)
	{
		// Matches by reference to the model; an action not in the list is ignored. The cursor is
		// not adjusted here, because `InsertAction` clamps it later.
		int index = editorData.Actions.IndexOf(ca => ca == action.Model);
		
		if (index < 0) 
			return;
		
		editorData.Actions.RemoveAt(index);
		
		RefreshIndents();
	}
	
	/// <summary>
	/// Selected action index
	/// </summary>
	private int SelectedCommand;
	
	public ICommand SaveCommand { get { return saveCommand; } }
	private readonly ICommand saveCommand;
	private bool CanSave()
	{
		// Saving needs at least one action and at least one phrase for which `NotVoid` holds.
		return Actions.Count > 0 && Phrases.Any(tp => tp.Value.NotVoid());
	}

	private void Save()
	{
		IxrelioCommand command = editedCommand;

		if (command == null)
		{
			command = new IxrelioCommand
			{
				IsEnabled = pack.IsEnabled,
				State = CommandState.New
			};
		}
		else
		{
			commandIndex.UnindexCommand(command);
		}

		// Saved phrases are trimmed, and blank entries, including the trailing placeholder row,
		// are dropped.
		List<String> phrases = Phrases
			.Where(tp => tp.Value.NotVoid())
			.Select(tp => tp.Value.Trim())
			.ToList();
		
		List<CommandAction> actions = editorData.Actions.ToList();

		// Phrases and actions are only replaced when something differs; a real change also turns a
		// `Starred` command into `Modified`.
		if (!phrases.SequenceEqual(command.Phrases) || !actions.SequenceEqual(command.Actions, CommandActionEqualityComparer.Instance))
		{
			command.Phrases = phrases;
			command.Actions = actions.ToObservableCollection();

			ActionDefinitions.ApplyDefaultParameters(actions);
			
			if (command.State == CommandState.Starred)
				command.State = CommandState.Modified;
		}

		commandIndex.IndexCommand(command);

		// Only a new command is added to a category; an edited command is already in one.
		if (editedCommand == null)
		{
			// Create new command and add to current category
			if (category == null)
			{
				// Without a category, the pack's last category is used, or a new default one is
				// created with `Order` equal to the current category count.
				category = pack.Categories.LastOrDefault();
				// Create new default category
				if (category == null)
				{
					category = new PackCategory
					{
						Name = defaultCategoryName,
						Order = pack.Categories.Count
					};
					pack.Categories.Add(category);
				}
			}
			category.Commands.Add(command);
			// Re-sorts the commands after the addition.
			category.Commands.Order();
		}
		
		Close();
	}
	
	public ICommand HideCommand { get { return hideCommand; } }
	private readonly ICommand hideCommand;
	
	private void Close()
	{
		CleanUp();
		// The close callback is optional.
		closeAction?.Invoke();
	}

	#endregion
	
	#region Hotkeys

	public ICommand OpenActionsCategoryCommand { get { return openActionsCategoryCommand; } }
	private readonly ICommand openActionsCategoryCommand;
	private void OpenActionsCategory(string categoryIndex)
	{
		// Text that is not a number gives -1, which closes the category panel.
		int a = int.TryParse(categoryIndex, out int value) ? value : -1;
		
		SelectedActionsCategory = a;
	}
	
	public ICommand CategoryHotkeyCommand { get { return categoryHotkeyCommand; } }
	private readonly ICommand categoryHotkeyCommand;
	
	private void CategoryHotkey(string digit)
	{
		int index = int.TryParse(digit, out int value) ? value : -1;
		
		// With no category open, digits 1 to 5 open categories 0 to 4; digit 0 gives -1 and closes
		// the panel.
		if (SelectedCategoryActions == null)
		{
			if (index <= 5)
				SelectedActionsCategory = index - 1;
		}
		else
		{
			// With a category open, digits are 1-based positions and 0 means the tenth entry. In
			// the first category, digit 0 picks `LetterSound`; only the first ten entries can be
			// reached this way, and a digit past the list length is ignored.
			index = index == 0 ? 10 : index;
			
			if (SelectedCategoryActions.Count >= index)
			{
				ActionTypeViewModel item = SelectedCategoryActions[index - 1];
				InsertAction(item.Value);
				SelectedActionsCategory = -1;
				RefreshIndents();
			}
		}
	}
	
	#endregion
	
	#region Category
	
	/// <summary>
	/// -1 means no category panel is open.
	/// </summary>
	private int selectedActionsCategory = -1;
	public int SelectedActionsCategory
	{
		get { return selectedActionsCategory; }
		set
		{
			if (selectedActionsCategory == value)
				return;
			
			// Briefly resetting to -1 and raising visibility makes the view see the panel hide
			// before it shows the new category.
			selectedActionsCategory = -1;
			RaisePropertyChangedExplicit("IsActionsCategoryVisible");
			
			selectedActionsCategory = value;
			RaisePropertyChanged("SelectedActionsCategory");
			
			// Keeps `SelectedCategoryActions` in step with the index; null when closed.
			SelectedCategoryActions = selectedActionsCategory == -1 ? null : ActionCategories[selectedActionsCategory];
			RaisePropertyChangedExplicit("SelectedCategoryActions");
			RaisePropertyChangedExplicit("IsActionsCategoryVisible");
		}
	}
	
	private ObservableCollection<ActionTypeViewModel> selectedCategoryActions;
	public ObservableCollection<ActionTypeViewModel> SelectedCategoryActions
	{
		get { return selectedCategoryActions; }
		// Raises no notification; the `SelectedActionsCategory` setter raises it after assigning.
		private set { selectedCategoryActions = value; }
	}
	
	public bool IsActionsCategoryVisible
	{
		get { return SelectedActionsCategory != -1; }
		set
		{
			// Setting true changes nothing but the notification; only false closes the panel.
			if (!value)
				SelectedActionsCategory = -1;
			
			RaisePropertyChanged("IsActionsCategoryVisible");
		}
	}
	
	private ActionGroupViewModel actionWiki;
	public ActionGroupViewModel ActionWiki
	{
		get { return actionWiki; }
		set
		{
			actionWiki = value;
			RaisePropertyChanged("ActionWiki");
		}
	}
	
	#endregion
	
	#endregion

	#region Phrase
	
	private readonly ModelToViewModelCollection<ItemModel, ListItemViewModel> phrases;
	
	private void AddPhrase(string phrase, FocusType focus = FocusType.None)
	{
		// `Order` is taken from the current count, and the state is `New` for a blank value and
		// `Success` otherwise.
		ItemModel tp = new ItemModel
		{
			Value = phrase,
			Order = Phrases.Count,
			State = string.IsNullOrWhiteSpace(phrase) ? ItemState.New : ItemState.Success,
			IsFocused = focus
		};
		
		// New or Empty
		if (Phrases.Count == 0 || Phrases[Phrases.Count - 1].Value.NotVoid())
		{
			editorData.Phrases.Add(tp);
		}
		// Not Empty
		else
		{
			editorData.Phrases.Insert(Phrases.Count - 1, tp);
			editorData.Phrases.Order();
		}
	}
	
	#region Model Commands
	
	public void LoadCommand(IIxrelioCommand command, PackCategory packCategory)
	{
		// Null `editedCommand` makes `Save` create a new command in `packCategory` from what is
		// loaded here, leaving the source command untouched.
		editedCommand = null;
		category = packCategory;
		
		// Phrases
		editorData.Phrases.Clear();
		
		foreach (String phrase in command.Phrases)
			AddPhrase(phrase);
		
		// Empty
		if (Phrases.Count < MaxPhrases)
			AddPhrase("", FocusType.Pattern);
		
		// Actions
		editorData.Actions.Clear();

		// Actions are rebuilt through `InsertAction` as new models with copied parameter arrays;
		// after the clear, the cursor clamps to 0 and order is kept.
		foreach (CommandAction action in command.Actions)
			InsertAction(action.Type, action.Parameters.ToArray());
		
		RefreshIndents();
	}

	public void LoadEditableCommand(IxrelioCommand command)
	{
		// `Save` will update this very command, with `category` left null.
		editedCommand = command;
		category = null;
		
		// Phrases
		editorData.Phrases.Clear();
		foreach (String phrase in editedCommand.Phrases)
			AddPhrase(phrase);

		// Empty
		if (Phrases.Count < MaxPhrases)
			AddPhrase("", FocusType.Pattern);
		
		// Actions
		editorData.Actions.Clear();
		foreach (CommandAction action in editedCommand.Actions)
			InsertAction(action.Type, action.Parameters);

		RefreshIndents();
	}
	
	/// <summary>
	/// Start new command with empty phrases and actions in category
	/// </summary>
	/// <param name="packCategory"></param>
	public void StartNewCommand(PackCategory packCategory)
	{
		// Leaves one blank focused phrase and no actions.
		editedCommand = null;
		category = packCategory;
		
		editorData.Actions.Clear();
		
		// Phrases
		editorData.Phrases.Clear();
		
		// Empty
		AddPhrase("", FocusType.Pattern);
	}

	/// <summary>
	/// Edit selected command phrases and actions 
	/// </summary>
	/// <param name="command"></param>
	/// <param name="packCategory"></param>
	public void SetCommandContext(IxrelioCommand command, PackCategory packCategory)
	{
		// Only sets the save target; phrases and actions already in `editorData` are kept as they
		// are.
		editedCommand = command;
		category = packCategory;
		
		RefreshIndents();
	}
	
	#endregion

	#region Commands

	public void RemovePhrase(ListItemViewModel phrase)
	{
		// A blank phrase is only removed when it is not the trailing row: the sole row is kept,
		// and for the trailing blank, focus moves to the previous phrase.
		if (string.IsNullOrWhiteSpace(phrase.Value))
		{
			// First Phrase and focused
			if (Phrases.Count <= 1)
				return;
			
			// Last phrase
			if (Phrases.Last() == phrase)
			{
				Phrases[Phrases.Count - 2].IsFocused = FocusType.End;
				return;
			}
		}
		
		int index = Phrases.IndexOf(phrase);
		bool focused = index == 0;
		
		editorData.Phrases.Remove(phrase.Model);
		
		editorData.Phrases.Order();

		if (Phrases.Count > 0)
		{
			ListItemViewModel last = Phrases.Last();
			
			// Add empty phrase
			if (last.State != ItemState.New)
			{
				AddPhrase("", focused ? FocusType.Begin : 0);
			}
			// Focus last phrase
			else if (focused)
			{
				last.IsFocused = FocusType.End;
			}
			// Focus previous phrase
			else
			{
				Phrases[index - 1].IsFocused = FocusType.End;
			}
		}
		
		// Find and mark phrase as error
		OnPhraseChanged(phrase);
	}
	
	public void CompletePhrase(ListItemViewModel phrase)
	{
		int index = Phrases.IndexOf(phrase);
		
		// Focus next phrase
		if (index < Phrases.Count - 1)
		{
			// Moves focus to the next row, if any, at its start.
			Phrases[index + 1].IsFocused = FocusType.Begin;
		}

		if (phrase.Value.NotVoid())
		{
			phrase.State = ItemState.Success;
		}

		ValidatePhrases();
	}
	
	public void OnPhraseChanged(ListItemViewModel phrase)
	{
		// Validates first, then appends a blank row when the last row just became non-blank and
		// fewer than 50 phrases exist, so one empty row always trails.
		ValidatePhrases();
		
		// Sayed and empty phrase
		if (phrase.Value.NotVoid() && Phrases.Count > 0 && Phrases.Last() == phrase && Phrases.Count < MaxPhrases)
		{
			AddPhrase("", FocusType.None);
		}
	}
	
	public void DropPhrase(FrameworkElement element, DragEventArgs e)
	{
		ListItemViewModel target = (ListItemViewModel)element.DataContext;
		
		if (target == null)
		{
			return;
		}
		
		ListItemViewModel dragged = (ListItemViewModel)e.Data.GetData(typeof(ListItemViewModel));
		
		if (dragged == null)
		{
			return;
		}
		
		// Move
		e.Effects = DragDropEffects.Move;

		if (target == dragged) return;

		// View-model indices are used to move the models, which relies on the two lists matching
		// in order.
		editorData.Phrases.Move(Phrases.IndexOf(dragged), Phrases.IndexOf(target));
		// Reorder Positions
		editorData.Phrases.Order();
	}
	
	public void DropAction(FrameworkElement element, DragEventArgs e)
	{
		ActionItemViewModel target = (ActionItemViewModel)element.DataContext;

		if (target == null)
		{
			return;
		}

		ActionItemViewModel dragged = (ActionItemViewModel)e.Data.GetData(typeof(ActionItemViewModel));

		if (dragged == null)
		{
			return;
		}

		e.Effects = DragDropEffects.Move;

		if (target == dragged)
			return;
		
		// The cursor follows the drop. Dragging index 4 onto index 1 moves it to 1 and sets the
		// cursor to 2, so the next insert follows the moved action.
		SelectedCommand = Actions.IndexOf(target);
		
		editorData.Actions.Move(Actions.IndexOf(dragged), SelectedCommand);

		SelectedCommand++;
		
		RefreshIndents();
	}
	
	public void RefreshIndents()
	{
		// The running value is passed by ref through every action in order, so each indent depends
		// on those before it; negative results are clamped to 0.
		double doubleReference = 0;
		
		foreach (ActionItemViewModel action in Actions)
		{
			double indent = ActionDefinitions.AdjustIndent(action.Type, ref doubleReference);
			action.Indent = new Thickness(indent < 0 ? 0 : indent, 0, 0, 0);
		}
	}

	#endregion
	
	#region Updaters

	internal bool TryFocusPhrase(string phrase)
	{
		foreach (ListItemViewModel tp in Phrases)
		{
			// Found
			if (string.Equals(tp.Value, phrase, StringComparison.OrdinalIgnoreCase))
			{
				AppEnvironment.RunOnUiThread(() => { tp.State = ItemState.Sayed; }, DispatcherPriority.Normal);
				
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Check duplicates on phrase state change
	/// </summary>
	internal void ValidatePhrases()
	{
		#region Update All Phrases State
		// Update phrase state
		foreach (ListItemViewModel phrase in Phrases.Where(tp => tp.State == ItemState.Duplicate))
		{
			// Only `Duplicate` marks are reset here, so a duplicate that no longer applies clears
			// on the next pass.
			phrase.State = ItemState.Success;
		}

		// Blank rows take part in no check.
		ListItemViewModel[] predefined = Phrases.Where(tp => !string.IsNullOrWhiteSpace(tp.Value)).ToArray();
		// Total variation count; the variation comparison below is skipped once it reaches 2000.
		int predefinedPhrases = predefined.Sum(tp => tp.Variations.Length);
		
		#endregion

		foreach (ListItemViewModel phrase in predefined)
		{
			#region DuplicatePredefined
			
			// Dynamic variable
			if (phrase.Value.Contains("{") && phrase.Value.Contains("}") && !PatternHelper.ContainsPlaceholder(phrase.Value))
			{
				phrase.State = ItemState.Error;
				phrase.Model.Reason = ResourceExtensions.GetResource("_CommandEditor_PhraseVariableNameError");

				continue;
			}

			#region User cmd

			// Exact lookup on the lowercased phrase, ignoring the command being edited.
			IxrelioCommand[] existingCommands = commandIndex.GetCommandsByPhrase(phrase.Value.ToLower())?.Where(IsOtherCommand).ToArray();

			// With no exact hit, pattern matches are tried, leaving out commands whose first
			// action is a condition action.
			if (existingCommands == null || existingCommands.Length == 0)
			{
				// Not found by phrase - check phrase matches
				existingCommands = commandIndex.GetPhraseMatches(phrase.Value.ToLower())
					?.Where(IsOtherCommandMatch)
					.Where(match => !ActionDefinitions.IsConditionAction(match.Command.Actions[0].Type))
					.Select(match => match.Command)
					.ToArray();
			}

			// A null result skips all further checks for this phrase.
			if (existingCommands != null)
			{
				if (existingCommands.Length > 0)
				{
					// Another command already uses the phrase: the state is `Info`, with the first
					// such command's action parameters as the reason.
					phrase.Model.Reason = ResourceExtensions.GetResource("_CommandEditor_PhraseExists") + ": " + CommandExtensions.JoinParameters(existingCommands.First().Actions);
					phrase.State = ItemState.Info;
				}
				else
				{
					foreach (ListItemViewModel other in predefined.Where(tp => tp != phrase))
					{
						string s1 = phrase.Value.ToLower();
						string s2 = other.Value.ToLower();
						// Same Value
						if (string.Equals(s1, s2, StringComparison.Ordinal))
						{
							phrase.Model.Reason = ResourceExtensions.GetResource("_CommandEditor_DuplicateFounded");
							phrase.State = ItemState.Duplicate;
							continue;
						}

						// Intellisense
						if (predefinedPhrases < 2000 && phrase.Variations.Any(variation => other.Variations.Any(variation.Equals)))
						{
							phrase.Model.Reason = ResourceExtensions.GetResource("_CommandEditor_DuplicateTooltip") + Environment.NewLine + "\"" + phrase.Value + "\" = \"" + other.Value + "\"";
							phrase.State = ItemState.Duplicate;
						}
					}
				}
			}

			#endregion
			
			#endregion
		}
	}		
	
	#endregion 
	
	#region Check Duplicates
	
	private bool IsOtherCommand(IxrelioCommand command)
	{
		// `editedCommand` is null for a new command, so every indexed command counts as another
		// one.
		return !command.Equals(editedCommand);
	}

	private bool IsOtherCommandMatch(VariableCommandMatcher match)
	{
		return !match.Command.Equals(editedCommand);
	}

	#endregion
	
	#region SimpleModes

	public void AddActionFromRequest(ActionResponse request)
	{
		// Maps a request's action name to inserted actions; unknown names insert nothing. `new
		// Uri` needs an absolute URL, and only its path part, without the query, becomes the
		// parameter.
		if (request.Action == "CreatePage")
		{
			InsertAction(ActionType.ClearCellValue, new[] { request.URL });
		}
		else if (request.Action == "CreateFocus")
		{
			InsertAction(ActionType.MouseClick, new[] { new Uri(request.URL).AbsolutePath });
			InsertAction(ActionType.WriteStringWithVariables, new[] { request.Selector });
		}
		else if (request.Action == "CreateClick")
		{
			InsertAction(ActionType.MouseClick, new[] { new Uri(request.URL).AbsolutePath });
			InsertAction(ActionType.ExecuteMachineLearning, new[] { request.Selector });
		}
		else if (request.Action == "CreateUrl")
		{
			InsertAction(ActionType.MouseClick, new[] { new Uri(request.URL).AbsolutePath });
			InsertAction(ActionType.ClearCellValue, new[] { request.Response });
		}
	}

	#endregion
	
	#region Failed Phrases 
	
	public ModelToViewModelCollection<FailedPhraseModel, PhraseViewModel> FailedPhrases { get { return failedPhrases; } }
	private readonly ModelToViewModelCollection<FailedPhraseModel, PhraseViewModel> failedPhrases;
	
	private void AddFailedPhrase(string phrase)
	{
		// Called from a failed-phrase row; the phrase goes before the trailing blank row with
		// focus at its start.
		AddPhrase(phrase, FocusType.Begin);
	}
	#endregion
	#endregion
}
