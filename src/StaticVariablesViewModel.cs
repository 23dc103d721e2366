/*
 * Manages the editable rows of key/value variables, wrapping each StaticVariable in a
 * StaticVariableViewModel. Each row gets callbacks for removing itself and moving keyboard focus
 * to a neighbouring key or value, or to the last key. CheckViewWhetherEmpty runs after loading,
 * after removal and before moving forward, and leaves exactly one row whose key and value are both
 * void: it adds one if none exist and removes the extras if several do.
 */
using Ixrelio.Common.Model;
using Jaldenex;
using Jaldenex.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

internal class StaticVariablesViewModel : ViewModelBase
{
    readonly ModelToViewModelCollection<StaticVariable, StaticVariableViewModel> variableViewModels;
    ObservableCollection<StaticVariable> source;


    public ModelToViewModelCollection<StaticVariable, StaticVariableViewModel> VariableViewModels
    {
        get { return variableViewModels; }
    }

    public void SetVariables(ObservableCollection<StaticVariable> newSourceCollection)
    {
        // Same instance means nothing to rewire, and skips re-adding or trimming blank rows. The
        // first call always runs, even with a null collection.
        if (source != null && source == newSourceCollection)
            return;

        // A null collection is replaced with an empty one, which then gets its single blank row
        // from CheckViewWhetherEmpty.
        source = newSourceCollection ?? new ObservableCollection<StaticVariable>();
        VariableViewModels.ReplaceSourceCollection(source);
        CheckViewWhetherEmpty();
    }

    public StaticVariablesViewModel()
    {
        // Starts on an empty placeholder collection; SetVariables later changes the source through
        // ReplaceSourceCollection.
        this.variableViewModels = new ModelToViewModelCollection<StaticVariable, StaticVariableViewModel>(
                           new ObservableCollection<StaticVariable>(),
                           newViewModelFunc: (model) =>
                           {
                               return new StaticVariableViewModel(model,
                                                    removeAction: RemoveKeyValue,
                                                    selectPrevKeyAction: MoveToPreviousKey,
                                                    selectPrevValueAction: MoveToPreviousValue,
                                                    selectNextKeyAction: MoveToNextKey,
                                                    selectNextValueAction: MoveToNextValue,
                                                    selectLastKeyCommand: MoveToLastKey);
                           });
    }

    void CheckViewWhetherEmpty()
    {
        // ToArray takes a snapshot, so removing rows from source in the loop below does not change
        // the list being walked.
        var emptyItems = source.Where(x => x.Key.IsVoid() && x.Value.IsVoid()).ToArray();
        if (emptyItems.Length == 0)
            source.Add(new StaticVariable("", ""));

        // For blank rows A, B and C, A and B are removed and C is kept. Keyboard focus then goes
        // to the first row view model whose IsRemoveVisible is false, which is not looked up by C.
        if (emptyItems.Length > 1)
            for (int i = 0; i < emptyItems.Length; i++)
            {
                if (i == emptyItems.Length - 1)
                {
                    var emptyVm = VariableViewModels.FirstOrDefault(x => !x.IsRemoveVisible);
                    if (!(emptyVm is null))
                        emptyVm.IsKeyFocused = FocusType.Keyboard;
                }
                else
                    source.Remove(emptyItems[i]);
            }
    }

    void RemoveKeyValue(StaticVariableViewModel remover)
    {
        // Recheck right after removing, so deleting the only blank row adds a new one.
        source.Remove(remover.Model);
        CheckViewWhetherEmpty();
    }
    void MoveToPreviousKey(StaticVariableViewModel mover)
    {
        var index = VariableViewModels.IndexOf(mover);
        // The first row has no row above it, so the focus stays where it is.
        if (index > 0)
            VariableViewModels[index - 1].IsKeyFocused = FocusType.Keyboard;
    }
    void MoveToPreviousValue(StaticVariableViewModel mover)
    {
        var index = VariableViewModels.IndexOf(mover);
        if (index > 0)
            VariableViewModels[index - 1].IsValueFocused = FocusType.Keyboard;
    }
    void MoveToNextKey(StaticVariableViewModel mover)
    {
        var index = VariableViewModels.IndexOf(mover);
        // The last row has no row below it, so nothing moves.
        if (index < VariableViewModels.Count - 1)
            VariableViewModels[index + 1].IsKeyFocused = FocusType.Keyboard;
    }
    void MoveToNextValue(StaticVariableViewModel mover)
    {
        // A blank row may be added first, so the index check below can find a row after the
        // current one.
        CheckViewWhetherEmpty();
        var index = VariableViewModels.IndexOf(mover);
        if (index < VariableViewModels.Count - 1)
            VariableViewModels[index + 1].IsValueFocused = FocusType.Keyboard;
    }
    async void MoveToLastKey(StaticVariableViewModel mover)
    {
        CheckViewWhetherEmpty();
        // The count is read only after this 10 ms wait, so the row that gets focus is the last one
        // that exists once the wait is over.
        await Task.Delay(10);
        var count = VariableViewModels.Count;
        // Guards an empty list before indexing count - 1.
        if (count > 0)
            VariableViewModels[count - 1].IsKeyFocused = FocusType.Keyboard;
    }

}
