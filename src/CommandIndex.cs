/*
 * Keeps lookup tables over the packs of a ScriptDocument: exact command phrases, placeholder
 * phrase matchers, question keys and answers by ID. SetPackSource must be called before
 * Initialize. Initialize subscribes to the holder's Packs property and to the pack collection,
 * then fills the tables on a background task whose end InitializationTask reports. Nested
 * collection-changed handlers on categories, commands, answers and questions add and remove
 * entries as the packs change. The public lookups only read the tables.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Ixrelio.Common;
using Ixrelio.Common.Model;
using Jaldenex;
using Jaldenex.WPF.Extensions;

internal class CommandIndex
{
    /// <summary>
    /// Exact phrases go here; phrases with placeholders go to the matcher list instead and are
    /// tested one by one. A phrase is found whatever its case, as the lookups lower-case the spoken text.
    /// </summary>
    private readonly Dictionary<string, List<IxrelioCommand>> _commands = new Dictionary<string, List<IxrelioCommand>>(10000, StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keyed by the lower-cased parts of each question's Value. The default comparer is
    /// case-sensitive, so a lookup matches only lower-case text.
    /// </summary>
    private readonly Dictionary<string, List<Question>> _chatBotValues = new Dictionary<string, List<Question>>(512);
    /// <summary>
    /// A later answer with the same ID overwrites the earlier entry.
    /// </summary>
    private readonly Dictionary<Guid, Answer> _chatBotAnswerValues = new Dictionary<Guid, Answer>(512);
    /// <summary>
    /// Each matcher pairs one placeholder phrase with its command and is tested against the spoken
    /// text.
    /// </summary>
    private readonly List<VariableCommandMatcher> _semanticCommands = new List<VariableCommandMatcher>(256);
    /// <summary>
    /// Completed once, after the first load finishes.
    /// </summary>
    private readonly TaskCompletionSource<bool> _loadCommandsCompletionSource = new TaskCompletionSource<bool>();
    /// <summary>
    /// Held by the first load on its background task and by changes to the pack collection, so a
    /// pack added meanwhile does not write the tables at the same time.
    /// </summary>
    private readonly object _sync = new object();

    private ScriptDocument _packHolder;
    /// <summary>
    /// The collection currently subscribed to, kept so its handler can be detached when the
    /// holder's Packs property is replaced.
    /// </summary>
    private ObservableCollection<Pack> _packs;

    public Task InitializationTask => _loadCommandsCompletionSource.Task;

    public IEnumerable<IxrelioCommand> GetCommandsByPhrase(string text)
    {
        // The rest of this class treats a miss from TryGetValueExact as null.
        return _commands.TryGetValueExact(text);
    }

    public IEnumerable<VariableCommandMatcher> GetPhraseMatches(string text)
    {
        // Lazy: every matcher is tested each time the result is enumerated.
        return _semanticCommands.Where(x => x.IsMatch(text));
    }

    public IEnumerable<Question> GetQuestionsByKey(string text)
    {
        return _chatBotValues.TryGetValueExact(text);
    }

    public IEnumerable<Answer> GetAnswersById(Guid[] connectionIds)
    {
        // IDs with no stored answer are dropped.
        return connectionIds.Select(GetAnswerFromKey).Where(x=> x != null);
    }

    public void SetPackSource(ScriptDocument packHolder)
    {
        _packHolder = packHolder;
    }

    public Task Initialize()
    {
        // Handlers are attached before the load starts, so packs added during the load go through
        // OnPacksCollectionChanged. Both paths hold _sync.
        _packHolder.PropertyChanged += OnPackHolderOnPropertyChanged;
        _packs = _packHolder.Packs;
        _packs.CollectionChanged += OnPacksCollectionChanged;

        return Task.Run(() => LoadCommands());
    }

    private void OnPackHolderOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only a replacement of the whole Packs collection matters here.
        if (e.PropertyName != "Packs")
            return;

        // The old packs leave the index with their handlers before the tables are cleared.
        foreach (var pack in _packs)
            PackRemoved(pack);
        // Clearing after unindexing also drops the empty phrase lists that PhraseRemoved leaves
        // behind.
        _commands.Clear();
        _semanticCommands.Clear();

        _packs.CollectionChanged -= OnPacksCollectionChanged;
        _packs = _packHolder.Packs;
        _packs.CollectionChanged += OnPacksCollectionChanged;

        foreach (var pack in _packs)
            PackAdded(pack);
    }

    private void OnPacksCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // A Replace action reaches the default branch and throws.
        lock (_sync)
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                foreach (Pack pack in e.NewItems)
                    PackAdded(pack);
                break;
            case NotifyCollectionChangedAction.Remove:
                // Remove events without old items are ignored.
                if (e.OldItems != null)
                    foreach (Pack pack in e.OldItems)
                        PackRemoved(pack);
                break;
            // A reset carries no old items, so the lookup tables are emptied wholesale.
            case NotifyCollectionChangedAction.Reset:
                _commands.Clear();
                _semanticCommands.Clear();
                _chatBotValues.Clear();
                _chatBotAnswerValues.Clear();
                break;
            // Order has no effect on the tables.
            case NotifyCollectionChangedAction.Move:
                break;
            default:
                throw new NotSupportedException();
        }
    }

    private void OnCategoriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Unlike the pack handler, this runs without _sync, and Reset or Replace throws.
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                foreach (PackCategory category in e.NewItems)
                    CategoryAdded(category);
                break;
            case NotifyCollectionChangedAction.Remove:
                foreach (PackCategory category in e.OldItems)
                    CategoryRemoved(category);
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            default:
                throw new NotSupportedException();
        }
    }

    private void OnCommandsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                foreach (IxrelioCommand command in e.NewItems)
                    IndexCommand(command);
                break;
            case NotifyCollectionChangedAction.Remove:
                foreach (IxrelioCommand command in e.OldItems)
                    UnindexCommand(command);
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            default:
                throw new NotSupportedException();
        }
    }

    private void OnAnswersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                foreach (Answer answer in e.NewItems)
                    AnswerAdded(answer);
                break;
            case NotifyCollectionChangedAction.Remove:
                foreach (Answer answer in e.OldItems)
                    AnswerRemoved(answer);
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            default:
                throw new NotSupportedException();
        }
    }

    private void OnQuestionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                foreach (Question question in e.NewItems)
                    IndexQuestion(question);
                break;
            case NotifyCollectionChangedAction.Remove:
                foreach (Question question in e.OldItems)
                    UnindexQuestion(question);
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            default:
                throw new NotSupportedException();
        }
    }

    private void PackAdded(Pack pack)
    {
        // A null pack, or one without categories, is skipped.
        if(pack?.Categories == null)
            return;

        // Handlers are attached before existing items are indexed, so later changes keep the
        // tables current.
        pack.Categories.CollectionChanged += OnCategoriesCollectionChanged;
        pack.Answers.CollectionChanged += OnAnswersCollectionChanged;
        pack.Questions.CollectionChanged += OnQuestionsCollectionChanged;

        foreach (var category in pack.Categories)
            CategoryAdded(category);

        foreach (var answer in pack.Answers)
            AnswerAdded(answer);

        foreach (var question in pack.Questions)
            IndexQuestion(question);
    }

    private void CategoryAdded(PackCategory category)
    {
        if(category.Commands == null)
            return;

        category.Commands.CollectionChanged += OnCommandsCollectionChanged;

        foreach (var command in category.Commands)
            IndexCommand(command);
    }

    /// <summary>
    /// Each phrase is expanded into its word variations, and every variant is indexed on its own.
    /// UnindexCommand depends on the same expansion giving the same strings.
    /// </summary>
    public void IndexCommand(IxrelioCommand command)
    {
        foreach (var phrase in command.Phrases.SelectMany(x => WordVariationStore.ExpandWordVariations(x)))
            PhraseAdded(phrase, command);
    }

    private void PhraseAdded(string phrase, IxrelioCommand command)
    {
        // Placeholder phrases are appended without a duplicate check, so indexing one command
        // twice leaves two matchers.
        if (PatternHelper.ContainsPlaceholder(phrase))
        {
            _semanticCommands.Add(new VariableCommandMatcher(phrase, command));
            return;
        }

        // For example, a new phrase "open mail" gets its own list [command]. A second command with
        // the same phrase joins that list, and the same command is not added twice.
        var commands = _commands.TryGetValueExact(phrase);
        if (commands == null)
        {
            commands = new List<IxrelioCommand>(1) {command};
            _commands.Add(phrase, commands);
            return;
        }

        if (!commands.Contains(command))
            commands.Add(command);
    }

    private void AnswerAdded(Answer answer)
    {
        _chatBotAnswerValues[answer.ID] = answer;
    }

    public void IndexQuestion(Question question)
    {
        // The split uses IxrelioConst.SlashSplit. A null Value indexes nothing, and blank or
        // whitespace parts are skipped.
        var simVals = question.Value?.ToLower().Split(IxrelioConst.SlashSplit);
        if (simVals == null)
            return;

        foreach (var simVal in simVals.Where(x => !string.IsNullOrWhiteSpace(x)))
        {
            var qus = _chatBotValues.TryGetValueExact(simVal);
            if (qus == null)
            {
                qus = new List<Question>(1) { question };
                _chatBotValues.Add(simVal, qus);
            }
            else if (!qus.Contains(question))
            {
                qus.Add(question);
            }
        }
    }

    private Answer GetAnswerFromKey(Guid key)
    {
        return _chatBotAnswerValues.TryGetValueExact(key);
    }

    /// <summary>
    /// Mirrors PackAdded: handlers are detached, then every category, answer and question is
    /// removed from the tables.
    /// </summary>
    private void PackRemoved(Pack pack)
    {
        if(pack.Categories == null)
            return;

        pack.Categories.CollectionChanged -= OnCategoriesCollectionChanged;
        pack.Answers.CollectionChanged -= OnAnswersCollectionChanged;
        pack.Questions.CollectionChanged -= OnQuestionsCollectionChanged;

        foreach (var category in pack.Categories)
            CategoryRemoved(category);

        foreach (var answer in pack.Answers)
            AnswerRemoved(answer);

        foreach (var question in pack.Questions)
            UnindexQuestion(question);
    }

    private void CategoryRemoved(PackCategory category)
    {
        if (category.Commands == null)
            return;

        category.Commands.CollectionChanged -= OnCommandsCollectionChanged;

        foreach (var command in category.Commands)
            UnindexCommand(command);
    }

    public void UnindexCommand(IxrelioCommand command)
    {
        foreach (var phrase in command.Phrases.SelectMany(x => WordVariationStore.ExpandWordVariations(x)))
            PhraseRemoved(phrase, command);
    }

    private void PhraseRemoved(string phrase, IxrelioCommand command)
    {
        // Every matcher that reports a match for this phrase and command is removed. ToArray takes
        // a snapshot first, since removing while the Where query still enumerates the list would
        // throw.
        if (PatternHelper.ContainsPlaceholder(phrase))
        {
            foreach (var semanticCommand in _semanticCommands.Where(x => x?.IsMatch(phrase, command) ?? false).ToArray())
                _semanticCommands.Remove(semanticCommand);

            return;
        }

        // Only the command is taken out. The list stays in the dictionary even when it becomes
        // empty.
        _commands.TryGetValueExact(phrase)?.Remove(command);
    }

    private void AnswerRemoved(Answer answer)
    {
        // Removal is by ID alone, so it clears the entry even if another answer with that ID was
        // stored last.
        _chatBotAnswerValues.Remove(answer.ID);
    }

    /// <summary>
    /// Must run while Value still holds the text that was indexed, because the keys are recomputed
    /// from it.
    /// </summary>
    public void UnindexQuestion(Question question)
    {
        var simVals = question.Value?.ToLower().Split(IxrelioConst.SlashSplit);
        if (simVals == null)
            return;

        foreach (var simVal in simVals.Where(x => !string.IsNullOrWhiteSpace(x)))
            _chatBotValues.TryGetValueExact(simVal)?.Remove(question);
    }

    private void LoadCommands()
    {
        // The snapshot guards against packs being added on the UI thread mid-loop. Locking per
        // pack lets collection events run between packs.
        foreach (var pack in _packs.ToArray())
            lock (_sync)
                PackAdded(pack);

        // Reached only after the loop ends, so InitializationTask completes after every pack has
        // been indexed.
        _loadCommandsCompletionSource.SetResult(true);
    }
}
