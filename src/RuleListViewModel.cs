/*
 * Keeps a list of word/replacement rules in step with one view model per rule. It keeps exactly
 * one blank rule in the list, and moves keyboard focus between rows. Each view model gets
 * callbacks for removal and for moving focus. These find the row's index in the view model
 * collection and force focus on the previous, next or last row. SetRules swaps the source
 * collection, and SetupFocus restores the single-blank-rule rule after each change.
 */
using Ixrelio.Common.Model;
using Jaldenex;
using Jaldenex.WPF.Controls;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;


class RuleListViewModel : ViewModelBase {

    readonly ModelToViewModelCollection<Rule, WordReplacementViewModel> _ruleViewModels;
    /// <summary>
    /// Never null after SetRules, because a null argument is replaced by an empty collection.
    /// </summary>
    ObservableCollection<Rule> _rules;

    public ModelToViewModelCollection<Rule, WordReplacementViewModel> RuleViewModels => _ruleViewModels;


    public void SetRules(ObservableCollection<Rule> rules) {
        // Passing the same instance again skips the replacement and the blank-rule setup.
        if (_rules == rules) {
            return;
        }

        _rules = rules ?? new ObservableCollection<Rule>();
        _ruleViewModels.ReplaceSourceCollection(_rules);
        SetupFocus();
    }


    public RuleListViewModel() {
        // The factory wires every created row to this list's removal and focus-moving methods.
        _ruleViewModels = new ModelToViewModelCollection<Rule, WordReplacementViewModel>(new ObservableCollection<Rule>(), rule => new WordReplacementViewModel(
                                                                                                            rule,
                                                                                                            OnRemove,
                                                                                                            MoveToPreviousWord,
                                                                                                            MoveToPreviousReplacement,
                                                                                                            MoveToNextWord,
                                                                                                            MoveToNextReplacement,
                                                                                                            MoveToLastWord
                                                                                                            )
        );
    }


    void SetupFocus() {
        // A rule counts as blank only when both its Word and its Replacement are void.
        Rule[] rulesEmpty = _rules.Where(rule => rule.Word.IsVoid() && rule.Replacement.IsVoid()).ToArray();

        // With no blank rule one is appended, and with exactly one nothing changes.
        if (rulesEmpty.Length == 0) {
            _rules.Add(new Rule("", ""));
        }
        else if (rulesEmpty.Length > 1) {
            // Keeps only the last blank rule, so blanks A, B, C leave only C. The row whose
            // IsRemoveVisible is false then gets word focus.
            for (int i = 0; i < rulesEmpty.Length; i++) {
                if (i == rulesEmpty.Length - 1) {
                    WordReplacementViewModel lastWordVm = RuleViewModels.FirstOrDefault(w => !w.IsRemoveVisible);
                    if (lastWordVm != null) {
                        lastWordVm.IsWordFocused = FocusType.Force;
                    }
                }
                else {
                    _rules.Remove(rulesEmpty[i]);
                }
            }
        }
    }


    void OnRemove(WordReplacementViewModel vm) {
        // Calling SetupFocus afterwards re-adds a blank rule if the removed one was the only
        // blank.
        _rules.Remove(vm.Model);
        SetupFocus();
    }


    void MoveToPreviousWord(WordReplacementViewModel vm) {
        int idx = _ruleViewModels.IndexOf(vm);
        // Also rejects an index of -1 when the view model is not in the list.
        if (idx > 0) {
            _ruleViewModels[idx-1].IsWordFocused = FocusType.Force;
        }
    }


    void MoveToPreviousReplacement(WordReplacementViewModel vm) {
        int idx = _ruleViewModels.IndexOf(vm);
        if (idx > 0) {
            _ruleViewModels[idx-1].IsReplacementFocused = FocusType.Force;
        }
    }


    void MoveToNextWord(WordReplacementViewModel vm) {
        int idx = _ruleViewModels.IndexOf(vm);
        if (idx < _ruleViewModels.Count - 1) {
            _ruleViewModels[idx+1].IsWordFocused = FocusType.Force;
        }
    }


    void MoveToNextReplacement(WordReplacementViewModel vm) {
        // Runs first because filling in the blank row appends a new blank rule, which can give
        // this row a next row to focus.
        SetupFocus();
        int idx = _ruleViewModels.IndexOf(vm);
        if (idx < _ruleViewModels.Count - 1) {
            _ruleViewModels[idx+1].IsReplacementFocused = FocusType.Force;
        }
    }


    async void MoveToLastWord(WordReplacementViewModel vm) {
        SetupFocus();
        // Yields for 10 ms before reading the count, so focus is set after the caller has
        // returned.
        await Task.Delay(10);
        int cnt = _ruleViewModels.Count;
        if (cnt > 0) {
            _ruleViewModels[cnt-1].IsWordFocused = FocusType.Force;
        }
    }

}
