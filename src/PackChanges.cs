/*
 * Works out how a locally edited Pack differs from its server copy and turns the entries the user
 * ticks into a publish request. CalculateChanges must run first: until then the update arrays are
 * null, so the two summary properties and ToPublishRequest throw. It fills update arrays with
 * per-item comparisons whose local and server versions differ, matched by ID. It fills removal
 * arrays with server items whose ID no longer exists locally. ToPublishRequest then sends only
 * entries whose IsSelected is set, either by the UI or for removals by SelectAllToRemove.
 */
using Ixrelio;
using Ixrelio.Common.Model;
using System.Collections.Generic;
using System.Linq;

internal class PackChanges : ModelRemovalViewModel<Pack>
{
	/// <summary>
	/// Categories kept by CalculateChanges: those that differ from the server or hold at least one
	/// command entry.
	/// </summary>
	public PackCategoryEditor[] Categories { get; private set; }
	public QuestionComparison[] Questions { get; private set; }
	public AnswerDiffViewModel[] Answers { get; private set; }
	public RuleComparison[] Rules { get; private set; }
	public StaticVariableComparison[] Variables { get; private set; }

	/// <summary>
	/// The removal arrays start empty, so they stay empty when there is no server copy and nothing
	/// can be removed.
	/// </summary>
	public CommandDiffViewModel[] CommandsToRemove { get; private set; } = new CommandDiffViewModel[0];
	public RuleComparison[] RulesToRemove { get; private set; } = new RuleComparison[0];
	public StaticVariableComparison[] VariablesToRemove { get; private set; } = new StaticVariableComparison[0];

	public QuestionComparison[] QuestionsToRemove { get; private set; } = new QuestionComparison[0];
	public AnswerDiffViewModel[] AnswersToRemove { get; private set; } = new AnswerDiffViewModel[0];
	public PackCategoryEditor[] CategoriesToRemove { get; private set; } = new PackCategoryEditor[0];


	/// <summary>
	/// True only when every update array has nothing that differs and all six removal arrays are
	/// empty; any category kept by CalculateChanges already differs or has commands, so a non-empty
	/// Categories makes this false.
	/// </summary>
	public bool ContainsZeroChanges { get { return Categories.All(q => !q.IsSomethingDifferent && q.Commands.Length == 0) && Questions.All(q => !q.IsSomethingDifferent) && Answers.All(q => !q.IsSomethingDifferent) && Rules.All(q => !q.IsSomethingDifferent) && Variables.All(q => !q.IsSomethingDifferent) && CommandsToRemove.Length == 0 && RulesToRemove.Length == 0 && VariablesToRemove.Length == 0 && QuestionsToRemove.Length == 0 && AnswersToRemove.Length == 0 && CategoriesToRemove.Length == 0; } }
	/// <summary>
	/// Categories count only through their commands, not as items themselves. For example, one
	/// category with two changed commands plus one rule to remove gives 2 + 1 = 3.
	/// </summary>
	public int ChangesCount { get { return Categories.Sum(q => q.Commands.Length) + Answers.Length + Questions.Length + Rules.Length + Variables.Length + AnswersToRemove.Length + QuestionsToRemove.Length + RulesToRemove.Length + VariablesToRemove.Length + CommandsToRemove.Length + CategoriesToRemove.Length; } }

	public PackChanges(Pack model, Pack serverModel) : base(model, serverModel) { }

	public void CalculateChanges()
	{
		// Every server command from every category, or an empty array with no server copy; each
		// category editor gets this whole set rather than only its own category's commands.
		var ServerCommands = ServerModel?.Categories.SelectMany(q => q.Commands).ToArray() ?? new IxrelioCommand[0];

		// SingleOrDefault throws if the server holds two categories with the same ID; the same
		// applies to the matching below for questions, answers, rules and variables.
		Categories = Model.Categories.Select(cat => new PackCategoryEditor(cat, ServerModel?.Categories.SingleOrDefault(qat => qat.ID == cat.ID), ServerCommands)).Where(q => q.IsSomethingDifferent || q.Commands.Any()).ToArray();
		Questions = Model.Questions.Select(question => new QuestionComparison(question, ServerModel?.Questions.SingleOrDefault(q => q.ID == question.ID))).Where(q => q.IsSomethingDifferent).ToArray();
		Answers = Model.Answers.Select(answer => new AnswerDiffViewModel(answer, ServerModel?.Answers.SingleOrDefault(q => q.ID == answer.ID))).Where(q => q.IsSomethingDifferent).ToArray();
		// A changed rule is dropped when both Word and Replacement are null or whitespace, so a
		// blank rule never reaches the update list.
		Rules = Model.Rules.Select(rule => new RuleComparison(rule, ServerModel?.Rules.SingleOrDefault(q => q.ID == rule.ID))).Where(q => q.IsSomethingDifferent && (!string.IsNullOrWhiteSpace(q.Model.Word) || !string.IsNullOrWhiteSpace(q.Model.Replacement))).ToArray();
		// Same filter as for rules: a variable whose Key and Value are both blank is not offered
		// as a change.
		Variables = Model.Variables.Select(staticVariable => new StaticVariableComparison(staticVariable, ServerModel?.Variables.SingleOrDefault(q => q.ID == staticVariable.ID))).Where(q => q.IsSomethingDifferent && (!string.IsNullOrWhiteSpace(q.Model.Key) || !string.IsNullOrWhiteSpace(q.Model.Value))).ToArray();

		if (ServerModel != null)
		{
			// Local commands are flattened across all categories, so a command whose ID still
			// exists in any local category is not queued for removal.
			var commands = Model.Categories.SelectMany(q => q.Commands).ToArray();
			CommandsToRemove = ServerModel.Categories.SelectMany(q => q.Commands).Where(q => commands.All(qu => qu.ID != q.ID)).Select(q => new CommandDiffViewModel(q)).ToArray();
			// Each removal entry wraps a server item whose ID is absent from the local lists; it
			// is built with the one-argument constructor since there is no local counterpart.
			RulesToRemove = ServerModel.Rules.Where(rule => Model.Rules.All(q => q.ID != rule.ID)).Select(q => new RuleComparison(q)).ToArray();
			VariablesToRemove = ServerModel.Variables.Where(staticVariable => Model.Variables.All(q => q.ID != staticVariable.ID)).Select(q => new StaticVariableComparison(q)).ToArray();

			AnswersToRemove = ServerModel.Answers.Where(answer => Model.Answers.All(q => q.ID != answer.ID)).Select(q => new AnswerDiffViewModel(q)).ToArray();
			QuestionsToRemove = ServerModel.Questions.Where(question => Model.Questions.All(q => q.ID != question.ID)).Select(q => new QuestionComparison(q)).ToArray();
			CategoriesToRemove = ServerModel.Categories.Where(cat => Model.Categories.All(q => q.ID != cat.ID)).Select(q => new PackCategoryEditor(q)).ToArray();
		}
	}

	/// <summary>
	/// Removal lists are converted from the selected server items as they stand. Update lists carry
	/// the value to publish together with the server value it replaces.
	/// </summary>
	public Ixrelio.Common.Requests.PublishRequest.PublishRequestPack ToPublishRequest()
	{
		return new Ixrelio.Common.Requests.PublishRequest.PublishRequestPack() { ID = Model.ID, Name = Model.Name, CommandsToRemove = GetCommandsToRemove(), QuestionsToRemove = GetQuestionsToRemove(), AnswersToRemove = GetAnswersToRemove(), VariablesToRemove = GetVariablesToRemove(), RulesToRemove = GetRulesToRemove(), CategoriesToRemove = GetCategoriesToRemove(), Categories = GetCategoriesToUpdate(), Questions = GetQuestionsToUpdate(), Answers = GetAnswersToUpdate(), Rules = GetRulesToUpdate(), Variables = GetVariablesToUpdate() };
	}

	Ixrelio.Common.Requests.PublishRequest.PublishRequestCommand[] GetCommandsToRemove()
	{
		return GetModels<IxrelioCommand>(this.CommandsToRemove).Select(q => new Ixrelio.Common.Requests.PublishRequest.PublishRequestCommand() { ID = q.ID, Order = q.Order, Phrases = q.Phrases, Actions = q.Actions.ToList() }).ToArray();
	}
	Ixrelio.Common.Requests.PublishRequest.PublishRequestQuestion[] GetQuestionsToRemove()
	{
		return GetModels<Question>(this.QuestionsToRemove).Select(q => new Ixrelio.Common.Requests.PublishRequest.PublishRequestQuestion() { ID = q.ID, IsRoot = q.IsRoot, Value = q.Value, Connections = q.Connections }).ToArray();
	}
	Ixrelio.Common.Requests.PublishRequest.PublishRequestAnswer[] GetAnswersToRemove()
	{
		return GetModels<Answer>(this.AnswersToRemove).Select(q => new Ixrelio.Common.Requests.PublishRequest.PublishRequestAnswer() { ID = q.ID, ActionsArray = q.ActionsArray, Connections = q.Connections }).ToArray();
	}
	Ixrelio.Common.Requests.PublishRequest.PublishRequestVariable[] GetVariablesToRemove()
	{
		return GetModels<StaticVariable>(this.VariablesToRemove).Select(q => new Ixrelio.Common.Requests.PublishRequest.PublishRequestVariable() { ID = q.ID, Key = q.Key, Value = q.Value }).ToArray();
	}
	Ixrelio.Common.Requests.PublishRequest.PublishRequestRule[] GetRulesToRemove()
	{
		return GetModels<Rule>(this.RulesToRemove).Select(q => new Ixrelio.Common.Requests.PublishRequest.PublishRequestRule() { ID = q.ID, Word = q.Word, Replacement = q.Replacement }).ToArray();
	}
	Ixrelio.Common.Requests.PublishRequest.PublishRequestCategory[] GetCategoriesToRemove()
	{
		return GetModels<PackCategory>(this.CategoriesToRemove).Select(q => new Ixrelio.Common.Requests.PublishRequest.PublishRequestCategory() { ID = q.ID, Order = q.Order, Name = q.Name }).ToArray();
	}
	/// <summary>
	/// Keeps the ticked entries and yields the item each one wraps; for the removal arrays that is
	/// the server item.
	/// </summary>
	static IEnumerable<T> GetModels<T>(IEnumerable<ModelRemovalViewModel<T>> model) where T : class
	{
		return model.Where(q => q.IsSelected).Select(q => q.Model);
	}

	Ixrelio.Common.Requests.PublishRequest.PublishRequestCategory[] GetCategoriesToUpdate()
	{
		// A category is sent when it is ticked itself or when any of its commands is ticked.
		return this.Categories.Where(q => q.IsSelected || q.Commands.Any(qq => qq.IsSelected)).Select(q =>
		{
			// Category fields fall back to the server values when only commands were ticked, so a
			// category listed just for its commands goes out unchanged apart from those commands; a
			// new category has no server values, so it goes out with its own.
			return new Ixrelio.Common.Requests.PublishRequest.PublishRequestCategory()
			{
				ID = q.Model.ID,
				Name = q.ServerModel == null || q.IsSelected && q.IsNameDifferent ? q.Model.Name : q.ServerModel.Name,
				OldName = q.IsSelected && q.IsNameDifferent ? q.ServerModel?.Name : null,
				Order = q.ServerModel == null || q.IsSelected && q.IsOrderDifferent ? q.Model.Order : q.ServerModel.Order,
				OldOrder = q.IsSelected && q.IsOrderDifferent ? q.ServerModel?.Order : null,
				Commands = GetCommandsToUpdate(q.Commands.Where(c => c.IsSelected))
			};
		}).ToArray();
	}
	/// <summary>
	/// Filters on IsSelected again, so any sequence can be passed. Each field follows the same rule
	/// as the other update builders.
	/// </summary>
	Ixrelio.Common.Requests.PublishRequest.PublishRequestCommand[] GetCommandsToUpdate(IEnumerable<CommandDiffViewModel> Commands)
	{
		return Commands.Where(q => q.IsSelected).Select(q => new Ixrelio.Common.Requests.PublishRequest.PublishRequestCommand() { ID = q.Model.ID, Order = q.ServerModel == null || q.IsOrderDifferent ? q.Model.Order : q.ServerModel.Order, OldOrder = q.IsOrderDifferent ? q.ServerModel?.Order : null, Phrases = q.ServerModel == null || q.IsPhrasesDifferent ? q.Model.Phrases : q.ServerModel.Phrases, OldPhrases = q.IsPhrasesDifferent ? q.ServerModel?.Phrases : null, Actions = q.ServerModel == null || q.IsActionsDifferent ? q.Model.Actions.ToList() : q.ServerModel.Actions.ToList(), OldActions = q.IsActionsDifferent ? q.ServerModel?.Actions.ToList() : null }).ToArray();
	}

	/// <summary>
	/// For each field, the local value is sent when there is no server copy or that field differs,
	/// otherwise the server value; the Old field carries the server value only when that field
	/// differs, otherwise null.
	/// </summary>
	Ixrelio.Common.Requests.PublishRequest.PublishRequestQuestion[] GetQuestionsToUpdate()
	{
		return Questions.Where(q => q.IsSelected).Select(q => new Ixrelio.Common.Requests.PublishRequest.PublishRequestQuestion() { ID = q.Model.ID, Connections = q.ServerModel == null || q.IsConnectionsDifferent ? q.Model.Connections : q.ServerModel.Connections, OldConnections = q.IsConnectionsDifferent ? q.ServerModel?.Connections : null, Value = q.ServerModel == null || q.IsValueDifferent ? q.Model.Value : q.ServerModel.Value, OldValue = q.IsValueDifferent ? q.ServerModel?.Value : null, IsRoot = (q.ServerModel == null || q.IsRootDifferent ? q.Model.IsRoot : q.ServerModel.IsRoot), OldIsRoot = q.IsRootDifferent ? q.ServerModel?.IsRoot : null }).ToArray();
	}
	/// <summary>
	/// Connections and ActionsArray each follow the new-value / old-value rule used for questions.
	/// </summary>
	Ixrelio.Common.Requests.PublishRequest.PublishRequestAnswer[] GetAnswersToUpdate()
	{
		return Answers.Where(q => q.IsSelected).Select(q => new Ixrelio.Common.Requests.PublishRequest.PublishRequestAnswer() { ID = q.Model.ID, Connections = q.ServerModel == null || q.IsConnectionsDifferent ? q.Model.Connections : q.ServerModel.Connections, OldConnections = q.IsConnectionsDifferent ? q.ServerModel?.Connections : null, ActionsArray = q.ServerModel == null || q.IsActionsDifferent ? q.Model.ActionsArray : q.ServerModel.ActionsArray, OldActionsArray = q.IsActionsDifferent ? q.ServerModel?.ActionsArray : null }).ToArray();
	}
	/// <summary>
	/// For example, a rule whose Word changed but whose Replacement did not gives Word = local
	/// word, OldWord = server word, Replacement = server replacement, OldReplacement = null.
	/// </summary>
	Ixrelio.Common.Requests.PublishRequest.PublishRequestRule[] GetRulesToUpdate()
	{
		return Rules.Where(q => q.IsSelected).Select(q => new Ixrelio.Common.Requests.PublishRequest.PublishRequestRule() { ID = q.Model.ID, Word = q.ServerModel == null || q.IsWordDifferent ? q.Model.Word : q.ServerModel.Word, OldWord = q.IsWordDifferent ? q.ServerModel?.Word : null, Replacement = q.ServerModel == null || q.IsReplacementDifferent ? q.Model.Replacement : q.ServerModel.Replacement, OldReplacement = q.IsReplacementDifferent ? q.ServerModel?.Replacement : null }).ToArray();
	}
	/// <summary>
	/// Key and Value are handled independently, so changing only Value leaves OldKey null.
	/// </summary>
	Ixrelio.Common.Requests.PublishRequest.PublishRequestVariable[] GetVariablesToUpdate()
	{
		return Variables.Where(q => q.IsSelected).Select(q => new Ixrelio.Common.Requests.PublishRequest.PublishRequestVariable() { ID = q.Model.ID, Key = q.ServerModel == null || q.IsKeyDifferent ? q.Model.Key : q.ServerModel.Key, OldKey = q.IsKeyDifferent ? q.ServerModel?.Key : null, Value = q.ServerModel == null || q.IsValueDifferent ? q.Model.Value : q.ServerModel.Value, OldValue = q.IsValueDifferent ? q.ServerModel?.Value : null }).ToArray();
	}

	/// <summary>
	/// Ticks every queued removal so ToPublishRequest sends all of them; the update arrays are left
	/// as they are. It only affects entries that exist, so it must follow CalculateChanges to have
	/// any effect.
	/// </summary>
	public void SelectAllToRemove()
	{
		foreach (var c in VariablesToRemove)
			c.IsSelected = true;
		foreach (var c in CategoriesToRemove)
			c.IsSelected = true;
		foreach (var c in CommandsToRemove)
			c.IsSelected = true;
		foreach (var c in RulesToRemove)
			c.IsSelected = true;
		foreach (var c in QuestionsToRemove)
			c.IsSelected = true;
		foreach (var c in AnswersToRemove)
			c.IsSelected = true;
	}
}
