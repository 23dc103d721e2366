/*
 * Wraps one IxrelioCommand model for WPF binding. Editable properties write through to the model
 * and raise change notifications. Clipboard, import, export and remove commands act on the shared
 * clipboard with the model, while edit, create-similar, update and click call back to the owner.
 * Execute runs the command's actions on a background task after a recording dialog. State selects
 * the icon, margin and tooltip shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Interface;
using Ixrelio.Secure;
using Jaldenex;

class CommandViewModel : ModelViewModelBase<IxrelioCommand>
{
	/// <summary>
	/// Shared clipboard view model from AppBootstrap; every copy, cut, paste, remove, import and
	/// export delegates to it with Model.
	/// </summary>
	readonly ClipboardViewModel clipboard;
	/// <summary>
	/// The mode manager acts as the runner; Execute hands it the actions and a recording session.
	/// </summary>
	readonly ICommandRunner commandRunner;

	// command wrappers

	public Action<FrameworkElement, GiveFeedbackEventArgs> GiveFeedback { get; }
	public Action<FrameworkElement, MouseButtonEventArgs> StartDragDrop { get; }
	public Action<FrameworkElement, DragEventArgs> DragCommand { get; }
	public ICommand CopyCommand { get; }
	public ICommand CutCommand { get; }
	public ICommand PasteCommandCommand { get; }
	public ICommand PasteCategoryCommand { get; }
	public ICommand RemoveCommand { get; }
	public ICommand EditCommand { get; }
	public ICommand CreateSimilarCommand { get; }
	public ICommand ExportCommand { get; }
	public ICommand ImportCommand { get; }
	public ICommand ExecuteCommand { get; }
	public ICommand UpdateCommand { get; }
	public ICommand ClickCommand { get; }
	public SolidColorBrush Color { get; }

	public CommandViewModel(
		IxrelioCommand command,
		Action<CommandViewModel> editCommandAction,
		Action<CommandViewModel> createSimilarCommandAction,
		Action<CommandViewModel> updateCommandAction,
		Action<CommandViewModel> clickAction)
		: base(command)
	{
		clipboard = AppBootstrap.Clipboard;
		commandRunner = AppBootstrap.ModeManager;
		var dragDrop = AppBootstrap.DragDropController;
		GiveFeedback = DragDropHandlers.GiveFeedbackAction;
		StartDragDrop = DragDropHandlers.MouseDownAction;
		DragCommand = dragDrop.HandleCommandDrop;

		RemoveCommand = new RelayCommand(() => clipboard.DeleteCommand(Model));
		CopyCommand = new RelayCommand(() => clipboard.CopyCommand(Model));
		CutCommand = new RelayCommand(() => clipboard.CutCommand(Model));
		// Paste stays disabled until the clipboard reports a copied command. The same pattern applies
		// to the category paste below.
		PasteCommandCommand = new RelayCommand(() => clipboard.PasteCommandAfter(Model), () => clipboard.IsCommandCopied);
		PasteCategoryCommand = new RelayCommand(() => clipboard.PasteCategoryAfterCommand(Model), () => clipboard.IsPackCategoryCopied);
		EditCommand = new RelayCommand(() => editCommandAction(this));
		CreateSimilarCommand = new RelayCommand(() => createSimilarCommandAction(this));
		ExportCommand = new RelayCommand(Export);
		ImportCommand = new RelayCommand(Import);
		ExecuteCommand = new RelayCommand(Execute);
		UpdateCommand = new RelayCommand(() => updateCommandAction(this), () => State == CommandState.UpdateAvailable);
		ClickCommand = new RelayCommand(() => clickAction(this));

		// Colour is chosen randomly once per instance in the constructor, so a rebuilt view model
		// can show a different colour.
		Color = BrushUtil.GetRandomBrush(200, false);
	}

	void Export() => clipboard.ExportCommand(Model);

	void Import() => clipboard.ImportCommandAfter(Model);

	void Execute()
	{
		var view = new RecordingDialog(TimeSpan.FromSeconds(2));

		// ShowDialog blocks, so the actions start only after this two-second dialog closes.
		view.ShowDialog();

		ActiveProcessInfo.Refresh();
		// A fresh session marked as launched manually is created for each run.
		var session = AppBootstrap.DiagnosticsLogger.CreateRecordingSession();
		session.SetStatus(RecordingStatus.LaunchedManually);
		// Actions.ToArray runs inside the task on a pool thread, and the returned task is not
		// awaited, so Execute returns at once.
		Task.Run(() => commandRunner.ExecuteCommands(Actions.ToArray(), session));
	}

	public System.Guid ID => Model.ID;
	public int Order
	{
		get => Model.Order; set
		{
			Model.Order = value;
			RaisePropertyChanged(nameof(Order));
		}
	}

	public ObservableCollection<CommandAction> Actions
	{
		get => Model.Actions;
		set
		{
			Model.Actions = value;
			RaisePropertyChanged(nameof(Actions));
		}
	}

	public List<string> Phrases
	{
		get => Model.Phrases;
		set
		{
			Model.Phrases = value;
			// AllPhrases and FirstPhrases are computed from Phrases, so they are raised too.
			RaisePropertyChanged(new[] { nameof(Phrases), nameof(AllPhrases), nameof(FirstPhrases), });
		}
	}

	/// <summary>
	/// Recomputed on each read: each phrase pairs with at most 100 expansions after the first; a
	/// phrase with 150 expansions gets the 2nd through 101st.
	/// </summary>
	public IEnumerable<Tuple<string, IEnumerable<string>>> AllPhrases => Phrases.Select(p => Tuple.Create(p, WordVariationStore.ExpandWordVariations(p).Skip(1).Take(100)));
	/// <summary>
	/// First words of all phrases, flattened in order and cut to 10 overall; three phrases giving 4
	/// words each yield 4, 4 and 2.
	/// </summary>
	public List<string> FirstPhrases => Phrases.SelectMany(p => PhraseSource.GetFirstWords(p)).Take(10).ToList();

	public CommandState State
	{
		get => Model.State;
		set
		{
			Model.State = value;
			RaisePropertyChanged(nameof(State));
		}
	}

	/// <summary>
	/// Both are set only by the StateShape getter, so they are current only after StateShape has
	/// been read.
	/// </summary>
	public Thickness StateShapeMargin { get; private set; }
	public object StateTooltip { get; private set; }

	public Geometry StateShape
	{
		get
		{
			string shapeResource;

			object stateTooltip = null;
			var shapeMargin = new Thickness(2);

			switch (State)
			{
				case CommandState.UpdateAvailable:
					shapeResource = "svg_Download";
					shapeMargin = new Thickness(0);

					// Without a server command the update state shows the icon with no tooltip.
					if (Model.ServerCommand != null)
					{
						stateTooltip = new TextBlock()
						{
							Inlines = 
							{
								new Run(ResourceExtensions.GetResource("_CommandState_UpdateAvailable") + ":"),
								new LineBreak(),
								new Run("  "), new PhrasesTextBlock() { Phrases = Model.ServerCommand.Phrases },
								new LineBreak(),
								new Run("  "), new CommandActionTextBlock() { Actions = Model.ServerCommand.Actions },
							}
						};
					}

					break;
				case CommandState.Created:
					shapeResource = "svg_Star";
					shapeMargin = new Thickness(1);
					stateTooltip = ResourceExtensions.GetResource("_CommandState_CreatedByUser");
					break;

				case CommandState.Modified:
					shapeResource = "svg_Square";
					stateTooltip = ResourceExtensions.GetResource("_CommandState_ModifiedByUser");
					break;

				case CommandState.RemovedOnServer:
					shapeResource = "svg_Close";
					stateTooltip = ResourceExtensions.GetResource("_CommandState_RemovedOnServer");
					break;

				default:
					shapeResource = "svg_Circle";
					break;
			}

			// Storing margin and tooltip here and raising their changes lets bindings refresh them
			// whenever StateShape is re-evaluated.
			StateShapeMargin = shapeMargin;
			StateTooltip = stateTooltip;

			RaisePropertyChanged(new[] { nameof(StateShapeMargin), nameof(StateTooltip) });
			return ResourceExtensions.GetResource<Geometry>(shapeResource);
		}
	}

	public void RefreshDerivedProperties()
	{
		// Raising StateShape makes bindings re-read it, which in turn refreshes StateShapeMargin
		// and StateTooltip.
		RaisePropertyChanged(new [] { nameof(Phrases), nameof(AllPhrases), nameof(FirstPhrases), nameof(Actions), nameof(State), nameof(StateShape)});
	}
}
