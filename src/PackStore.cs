/*
 * Keeps a paged list of market packs fetched from the server and brings installed packs up to date
 * with newer server versions. RefreshAsync and ResetPacks replace the list with a first page.
 * TryRefreshAsync appends later pages until an empty one marks the list exhausted, and the shared
 * Loading flag keeps these fetches from overlapping. Each batch of shown packs goes through
 * ProcessNewPacksAsync, which waits for local settings and the command index.
 * NotifyPackUpdateAsync then compares versions, and MergeServerCopy and LoadCategory merge a newer
 * server pack into the local copy on the UI thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Jaldenex;
using Newtonsoft.Json;

class PackStore
{
	INotifier Alerts;
	UserSession Session;
	ServerApi Server;
	SettingsManager Settings;
	/// <summary>
	/// Stamped by ResetPacks; RefreshIfStale compares its age with MinTime.
	/// </summary>
	DateTime LastDataSet;
	TimeSpan MinTime;
	Logger AppLogger;
	CommandIndex Index;
	/// <summary>
	/// Set while RefreshAsync or TryRefreshAsync fetches; each clears it in finally, so early
	/// returns and errors cannot leave it set.
	/// </summary>
	bool Loading;
	private readonly ObservableCollection<MarketPack> PacksCollection = new ObservableCollection<MarketPack>();

	public void Initialize(UserSession session, INotifier alerts, ServerApi server, SettingsManager settings, TimeSpan min, Logger logger)
	{
		Session=session;
		Alerts=alerts;
		Server=server;
		Settings=settings;
		MinTime=min;
		AppLogger=logger;
		Index=AppBootstrap.CommandIndex;
	}

	/// <summary>
	/// Set when a next page comes back empty; RefreshAsync and ResetPacks clear it.
	/// </summary>
	private bool _Exhausted;

	public bool IsExhausted
	{
		get
		{
			return this._Exhausted;
		}
		set
		{
			this._Exhausted=value;
		}
	}

	private string _Filter;

	public string CurrentFilter
	{
		get
		{
			return this._Filter;
		}
		set
		{
			this._Filter=value;
		}
	}

	public ObservableCollection<MarketPack> Packs => PacksCollection;

	public void RefreshIfStale()
	{
		if (Loading || Session.LoadState==AppLoadState.Loading)
			return;
		// With a MinTime of five minutes, a non-empty list set three minutes ago is kept, while an
		// empty list is refetched whatever its age.
		if (Packs.Count>0
		&& DateTime.Now-LastDataSet<MinTime)
			return;
		CurrentFilter=LocalizationManager.CurrentLanguage;
		RefreshAsync();
	}

	public async void RefreshAsync()
	{
		if (Loading || Session.LoadState==AppLoadState.Loading)
			return;
		IsExhausted=false;
		Loading=true;
		try
		{
			try
			{
				var packs = await Task.Run(()=> LoadFirstPage());
				// LoadFirstPage returns null after a failure it has already reported; a null or
				// empty result leaves the current list as it is.
				if (packs==null||packs.Length==0)
					return;
				ResetPacks(packs, CurrentFilter);
			}
			catch
			{
				Alerts.Notify(ResourceExtensions.GetResource("_ConnectionProblems"), NotificationType.Error, 3, null, false);
			}
		}
		finally
		{
			Loading=false;
		}
	}

	public async Task<bool> TryRefreshAsync()
	{
		// Only an empty next page returns false, after marking the list exhausted; busy,
		// exhausted, failed and successful calls return true.
		if (Loading || IsExhausted || Session.LoadState==AppLoadState.Loading)
			return true;
		Loading=true;
		try
		{
			try
			{
				var packs = await Task.Run(()=> LoadNextPage());
				if (packs==null)
					return true;
				if (packs.Length==0)
				{
					IsExhausted=true;
					return false;
				}
				// Only the appended packs are checked for local updates.
				Packs.AddRange(packs);
				ProcessNewPacksAsync(packs);
			}
			catch
			{
				Alerts.Notify(ResourceExtensions.GetResource("_ConnectionProblems"), NotificationType.Error, 3, null, false);
			}
		}
		finally
		{
			Loading=false;
		}
		return true;
	}

	public void ResetPacks(MarketPack[] packs, string filter)
	{
		CurrentFilter=filter;
		Packs.Clear();
		Packs.AddRange(packs);
		IsExhausted=false;
		// Restarts the staleness window used by RefreshIfStale.
		LastDataSet=DateTime.Now;
		ProcessNewPacksAsync(packs);
		PacksChanged?.Invoke(this, null);
	}

	public async void ProcessNewPacksAsync(MarketPack[] packs)
	{
		// Polls once a second until settings hold at least one local pack, then waits for the
		// command index, so version checks run against a loaded local list.
		while (Settings.Data.Packs.Count==0)
			await Task.Delay(1000);
		await Index.InitializationTask;
		foreach (MarketPack pack in packs)
			NotifyPackUpdateAsync(pack);
	}

	public async void NotifyPackUpdateAsync(MarketPack ServerPack)
	{
		try
		{
			var LocalPack = Settings.Data.Packs.FirstOrDefault(a=> a.ID==ServerPack.ID);
			// Only an installed pack with a lower local version is merged: local 2 against server
			// 3 merges, while local 3 against server 3 is skipped.
			if (LocalPack==null || LocalPack.Version>=ServerPack.Version)
				return;
			string PackNotificationText = ResourceExtensions.GetResource("_PackUpdated")+" "+LocalPack.Name;
			ServerPack.Downloads++;
			// The fetch and merge run on a worker thread. A DownloadPack failure is ignored, so
			// the notice still follows.
			await Task.Run(()=>
			{
				try
				{
					MergeServerCopy(LocalPack);
					// The version is raised only if the merge did not throw, so a failed merge is
					// retried on a later refresh, with no download recorded and no notice.
					LocalPack.Version=ServerPack.Version;
				}
				catch (Exception e)
				{
					AppLogger.Log(e, LogLevel.Normal);
					throw;
				}
				try
				{
					Server.DownloadPack(LocalPack.ID);
				}
				catch
				{ }
			});
			Alerts.Notify(PackNotificationText, NotificationType.Information, 3, null, false);
			AppLogger.Log(PackNotificationText, NotificationType.Notification, LogLevel.Normal);
		}
		catch (Exception e)
		{
			AppLogger.Log(e, LogLevel.Normal);
		}
	}

	void MergeServerCopy(Pack localPack)
	{
		try
		{
			// Fetching and deserializing stay on the worker thread; only changes to the local pack
			// are marshalled to the UI thread.
			Pack pack = JsonConvert.DeserializeObject<Pack>(Server.GetPack(localPack.ID));
			bool merged = false;
			AppEnvironment.RunOnUiThread(()=>
			{
				foreach (PackCategory category in pack.Categories)
					LoadCategory(category, localPack);

				// Merging is by ID: local items matching a server ID are removed, then all server
				// items are added, so matches are replaced and local-only items stay.
				localPack.Questions.RemoveRange(localPack.Questions.Where(a=> pack.Questions.Any(q=> q.ID==a.ID)).ToArray());
				localPack.Questions.AddRange(pack.Questions);

				localPack.Answers.RemoveRange(localPack.Answers.Where(a=> pack.Answers.Any(q=> q.ID==a.ID)).ToArray());
				localPack.Answers.AddRange(pack.Answers);

				localPack.Rules.RemoveRange(localPack.Rules.Where(a=> pack.Rules.Any(q=> q.ID==a.ID)).ToArray());
				localPack.Rules.AddRange(pack.Rules);

				localPack.Variables.RemoveRange(localPack.Variables.Where(a=> pack.Variables.Any(q=> q.ID==a.ID)).ToArray());
				localPack.Variables.AddRange(pack.Variables);

				// Both levels are re-sorted by Order after the merge.
				foreach (var category in localPack.Categories)
					category.Commands.Sort(a=> a.Order);
				localPack.Categories.Sort(a=> a.Order);
				merged = true;
			}, DispatcherPriority.Normal);
			// RunOnUiThread logs and swallows a failed merge; it is raised here, as a failed fetch
			// is, so the caller keeps the old version.
			if (!merged)
				throw new InvalidOperationException("The server copy of " + localPack.Name + " was not merged.");
		}
		catch (Exception e)
		{
			AppLogger.Log(e, LogLevel.Extended);
			throw;
		}
	}


	/// <summary>
	/// Merges one server category into the local pack. Server commands found locally in any
	/// category are reconciled by State: Local/Overwriten edits keep the server copy in
	/// ServerCommand and offer it (UpdateAvailable), identical ones revert to Remote, and Remote
	/// ones are replaced outright.
	/// </summary>
	private void LoadCategory(PackCategory category, Pack localPack)
	{
		var LocalCategory=localPack.Categories.FirstOrDefault(a=> a.ID==category.ID);
		if (LocalCategory==null)
		{
			// Copied because matched commands may be removed from category.Commands inside the
			// loop.
			var commands = category.Commands.ToArray();
			for (int i = 0;i<commands.Length;i++)
			{
				var command = commands[i];
				var lcommand = localPack.Categories.SelectMany(a=> a.Commands).FirstOrDefault(a=> a.ID==command.ID);
				if (lcommand!=null)
					switch (lcommand.State)
					{
						case CommandState.Overwriten:
						case CommandState.Local:
						case CommandState.UpdateAvailable:
							// A differing local edit is kept and the incoming command is dropped
							// from the new category, so the ID is held once; an identical local
							// copy is removed so the server copy takes its place.
							if (!lcommand.Equals(command))
							{
								lcommand.ServerCommand=command;
								lcommand.State=CommandState.UpdateAvailable;
								category.Commands.Remove(command);
							}
							else
								RemoveCommand(localPack, command.ID);
							break;
						case CommandState.Remote:
							RemoveCommand(localPack, command.ID);
							break;
					}
			}
			// Inserting at Order throws if Order exceeds the current category count; the exception
			// is logged and MergeServerCopy raises the failed merge to its caller.
			localPack.Categories.Insert(category.Order, category);
		}
		else
		{
			if (LocalCategory.Order!=category.Order)
				LocalCategory.Order=category.Order;
			if (LocalCategory.Name!=category.Name)
				LocalCategory.Name=category.Name;
			var commands = category.Commands.ToArray();
			for (int i = 0;i<commands.Length;i++)
			{
				var command = commands[i];
				var localcommand = localPack.Categories.SelectMany(a=> a.Commands).FirstOrDefault(a=> a.ID==command.ID);
				if (localcommand==null)
					LocalCategory.Commands.Add(command);
				else
					switch (localcommand.State)
					{
						case CommandState.Overwriten:
						case CommandState.Local:
						case CommandState.UpdateAvailable:
							if (!localcommand.Equals(command))
							{
								localcommand.ServerCommand=command;
								localcommand.State=CommandState.UpdateAvailable;
							}
							else
								localcommand.State=CommandState.Remote;
							break;
						// A Conflicted command keeps its local content and becomes Remote if it
						// now equals the server copy, otherwise Overwriten.
						case CommandState.Conflicted:
							if (localcommand.Equals(command))
								localcommand.State=CommandState.Remote;
							else
								localcommand.State=CommandState.Overwriten;
							break;
						case CommandState.Remote:
							// Removing it everywhere before adding here also moves a command whose
							// category changed on the server.
							RemoveCommand(localPack, command.ID);
							LocalCategory.Commands.Add(command);
							break;
					}
			}
		}
	}

	private static void RemoveCommand(Pack pack, Guid commandId)
	{
		PackCategory category;
		// Repeats until no category holds the ID: with the ID in two categories, two passes remove
		// it and a third finds none.
		do
		{
			category=pack.Categories.FirstOrDefault(a=> a.Commands.Any(c=> c.ID==commandId));
			category?.Commands.Remove(category.Commands.FirstOrDefault(c=> c.ID==commandId));
		}
		while (category!=null);
	}

	private MarketPack[] LoadFirstPage()
	{
		try
		{
			// The second argument is 0 here and Packs.Count in LoadNextPage, so later requests
			// continue after the packs already held.
			return JsonConvert.DeserializeObject<MarketPack[]>(Server.GetMarket(CurrentFilter, 0, 20));
		}
		catch (Exception e)
		{
			Alerts.Notify(ResourceExtensions.GetResource("_ConnectionProblems"), NotificationType.Error, 3, null, false);
			AppLogger.Log(e, LogLevel.Extended);
			return null;
		}
	}

	private MarketPack[] LoadNextPage()
	{
		try
		{
			return JsonConvert.DeserializeObject<MarketPack[]>(Server.GetMarket(CurrentFilter, Packs.Count, 20));
		}
		catch (Exception e)
		{
			// Unlike LoadFirstPage, this only logs; the null result makes TryRefreshAsync return
			// true and leave the list unchanged.
			AppLogger.Log(e, LogLevel.Extended);
			return null;
		}
	}

	/// <summary>
	/// Raised with null arguments only by ResetPacks; appended pages do not raise it.
	/// </summary>
	public event EventHandler PacksChanged;
}
