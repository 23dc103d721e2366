/*
 * Drives a publish panel for one pack. LoadPackAsync fetches the server copy on a background
 * thread, diffs it with the local pack and then does one of three things: reports that nothing
 * changed, shows the diff, or publishes at once if the diff is very large. SendCurrentPack and
 * Publish upload the shown diff, copy the server's version onto the local pack and pass the
 * returned publications to the transport. One TaskCompletionSource serves the whole instance; only
 * the first result sticks, which is true only after a successful upload. CleanUp must run to
 * detach the transport's Changed handler.
 */
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Ixrelio.Common.Requests.PublishRequest;
using Jaldenex;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

class PublisherViewModel : ViewModelBase
{
	/// <summary>
	/// Возвращает <see cref="Task{TResult}"/>, который выполняется вместе с закрытием публикатора.
	/// </summary>
	public Task PublisherClosedTask => m_taskCompletionSource.Task;

	public SettingsManager Settings => m_settings;

	#region Private members.

	readonly BrowserTransport m_model;
	readonly UserSession m_credentials;
	readonly INotifier m_notificator;
	readonly Logger m_errorLogger;
	readonly SettingsManager m_settings;
	/// <summary>
	/// Created once in the constructor, so after its first result PublisherClosedTask stays
	/// completed for every later load.
	/// </summary>
	readonly TaskCompletionSource<bool> m_taskCompletionSource;

	readonly ICommand m_hideCommand;
	readonly ICommand m_sendCommand;

	bool m_isVisible;
	bool m_isLoadingVisible;

	PackChanges m_pack;

	#endregion

	public PublisherViewModel()
	{
		m_model = AppBootstrap.BrowserTransport;
		m_credentials = AppBootstrap.UserSession;
		m_notificator = AppBootstrap.Messenger;
		m_errorLogger = AppBootstrap.Logger;
		m_settings = AppBootstrap.SettingsRoot;

		m_sendCommand = new RelayCommand(SendCurrentPack);
		m_hideCommand = new RelayCommand(Hide);
		m_taskCompletionSource = new TaskCompletionSource<bool>();

		m_model.Changed += OnPackReceived;
	}

	void OnPackReceived(object sender, EventArgs e)
	{
		// Going through the hide command means any Changed event closes the panel and completes
		// the closed task with false, unless it already has a result.
		HideCommand?.Execute(null);
	}

	public override void CleanUp()
	{
		m_model.Changed -= OnPackReceived;
		base.CleanUp();
	}

	public async Task<bool> LoadPackAsync(Pack currentPack)
	{
		if (currentPack != null)
		{
			// Clears the previous diff so it is not shown while the new one loads.
			Pack = null;

			IsVisible = true;
			IsLoadingVisible = true;

			Pack serverCopy;

			try
			{
				serverCopy = await Task.Run(() =>
				{
					string serverPackJson = AppBootstrap.ApiClient.GetPack(currentPack.ID);

					// Failures in parsing or sorting yield a null server copy that PackChanges
					// still receives. Exceptions from GetPack itself escape to the outer catch.
					try
					{
						Pack serverPack = JsonConvert.DeserializeObject<Pack>(serverPackJson);

						// Commands are ordered inside each category by Order before the categories
						// themselves are ordered.
						foreach (PackCategory category in serverPack.Categories)
							ObservableCollectionExtensions.Sort(category.Commands, command => command.Order);

						ObservableCollectionExtensions.Sort(serverPack.Categories, category => category.Order);

						return serverPack;
					}
					catch
					{
						return null;
					}
				});

				var changes = new PackChanges(currentPack, serverCopy);

				await Task.Run(() => changes.CalculateChanges());

				IsLoadingVisible = false;

				if (changes.ContainsZeroChanges)
				{
					IsVisible = false;
					// The task may already have completed (an earlier hide), so TrySetResult, as in
					// Hide.
					m_taskCompletionSource.TrySetResult(false);
					m_notificator.Notify(ResourceExtensions.GetResource("_ChangesNotFound"), NotificationType.Warning, 3, null, false);
					return false;
				}

				// With 1001 changes, for example, the diff is never shown: everything goes through
				// SelectAllToRemove and is sent at once. False is returned while the unawaited
				// upload is still running.
				if (changes.ChangesCount > 1000)
				{
					changes.SelectAllToRemove();
					Publish(changes.ToPublishRequest());
					return false;
				}

				Pack = changes;
				// HeaderText is derived from Pack, so its change is raised after Pack is set.
				RaisePropertyChangedExplicit("HeaderText");
				return true;
			}
			catch
			{
				m_taskCompletionSource.TrySetResult(false);
				m_notificator.Notify(ResourceExtensions.GetResource("_ConnectionProblems"), NotificationType.Warning, 3, null, false);
				IsLoadingVisible = false;
				return false;
			}
		}

		return false;
	}

	#region Properties.

	public ICommand HideCommand => m_hideCommand;
	public void Hide()
	{
		IsVisible = false;
		m_taskCompletionSource.TrySetResult(false);
	}

	public ICommand SendCommand => m_sendCommand;
	public void SendCurrentPack()
	{
		Publish(Pack.ToPublishRequest());
	}

	/// <summary>
	/// Async void, so callers cannot await it. Every exception is caught and logged here, and the
	/// finally block clears the loader on all paths, including the early return.
	/// </summary>
	async void Publish(PublishRequestPack request)
	{
		try
		{
			IsLoadingVisible = true;

			// An empty request only warns the user; the closed task keeps waiting.
			if (request.IsEmpty)
			{
				m_notificator.Notify(ResourceExtensions.GetResource("_NothingSelected"), NotificationType.Error, 3, null, false);
				return;
			}

			Publication[] publications = await Task.Run(() =>
			{
				try
				{
					// Upload and parse errors alike become null, which leads to a single
					// upload-error message.
					return JsonConvert.DeserializeObject<Publication[]>(AppBootstrap.ApiClient.PublishPack(request));
				}
				catch (Exception ex)
				{
					m_errorLogger.Log(ex, LogLevel.Normal);
					return null;
				}
			});

			if (publications == null)
				m_notificator.Notify(ResourceExtensions.GetResource("_DataUploadError"), NotificationType.Error, 3, null, false);
			else
			{
				m_notificator.Notify(ResourceExtensions.GetResource("_PublicationSentToTheServer"), NotificationType.Information, 3, null, false);

				IsVisible = false;
				m_taskCompletionSource.TrySetResult(true);

				// The author's copy takes the version the server now holds before the publications
				// are shown, so the market refresh does not merge her own pack back and count a download.
				Pack published = await Task.Run(() => JsonConvert.DeserializeObject<Pack>(AppBootstrap.ApiClient.GetPack(request.ID)));
				Pack local = m_settings.Data.Packs.FirstOrDefault(p => p.ID == request.ID);
				if (published != null && local != null)
					local.Version = published.Version;

				m_model.ShowPublications(m_credentials.User.ID, publications);
			}
		}
		catch (Exception ex)
		{
			m_errorLogger.Log(ex, LogLevel.Normal);
		}
		finally
		{
			IsLoadingVisible = false;
		}
	}

	public bool IsVisible
	{
		get => m_isVisible;
		set
		{
			m_isVisible = value;

			// The caption of the second tab follows visibility.
			MainWorkspace.Instance.Tabs[1].Text = m_isVisible ? "_Publisher" : "_Commands";

			RaisePropertyChanged("IsVisible");
		}
	}

	public bool IsLoadingVisible
	{
		get => m_isLoadingVisible;
		set
		{
			m_isLoadingVisible = value;
			RaisePropertyChanged("IsLoadingVisible");
		}
	}

	public PackChanges Pack
	{
		get => m_pack;
		set
		{
			m_pack = value;
			RaisePropertyChanged("Pack");
		}
	}

	/// <summary>
	/// The text is the new-collection resource when there is no server model, otherwise the changes
	/// resource, then a space and the model name.
	/// </summary>
	public string HeaderText =>
			(Pack.ServerModel == null ?
				ResourceExtensions.GetResource("_PublishNewCollection") :
				ResourceExtensions.GetResource("_PublishSomeChanges")) + " " + Pack.Model.Name;
	#endregion
}
