/*
 * Pairs a local Question with its server copy and records whether its value, root flag or
 * connections differ. It preselects the question when anything differs or when there is no server
 * copy.
 */
using Ixrelio.Common.Model;

internal class QuestionComparison : ModelRemovalViewModel<Question>
{
	bool isValueDifferent;
	bool isRootDifferent;
	bool isConnectionsDifferent;

	public QuestionComparison(Question model) : base(model)
	{ }
	
	public QuestionComparison(Question model, Question serverModel) : base(model, serverModel)
	{
		if (ServerModel != null)
		{
			IsRootDifferent = ! model.IsRoot.Equals(ServerModel.IsRoot);
			// Connections and Value are compared with the != operator rather than Equals, so the
			// result follows those types' operator semantics.
			IsConnectionsDifferent = model.Connections != ServerModel.Connections;
			IsValueDifferent = model.Value != ServerModel.Value;
		}
		// This must run after the flags are set. With no server model, the flags stay false, but
		// IsSomethingDifferent is still true, so the question is selected.
		IsSelected = IsSomethingDifferent;
	}

	public bool IsValueDifferent { get { return isValueDifferent; } set { isValueDifferent = value; } }
	public bool IsRootDifferent { get { return isRootDifferent; } set { isRootDifferent = value; } }
	public bool IsConnectionsDifferent { get { return isConnectionsDifferent; } set { isConnectionsDifferent = value; } }
	public bool IsSomethingDifferent { get { return ServerModel == null || IsValueDifferent || IsRootDifferent || IsConnectionsDifferent; } }
}
