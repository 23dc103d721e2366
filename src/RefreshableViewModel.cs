/*
 * Refresh calls the overridable OnRefresh hook, which does nothing by default.
 */
using Jaldenex;

public abstract class RefreshableViewModel : ViewModelBase
{
	public virtual void Refresh()
	{
		OnRefresh();
	}

	public virtual void OnRefresh()
	{
	}
}
