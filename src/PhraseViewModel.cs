using System;
using System.Windows.Input;
using Jaldenex;

/// <summary>
/// One unrecognized phrase in the command editor. Adding it makes it a phrase of the edited
/// command; adding or removing it takes it off the registry's list.
/// </summary>
internal class PhraseViewModel : ModelViewModelBase<FailedPhraseModel>
{
    private readonly CommandRegistry registry;
    private readonly Action<string> addPhraseAction;

    public PhraseViewModel(FailedPhraseModel model, CommandRegistry registry, Action<string> addPhraseAction)
        : base(model)
    {
        this.registry = registry;
        this.addPhraseAction = addPhraseAction;
        AddCommand = new RelayCommand(Add);
        RemoveCommand = new RelayCommand(Remove);
    }

    public string Phrase => Model.Phrase;

    public ICommand AddCommand { get; }

    public ICommand RemoveCommand { get; }

    private void Add()
    {
        addPhraseAction(Model.Phrase);
        Remove();
    }

    private void Remove()
    {
        registry.Phrases.Remove(Model);
    }
}
