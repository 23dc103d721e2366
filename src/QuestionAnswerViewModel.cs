/*
 * Manages the editing of a pack's questions and answers. LoadCollections wraps the two model
 * collections in view-model collections and exposes them as filtered, sorted collection views.
 * Selecting a question clears the answer selection, and the reverse is also true. A selection
 * marks each item on the other side as connected to it or from it. Links are kept as GUID lists in
 * each model's Connections string and are toggled through callbacks handed to every item view
 * model. Selection, search refresh and the commands all read fields that LoadCollections sets, so
 * it must run first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Jaldenex;

using Ixrelio.Common.Model;
using Ixrelio.Common.Model.Interface;
using Ixrelio.Common;


using Microsoft.Win32;

using System.Windows.Media.Animation;

internal class QuestionAnswerViewModel : ViewModelBase
{
    #region ViewModels
    private ObservableCollection<Ixrelio.Common.Model.Answer> _Answers;
    private ObservableCollection<Ixrelio.Common.Model.Question> _Questions;
    private ModelToViewModelCollection<Ixrelio.Common.Model.Question, QuestionViewModel> _QuestionViewModels;
    private ModelToViewModelCollection<Ixrelio.Common.Model.Answer, AnswerViewModel> _AnswerViewModels;
    private PackViewModel _Pack;
    private ICollectionView _QuestionsView;
    private ICollectionView _AnswersView;
    private string _SearchString;
    private IQuestion _SelectedQuestion;
    private IAnswer _SelectedAnswer;
    private QuestionViewModel _SelectedViewModel;
    private AnswerViewModel _SelectedAnswerViewModel;
    private readonly ICommand _AddRootQuestion;

    public ModelToViewModelCollection<Ixrelio.Common.Model.Question, QuestionViewModel> QuestionViewModels
    {
        get { return _QuestionViewModels; }
        private set { _QuestionViewModels = value; }
    }
    public ModelToViewModelCollection<Ixrelio.Common.Model.Answer, AnswerViewModel> AnswerViewModels
    {
        get { return _AnswerViewModels; }
        private set { _AnswerViewModels = value; }
    }
    #endregion

    #region Ctor
    public QuestionAnswerViewModel()
    {
        _AddRootQuestion = new RelayCommand(AddRootQuestion);
    }
    #endregion

    #region Methods
    QuestionViewModel GetQuestionViewModel(Ixrelio.Common.Model.Question q)
    {
        // Each question view model gets four callbacks: connect, disconnect, remove and add a
        // linked answer. The remove lambda reads _Questions when it is called, so it targets
        // whichever collection is loaded at that moment.
        return new QuestionViewModel(q, UpdateQuestionConnections, UpdateQuestionDisonnections, x => _Questions.Remove(x), AddQuestionConnection);
    }
    AnswerViewModel GetAnswerViewModel(Ixrelio.Common.Model.Answer answer)
    {
        return new AnswerViewModel(answer, UpdateAnswerConnections, UpdateAnswerDisconnections, x => _Answers.Remove(x), AddAnswerConnection);
    }

    async public void LoadCollections(PackViewModel pack, ObservableCollection<Ixrelio.Common.Model.Question> questions, ObservableCollection<Ixrelio.Common.Model.Answer> answers)
    {
        // Reloading the same pair of collections is a no-op, so the views, filters and sort orders
        // set up below are not added a second time. The first load always runs, even with null
        // collections.
        if(_Questions != null && _Questions == questions && _Answers == answers)
            return;

        _Pack = pack;
        _SelectedAnswerViewModel = null;
        _SelectedViewModel = null;

        // The two wrappers are built in parallel on thread-pool threads. The view, filter and sort
        // setup below runs only after both have finished.
        await Task.WhenAll(
            Task.Run(() => 
            {
                _Questions = (questions ?? new ObservableCollection<Ixrelio.Common.Model.Question>());
                QuestionViewModels = new ModelToViewModelCollection<Ixrelio.Common.Model.Question, QuestionViewModel>(_Questions, GetQuestionViewModel);
            }),
            Task.Run(() =>
            {
                _Answers = (answers ?? new ObservableCollection<Ixrelio.Common.Model.Answer>());
                AnswerViewModels = new ModelToViewModelCollection<Ixrelio.Common.Model.Answer, AnswerViewModel>(_Answers, GetAnswerViewModel);
            })
        );
        
        // GetDefaultView returns the shared default view of each collection, so the filter and
        // sort set here apply to every binding on that collection.
        QuestionsView = CollectionViewSource.GetDefaultView(QuestionViewModels);
        AnswersView = CollectionViewSource.GetDefaultView(AnswerViewModels);
         
        QuestionsView.Filter = FilterQuestionView;
        AnswersView.Filter = FilterAnswerView;

        // A descending sort on a bool puts true first. Items linked to the selection come first,
        // then items linked from it, then the rest in order of Value.
        QuestionsView.SortDescriptions.Add(new SortDescription("IsConnectedTo", ListSortDirection.Descending));
        QuestionsView.SortDescriptions.Add(new SortDescription("IsConnectedFrom", ListSortDirection.Descending));
        QuestionsView.SortDescriptions.Add(new SortDescription("Value", ListSortDirection.Ascending));            

        AnswersView.SortDescriptions.Add(new SortDescription("IsConnectedTo", ListSortDirection.Descending));
        AnswersView.SortDescriptions.Add(new SortDescription("IsConnectedFrom", ListSortDirection.Descending));
        AnswersView.SortDescriptions.Add(new SortDescription("Value", ListSortDirection.Ascending));


        // The view setters raise no change events, so both views are announced together once they
        // are fully set up.
        RaisePropertyChanged(nameof(QuestionsView), nameof(AnswersView));
    }

    #endregion
    #region Search
    public ICollectionView QuestionsView
    {
        get { return _QuestionsView; }
        private set { _QuestionsView = value; }
    }
    public ICollectionView AnswersView
    {
        get { return _AnswersView; }
        private set { _AnswersView = value; }
    }

    public string SearchString
    {
        get { return _SearchString; }
        set
        {
            // Refresh runs the filters again. The null checks cover a search made before
            // LoadCollections has created the views.
            _SearchString = value; 
            QuestionsView?.Refresh();
            AnswersView?.Refresh();
            RaisePropertyChanged(nameof(SearchString));
        }
    }
    #endregion
    #region Filter
    bool FilterQuestionView(object q)
    {
        var vm = (QuestionViewModel)q;
        // An item with no Value is always shown, as is every item when IsVoid holds for the search
        // text.
        if (_SearchString.IsVoid() || vm?.Value == null)
            return true;

        // Items linked either way stay visible whatever the search is, so the selection's links
        // are never filtered out.
        if (vm.IsConnectedTo || vm.IsConnectedFrom)
            return true;

        // The match is a case-insensitive substring test, so a search for "cat" matches the Value
        // "Concatenate".
        return vm.Value.IndexOf(_SearchString, StringComparison.OrdinalIgnoreCase) != -1;
    }
    bool FilterAnswerView(object a)
    {
        // Any exception from the cast or the parameter scan is swallowed and falls through to
        // return true, which keeps the item visible.
        try
        {
            var vm = (AnswerViewModel)a;
            if (_SearchString.IsVoid())
                return true;

            if (vm.IsConnectedTo || vm.IsConnectedFrom )
                return true;

            // An answer matches when any parameter of any entry in ItemsArray contains the search
            // text. An answer with a null ItemsArray is shown.
            if(vm.ItemsArray != null)
                return vm.ItemsArray.SelectMany(ca => ca.Parameters).Any(IndexOf);
        }
        catch { }

        return true;
    }        
    /// <summary>
    /// True when v contains the search text, ignoring case.
    /// </summary>
    bool IndexOf(string v)
    { return !(v.IndexOf(_SearchString, StringComparison.OrdinalIgnoreCase) == -1); }
    #endregion
    #region Selection

    public QuestionViewModel SelectedQuestionViewModel
    {
        get { return _SelectedViewModel; }
        set
        {
            if (_SelectedViewModel == value)
                return;

            _SelectedViewModel = value;
            // Clearing the answer selection keeps at most one side selected, which
            // IsQuestionSelected and the two Zindex values depend on.
            _SelectedAnswerViewModel = null;
            _SelectedQuestion = value?.Model;

            RaisePropertyChanged(_conProps);

            // The flags are recomputed before the refresh, because the answers' filter and sort
            // read them. AnswersView must already exist, so LoadCollections has to have run.
            UpdateIsConnectedToAndFrom();

            AnswersView.Refresh();
        }
    }
    public AnswerViewModel SelectedAnswerViewModel
    {
        get { return _SelectedAnswerViewModel; }
        set
        {
            if (_SelectedAnswerViewModel == value)
                return;

            _SelectedAnswerViewModel = value;
            _SelectedViewModel = null;
            _SelectedAnswer = value?.Model;
             
            RaisePropertyChanged(_conProps);

            UpdateIsConnectedToAndFrom();

            QuestionsView.Refresh();
        }
    }
    #endregion
    #region Connections
    /// <summary>
    /// Names of every property whose value depends on the current selection, raised together
    /// whenever it changes.
    /// </summary>
    static string[] _conProps = new[] { "SelectedQuestionViewModel", "SelectedAnswerViewModel", nameof(IsAnswerSelected), nameof(IsQuestionSelected), nameof(QuestionsZindex), nameof(AnswersZindex) };

    /// <summary>
    /// Only the flags on the other side are recomputed. The selected side's flags are all reset to
    /// false. IsConnectedTo means the selected item's Connections string contains the other item's
    /// short id. IsConnectedFrom means the reverse. Both are substring tests on the stored string.
    /// When nothing is selected, no flags change.
    /// </summary>
    void UpdateIsConnectedToAndFrom()
    {
        if (SelectedAnswerViewModel != null)
        {
            foreach (var a in AnswerViewModels)
            {
                a.IsConnectedTo = a.IsConnectedFrom = false;
            }

            var id = _SelectedAnswer.ID.ToShortString();
            foreach (var q in QuestionViewModels)
            {
                q.IsConnectedTo = _SelectedAnswer.Connections?.Contains(q.ID.ToShortString()) == true;
                q.IsConnectedFrom = q.Model.Connections?.Contains(id) == true;
            }
        }
        else if (SelectedQuestionViewModel != null)
        {
            foreach (var a in QuestionViewModels)
            {
                a.IsConnectedTo = a.IsConnectedFrom = false;
            }

            var id = _SelectedQuestion.ID.ToShortString();
            foreach (var a in AnswerViewModels)
            {
                a.IsConnectedTo = _SelectedQuestion.Connections?.Contains(a.ID.ToShortString()) == true;
                a.IsConnectedFrom = a.Model.Connections?.Contains(id) == true;
            }
        }
    }
    /// <summary>
    /// Called by an answer view model to toggle that answer's id in the selected question's
    /// Connections. SelectedQuestionViewModel must be non-null here.
    /// </summary>
    void UpdateAnswerConnections(QaItemViewModel<Ixrelio.Common.Model.Answer> a)
    {
        UpdateQuestion(_SelectedQuestion, a.Model);
        SelectedQuestionViewModel.RaisePropertyChangedExplicit(nameof(SelectedQuestionViewModel.IsConnectedFrom));
        a.RaisePropertyChangedExplicit(nameof(a.IsConnectedTo));
    }
    /// <summary>
    /// Toggles the selected question's id in this answer's own Connections, which is the reverse
    /// direction of UpdateAnswerConnections.
    /// </summary>
    void UpdateAnswerDisconnections(QaItemViewModel<Ixrelio.Common.Model.Answer> a)
    {
        UpdateAnswer(a.Model, _SelectedQuestion);
        a.RaisePropertyChangedExplicit(nameof(a.IsConnectedFrom));
        SelectedQuestionViewModel.RaisePropertyChangedExplicit(nameof(SelectedQuestionViewModel.IsConnectedTo));
    }        

    /// <summary>
    /// Mirrors UpdateAnswerConnections for a selected answer: this question's id is toggled in the
    /// answer's Connections.
    /// </summary>
    void UpdateQuestionConnections(QaItemViewModel<Ixrelio.Common.Model.Question> q)
    {
        UpdateAnswer(_SelectedAnswer, q.Model);            
        SelectedAnswerViewModel.RaisePropertyChangedExplicit(nameof(SelectedAnswerViewModel.IsConnectedFrom));
        q.RaisePropertyChangedExplicit(nameof(q.IsConnectedTo));
    }
    /// <summary>
    /// Toggles the selected answer's id in this question's Connections. SelectedAnswerViewModel
    /// must be non-null.
    /// </summary>
    void UpdateQuestionDisonnections(QaItemViewModel<Question> q)
    {
        UpdateQuestion(q.Model, _SelectedAnswer);
        q.RaisePropertyChangedExplicit(nameof(q.IsConnectedFrom));
        SelectedAnswerViewModel.RaisePropertyChangedExplicit(nameof(SelectedAnswerViewModel.IsConnectedTo));
    }



    /// <summary>
    /// Presence is checked with the short string, but the list is rebuilt from parsed GUIDs. For
    /// example, if an answer links A and we toggle B, Union gives A,B. Toggling B again removes it
    /// and leaves A. Union never adds a second copy of an id that is already present.
    /// </summary>
    void UpdateAnswer(IAnswer answer, IQuestion question)
    {
        var id = question.ID.ToShortString();

        if (answer.Connections?.Contains(id) == true)
        {
            answer.Connections = answer.Connections.GetGuids().Where(g => g != question.ID).GetString();
        }
        else
        {
            answer.Connections = answer.Connections.GetGuids().Union(new Guid[] { question.ID }).ToArray().GetString();
        }
        
    }
    /// <summary>
    /// Same toggle as UpdateAnswer, applied to a question's Connections with the answer's id.
    /// </summary>
    void UpdateQuestion(IQuestion question, IAnswer answer)
    {
        var id = answer.ID.ToShortString();
                
        if (question.Connections?.Contains(id) == true)
        {
            question.Connections = question.Connections.GetGuids().Where(g => g != answer.ID).GetString();
        }
        else
        {
            question.Connections = question.Connections.GetGuids().Union(new Guid[] { answer.ID }).ToArray().GetString();
        }
                    
    }        
    #endregion
    #region Commands
    public ICommand AddRootQuestionCommand
    { get { return _AddRootQuestion; } }

    /// <summary>
    /// The new root question takes its enabled flag from the pack.
    /// </summary>
    async void AddRootQuestion()
    {
        var q = new Ixrelio.Common.Model.Question() { IsRoot = true, IsEnabled = _Pack.IsEnabled };
        _Questions.Add(q);
        // The yield defers the lookup to a later continuation. First then picks the view model
        // wrapping q and throws if none is found.
        await Task.Yield();
        SelectedQuestionViewModel = QuestionViewModels.First(vm => vm?.Model == q);
    }

    /// <summary>
    /// Creates an answer, links the question q to it, and then selects the new answer.
    /// </summary>
    async void AddQuestionConnection(Ixrelio.Common.Model.Question q)
    {
        var a = new Ixrelio.Common.Model.Answer() { IsEnabled = _Pack.IsEnabled };
        _Answers.Add(a);
        q.Connections = q.Connections.GetGuids().Union(new Guid[] { a.ID }).ToArray().GetString();

        await Task.Yield();
        SelectedAnswerViewModel = AnswerViewModels.First(vm => vm.Model == a);
    }
    /// <summary>
    /// Creates a question, links the answer a to it, and then selects the new question.
    /// </summary>
    async void AddAnswerConnection(Ixrelio.Common.Model.Answer a)
    {
        var q = new Ixrelio.Common.Model.Question() { IsEnabled = _Pack.IsEnabled };
        _Questions.Add(q);
        a.Connections = a.Connections.GetGuids().Union(new Guid[] { q.ID }).ToArray().GetString();

        await Task.Yield();
        SelectedQuestionViewModel = QuestionViewModels.First(vm => vm.Model == q);
    }
    #endregion

    /// <summary>
    /// Both setters clear the opposite selection, so at most one of these two flags is true at any
    /// time.
    /// </summary>
    public bool IsQuestionSelected
    {
        get { return _SelectedViewModel != null && _SelectedAnswerViewModel == null; }
    }
    public bool IsAnswerSelected
    {
        get {return _SelectedAnswerViewModel != null && _SelectedViewModel == null; }
    }

    /// <summary>
    /// The selected side gets 1 and the other side gets 2. With no selection, both get 2.
    /// </summary>
    public int QuestionsZindex
    {
        get { return _SelectedViewModel != null ? 1 : 2; }
    }
    public int AnswersZindex
    {
        get { return _SelectedAnswerViewModel != null ? 1 : 2; }
    }
}
