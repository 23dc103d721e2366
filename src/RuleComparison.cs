/*
 * Pairs a local Rule with its server copy and flags whether the word or the replacement differs.
 * It preselects the rule when either differs or there is no server copy.
 */
using Ixrelio.Common.Model;

class RuleComparison : ModelRemovalViewModel<Rule>
{
	bool isWordDifferent;
	bool isReplacementDifferent;

	public RuleComparison(Rule model) : base(model) { }

	public RuleComparison(Rule model, Rule serverModel) : base(model, serverModel)
	{
		if (ServerModel != null)
		{
			// Equals is called on the local values, so Word and Replacement must be non-null
			// whenever a server model is present.
			IsWordDifferent = ! model.Word.Equals(ServerModel.Word);
			IsReplacementDifferent = ! model.Replacement.Equals(ServerModel.Replacement);
		}
		IsSelected = IsSomethingDifferent;
	}

	public bool IsWordDifferent { get { return isWordDifferent; } set { isWordDifferent = value; } }
	public bool IsReplacementDifferent { get { return isReplacementDifferent; } set { isReplacementDifferent = value; } }
	public bool IsSomethingDifferent { get { return ServerModel == null || IsWordDifferent || IsReplacementDifferent; } }
}
