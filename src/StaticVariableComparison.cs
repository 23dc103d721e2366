/*
 * Pairs a local StaticVariable with its server copy and flags key and value differences. The
 * two-model constructor selects the variable when either differs or no server copy exists.
 */
using Ixrelio.Common.Model;

class StaticVariableComparison : ModelRemovalViewModel<StaticVariable>
{
	bool isKeyDifferent;
	bool isValueDifferent;

	public StaticVariableComparison(StaticVariable model) : base(model) { }

	public StaticVariableComparison(StaticVariable model, StaticVariable serverModel) : base(model, serverModel)
	{
		if (ServerModel != null)
		{
			IsKeyDifferent = ! model.Key.Equals(ServerModel.Key);
			IsValueDifferent = ! model.Value.Equals(ServerModel.Value);
		}
		IsSelected = IsSomethingDifferent;
	}

	public bool IsKeyDifferent { get { return isKeyDifferent; } set { isKeyDifferent = value; } }
	public bool IsValueDifferent { get { return isValueDifferent; } set { isValueDifferent = value; } }
	/// <summary>
	/// A missing server model counts as a difference, so a variable that exists only locally
	/// reports true even though both flags are false.
	/// </summary>
	public bool IsSomethingDifferent { get { return ServerModel == null || IsKeyDifferent || IsValueDifferent; } }
}
