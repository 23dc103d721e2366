/*
 * Client for the site's HTTP endpoints, built on WebClientEx with a timeout set per call. Most
 * methods append a path and query to SiteUrl and return the response text. Calls for the signed-in
 * user add ID, Session and the current language through GetAuthQuery, so those must be set first.
 * Uploads send form-encoded, JSON or multipart bodies. When CheckForUpdates or Authorize fails to
 * resolve the host, SiteUrl switches to the fallback address from the constructor, and every later
 * call uses it.
 */
using System;
using System.IO;
using System.Net;
using Jaldenex;
using Newtonsoft.Json;
using Ixrelio.Common.Requests;
using Ixrelio.Common.Requests.PublishRequest;
using Ixrelio.Common.Model;
using Ixrelio.Common.Enums;
using System.Collections.Generic;
using Ixrelio.Common;

class ServerApi
	{
	private string siteUrl;
	public string SiteUrl { get { return siteUrl; } private set { siteUrl = value; } }
	private readonly string fallbackUrl;

	private Guid id;
	public Guid ID { get { return id; } set { id = value; } }

	private string session;
	public string Session { get { return session; } set { session = value; } }

	/// <summary>
	/// ipSite is used only as the replacement address in HandleConnectionError.
	/// </summary>
	public ServerApi(string site, string ipSite)
		{
		SiteUrl = site;
		fallbackUrl = ipSite;
		}

	string GetAuthQuery()
		{
		return "userID=" + ID.ToString() + "&session=" + Session + "&culture=" + LocalizationManager.CurrentLanguage;
		}

	/// <summary>
	/// Each call creates its own client, and exceptions reach the caller unchanged.
	/// </summary>
	string DownloadString(string query)
		{
		var client = new WebClientEx(10);
		return client.DownloadString(SiteUrl + query);
		}

	public string GetReputationTopUsers() => DownloadString("getReputationTopUsers");

	public string GetDonatedTopUsers() => DownloadString("getDonatedTopUsers");

	public string GetSoundsList() => DownloadString("SoundsList");

	/// <summary>
	/// The name is escaped for the URL but used as-is for the local file name.
	/// </summary>
	public void DownloadSound(string name)
		{
		var client = new WebClientEx(3);
		var encodedName = Uri.EscapeDataString(name);
		client.DownloadFile(SiteUrl + "sounds/" + encodedName + ".mp3", Path.Combine(AppEnvironment.SoundsFolder, name + ".mp3"));
		}

	public string CheckOnline() => DownloadString("Online?" + GetAuthQuery());

	/// <summary>
	/// The response is discarded; only the request itself matters.
	/// </summary>
	public void DownloadPack(Guid packId) => DownloadString("downloadpack?" + "packID=" + packId.ToString() + "&" + GetAuthQuery());

	public string GetChangelog(int skip, int take) => DownloadString("getchangelog?skip=" + skip.ToString() + "&take=" + take.ToString() + "&culture=" + LocalizationManager.CurrentLanguage);

	/// <summary>
	/// For example, an Avatar key becomes SiteUrl + "UsersData/Avatars/" + size + "/" + short ID +
	/// ".png"; categories not listed throw.
	/// </summary>
	public string GetImageUrl(ImageKey image)
		{
		var sitePath = SiteUrl;
		switch (image.Category)
			{
			case ImageCategory.Pack:
			case ImageCategory.Publication: sitePath += "Images/Packs/"; break;
			case ImageCategory.User:
			case ImageCategory.Avatar: sitePath += "UsersData/Avatars/"; break;
			case ImageCategory.Misc:
			case ImageCategory.Browsers: sitePath += "Images/Misc/"; break;
			default: throw new ArgumentOutOfRangeException();
			}
		sitePath += image.Size.ToString() + "/" + image.ID.ToShortString() + ".png";
		return sitePath;
		}

	public string GetResourceUrl(string name) => SiteUrl + "resources/" + name;

	public string GetWebSourceUrl(string key) => SiteUrl + "WebSource?key=" + Uri.EscapeDataString(key);

	public string GetWebSourcePhrases(string key) => DownloadString("WebSourcePhrases?key=" + Uri.EscapeDataString(key));

	public string GetData(string culture) => DownloadString("Data?culture=" + culture);

	public void UpdateProfile(string socialUrl) => DownloadString("UpdateProfile?socialURL=" + socialUrl + "&" + GetAuthQuery());

	/// <summary>
	/// actionType 1 marks a market pack and 2 a publication; any other RatingObject type sends
	/// nothing.
	/// </summary>
	public void Vote(RatingObject target, int value)
		{
		if (target is MarketPack) DownloadString("vote?actionType=1&value=" + value.ToString() + "&objectID=" + target.ID.ToString() + "&" + GetAuthQuery());
		if (target is Publication) DownloadString("vote?actionType=2&value=" + value.ToString() + "&objectID=" + target.ID.ToString() + "&" + GetAuthQuery());
		}

	public string GetProfilePublications(Guid profileUserId, int skip = 0, int take = 10) => DownloadString("ProfilePublications?profileUserID=" + profileUserId.ToString() + "&skip=" + skip.ToString() + "&take=" + take.ToString() + "&" + GetAuthQuery());

	/// <summary>
	/// Builds the auth fields itself so the caller's culture replaces the current language.
	/// </summary>
	public string GetPublications(string culture, int skip = 0, int take = 10) => DownloadString("Publications?skip=" + skip.ToString() + "&take=" + take.ToString() + "&userID=" + ID.ToString() + "&session=" + Session + "&culture=" + culture);

	/// <summary>
	/// ID and session travel as multipart form fields next to the file instead of in the query.
	/// </summary>
	public void UploadSave(Stream save, string deviceName)
		{
		var form = new Dictionary<string, object>();
		form["deviceName"] = deviceName;
		form["userID"] = ID;
		form["session"] = Session;
		form["save"] = new FormFile() { Stream = save, Name = "Save.zip", ContentType = "image/png" };
		RequestHelper.PostMultipart(SiteUrl + "UploadSave", form);
		}

	/// <summary>
	/// The caller owns the returned stream and must dispose it.
	/// </summary>
	public Stream OpenSaveStream(Guid saveId)
		{
		var url = SiteUrl + "DownloadSave?" + "saveID=" + saveId.ToString() + "&" + GetAuthQuery();
		var client = new WebClientEx(10);
		return client.OpenRead(url);
		}

	/// <summary>
	/// The whole request, credentials included, is serialized with Json.NET into the body; the
	/// server's reply is returned as text.
	/// </summary>
	public string PublishPack(PublishRequestPack pack)
		{
		using (var client = new WebClientEx(10))
			{
			client.Headers[HttpRequestHeader.ContentType] = "text/plain";
			PublishRequest request = new PublishRequest(){Pack = pack, UserID = ID, Session = Session};
			return client.UploadString(SiteUrl + "publish", JsonConvert.SerializeObject(request));
			}
		}

	/// <summary>
	/// Only a WebException can trigger the fallback, and it is rethrown so the caller still sees
	/// the failure.
	/// </summary>
	public string CheckForUpdates() { try { return new WebClientEx(3).DownloadString(new Uri(SiteUrl + "getUpdates?version=" + AppEnvironment.Version)); } catch (WebException ex) { HandleConnectionError(ex); throw; } }

	/// <summary>
	/// The JSON reply is deserialized into AuthorizationResponse; a null nickname gives an empty
	/// query value.
	/// </summary>
	public AuthorizationResponse Authorize(string email, string password, string nickname, int timeout = 10)
		{
		try
			{
			// The password goes in the POST body, not the query, so it stays out of server and proxy logs.
			string url = SiteUrl + "Authorize?email=" + Uri.EscapeDataString(email) + "&nickname=" + (nickname == null ? null : Uri.EscapeDataString(nickname)) + "&culture=" + LocalizationManager.CurrentLanguage + "&version=" + AppEnvironment.Version;
			using (var client = new WebClientEx(timeout))
				{
				client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
				return JsonConvert.DeserializeObject<AuthorizationResponse>(client.UploadString(url, "password=" + (password == null ? null : Uri.EscapeDataString(password))));
				}
			}
		catch (WebException ex)
			{
			HandleConnectionError(ex);
			throw;
			}
		}

	/// <summary>
	/// Only DNS failures switch the address; timeouts and HTTP errors leave SiteUrl as it is, and
	/// the switch lasts for the life of this instance.
	/// </summary>
	private void HandleConnectionError(WebException error)
		{
		if (error.Status == WebExceptionStatus.NameResolutionFailure || error.Status == WebExceptionStatus.ProxyNameResolutionFailure)
			SiteUrl = fallbackUrl;
		}

	public string GetMarket(string culture, int skip = 0, int take = 10)
		{
		return DownloadString("Market?skip=" + skip.ToString() + "&take=" + take.ToString() + "&userID=" + ID.ToString() + "&session=" + Session + "&culture=" + culture + "&version=" + AppEnvironment.Version);
		}

	public string GetUserProfile(Guid userId) => DownloadString("UserProfile?userID=" + userId.ToString());

	public string GetPack(Guid packId) => DownloadString("Pack?packID=" + packId.ToString());

	/// <summary>
	/// The statistics go as JSON in one form field, with the auth fields in the same body.
	/// </summary>
	public void SendStatistics(SessionStatistic statistic)
		{
		var body = "statistics=" + JsonConvert.SerializeObject(statistic) + "&" + GetAuthQuery();
		using (var client = new WebClientEx(3))
			{
			client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
			client.UploadString(SiteUrl + "SendStatistics", body);
			}
		}

    /// <summary>
    /// "true" in any case means Valid and any other reply means Invalid; an exception gives Error,
    /// so callers can tell a network failure from a taken address.
    /// </summary>
    public CheckResult CheckEmailAvailable(string email)
        {
        try
            {
            string url = SiteUrl + "CheckEmail?email=" + Uri.EscapeDataString(email);
            return new WebClientEx(3).DownloadString(url).Equals("true", StringComparison.OrdinalIgnoreCase) ? CheckResult.Valid : CheckResult.Invalid;
            }
        catch
            {
            return CheckResult.Error;
            }
        }

    public CheckResult CheckNameAvailable(string name)
    	{
        try
            {
            string url = SiteUrl + "CheckName?name=" + Uri.EscapeDataString(name);
            return new WebClientEx(3).DownloadString(url).Equals("true", StringComparison.OrdinalIgnoreCase) ? CheckResult.Valid : CheckResult.Invalid;
            }
        catch
            {
            return CheckResult.Error;
            }
    	}

	/// <summary>
	/// Both the 256 and the 64 crop are made from the same open file, both are uploaded in one
	/// request, and their bytes are then returned through the out parameters.
	/// </summary>
	public void UploadAvatars(string path, out byte[] avatar, out byte[] miniAvatar)
		{
		using (var file = new FileStream(path, FileMode.Open))
			using (var large = ImageResizeUtil.CropResizeImageStream(file, 256))
				using (var small = ImageResizeUtil.CropResizeImageStream(file, 64))
					{
					var form = new Dictionary<string, object>();
					form["userID"] = ID;
					form["session"] = Session;
					form["avatar"] = new FormFile() { Stream = large, Name = "avatar.png", ContentType = "image/png" };
					form["miniavatar"] = new FormFile() { Stream = small, Name = "avatar.png", ContentType = "image/png" };
					RequestHelper.PostMultipart(SiteUrl + "SendAvatars", form);
					avatar = large.ToArray();
					miniAvatar = small.ToArray();
					}
		}
	}
