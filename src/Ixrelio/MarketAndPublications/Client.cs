/*
 * A synchronous HTTP client for market, publication, profile, save and authorization endpoints.
 * Most methods append a path and query to Site and call a new WebClientEx, returning the reply
 * text or discarding it. ID and Session hold the signed-in user; _parameters adds them to
 * authenticated requests, so they must be set after authorization and before those calls. When
 * GetUpdates or Authorize fail on name resolution, Site is switched to the IP-based address for
 * all later calls and the exception is rethrown.
 */
using Ixrelio.Common;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Many;
using Ixrelio.Common.Model;
using Ixrelio.Common.Requests;
using Ixrelio.Common.Requests.PublishRequest;
using Jaldenex;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Ixrelio.MarketAndPublications
{
	class Client
	{
		public string Site { get; private set; }
		/// <summary>
		/// This is the fallback base address. FixSslWebException copies it into Site, and every
		/// later request then uses it.
		/// </summary>
		private readonly string _ipSite;
		public Guid ID { get; set; }
		public string Session { get; set; }

		public Client(string site, string ipSite)
		{
			Site = site;
			_ipSite = ipSite;
		}

		/// <summary>
		/// Rebuilt on each use from the current ID, Session and UI culture, which are inserted as
		/// they are; before sign-in ID is Guid.Empty.
		/// </summary>
		private string _parameters => "userID=" + ID + "&session=" + Session + "&culture=" + GuiDev.CurrentCulture;

		private string DownloadString(string s)
		{
			// Each call creates a new WebClientEx with timeout argument 10 and reads Site at that
			// moment, so a switch to the IP address applies to the next request.
			var requestHelper = new WebClientEx(10);
			return requestHelper.DownloadString(Site + s);
		}

		public string GetReputationTop()
		{
			return DownloadString("getReputationTopUsers");
		}
		public string GetDonatedTop()
		{
			return DownloadString("getDonatedTopUsers");
		}
		public string GetSoundsList()
		{
			return DownloadString("SoundsList");
		}

		public void DownloadSound(string sound)
		{
			var wc = new WebClientEx(3);
			// The name is escaped only in the URL; the local copy is saved as sound + ".mp3" under
			// Global.UserSoundPath.
			wc.DownloadFile(Site + "sounds/" + Uri.EscapeDataString(sound) + ".mp3", Path.Combine(Global.UserSoundPath, sound + ".mp3"));
		}


		public string GetIsOnline()
		{
			return DownloadString("Online?" + _parameters);
		}

		public void DownloadPack(Guid id)
		{
			// The reply text is discarded; only a thrown exception tells the caller the request
			// failed.
			DownloadString("downloadpack?packID=" + id + "&" + _parameters);
		}

		public string GetChangelog(int skip, int take)
		{
			// Builds its own query with no user ID or session.
			return DownloadString(string.Format("getchangelog?skip={0}&take={1}&culture={2}", skip, take, GuiDev.CurrentCulture));
		}

		/// <summary>
		/// Example: category Pack, size s and ID x give Site + "Images/Packs/s/" +
		/// x.ToShortString() + ".png". Categories not listed throw ArgumentOutOfRangeException.
		/// </summary>
		public string GetImageSiteId(ChangesGuid ids)
		{
			var url = Site;
			switch (ids.Category)
			{
				case ImageCategory.Pack:
					url += "Images/Packs/";
					break;
				case ImageCategory.Avatar:
					url += "UsersData/Avatars/";
					break;
				case ImageCategory.Misc:
					url += "Images/Misc/";
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			url += ids.Size + "/" + ids.ID.ToShortString() + ".png";
			return url;
		}

		public string GetSiteResource(string s)
		{
			return Site + "resources/" + s;
		}

		public string GetAllNecessaryDataOldFormat(string culture)
		{
			return DownloadString("Data?culture=" + culture);
		}

		public void UpdateProfile(string socialURL)
		{
			DownloadString("UpdateProfile?socialURL=" + socialURL + "&" + _parameters);
		}

		public void Vote(RatingObject ro, int vote)
		{
			// actionType 1 marks packs and 2 marks publications; a RatingObject of neither type
			// sends nothing.
			if (ro is MarketPack)
				DownloadString("vote?actionType=1&value=" + vote + "&objectID=" + ro.ID + "&" + _parameters);
			if (ro is Publication)
				DownloadString("vote?actionType=2&value=" + vote + "&objectID=" + ro.ID + "&" + _parameters);
		}

		public string GetProfilePublications(Guid profileUserID, int skip = 0, int take = 10)
		{
			return DownloadString("ProfilePublications?profileUserID=" + profileUserID + "&skip=" + skip + "&take=" + take + "&" + _parameters);
		}

		public string GetPublications(string culture, int skip = 0, int take = 10)
		{
			// Uses the culture argument in place of _parameters, whose culture is always the
			// current UI culture.
			return DownloadString("Publications?skip=" + skip + "&take=" + take + "&userID=" + ID + "&session=" + Session + "&culture=" + culture);
		}

		public void UploadSave(Stream s, string deviceName)
		{
			// Posts the device name, user, session and the given stream as a multipart form; the
			// caller keeps ownership of the stream.
			RequestHelper.PostMultipart(Site + "UploadSave", new Dictionary<string, object>() { { "deviceName", deviceName }, { "userID", ID }, { "session", Session }, { "save", new FormFile { Stream = s, Name = "Save.zip", ContentType = "image/png" } } });
		}

		public Stream DownloadSave(Guid id)
		{
			var url = Site + "DownloadSave?" + "saveID=" + id + "&" + _parameters;

			// The returned stream is still open, and the caller must dispose it.
			return new WebClientEx(10).OpenRead(url);
		}

		public string PublishPack(PublishRequestPack pack)
		{
			using (var cl = new WebClientEx(10))
			{
				cl.Headers[HttpRequestHeader.ContentType] = "text/plain";
				// The body is PublishRequest serialized to JSON with the current ID and Session,
				// and is sent as text/plain. The server reply comes back unchanged.
				var packString = JsonConvert.SerializeObject(new PublishRequest {Pack = pack, UserID = ID, Session = Session});
				return cl.UploadString(Site + "publish", packString);
			}
		}

		public string GetUpdates()
		{
			try
			{
				var u = new Uri(Site + "getUpdates?version=" + Global.VersionFull);
				var wc = new WebClientEx(3);
				return wc.DownloadString(u);
			}
			catch (WebException ex)
			{
				// On a name-resolution failure Site switches to _ipSite before the rethrow, so a
				// retry by the caller goes to that address.
				FixSslWebException(ex);
				throw;
			}
		}

		public AuthorizationResponse Authorize(string email, string password, string nickname, int timeout = 10)
		{
			try
			{
				// The password goes escaped in the POST body, not the query.
				var site = Site + "Authorize?email=" + Uri.EscapeDataString(email) + "&nickname=" + (nickname == null ? null : Uri.EscapeDataString(nickname)) +
				           "&culture=" + GuiDev.CurrentCulture + "&version=" + Global.VersionFull;
				var requestHelper = new WebClientEx(timeout);
				requestHelper.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
				var responseString = requestHelper.UploadString(site, "password=" + (password == null ? null : Uri.EscapeDataString(password)));
				// Returns the deserialized reply; exceptions other than WebException pass through
				// without touching Site.
				var a = JsonConvert.DeserializeObject<AuthorizationResponse>(responseString);
				return a;
			}
			catch (WebException ex)
			{
				FixSslWebException(ex);
				throw;
			}
		}

		private void FixSslWebException(WebException wex)
		{
			// Only name-resolution failures switch Site; other statuses leave it unchanged, and
			// nothing here switches it back.
			if (wex.Status == WebExceptionStatus.NameResolutionFailure || wex.Status == WebExceptionStatus.ProxyNameResolutionFailure)
			{
				Site = _ipSite;
			}
		}

		public string GetMarketAndPublications(string culture, int skip = 0, int take = 10)
		{
			return DownloadString("Market?" + "skip=" + skip + "&take=" + take +
						  "&userID=" + ID + "&session=" + Session + "&culture=" + culture + "&version=" + Global.VersionFull);
		}
		public string GetUserProfile(Guid userID)
		{
			return DownloadString("UserProfile?userID=" + userID);
		}
		public string GetMarketPack(Guid packID)
		{
			return DownloadString("Pack?packID=" + packID);
		}
		public void SendStatistics(SessionStatistic s)
		{
			// The statistics JSON goes into a form-encoded body together with the session
			// parameters.
			var statstring = "statistics=" + JsonConvert.SerializeObject(s) + "&" + _parameters;
			using (var cl = new WebClientEx(3))
			{
				cl.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
				cl.UploadString(Site + "SendStatistics", statstring);
			}
		}
		public EmailResult CheckEmail(string email)
		{
			try
			{
				var cs = Site + "CheckEmail?" + "email=" + Uri.EscapeUriString(email);
				var responseString = new WebClientEx(3).DownloadString(cs);
				// Only a case-insensitive "true" means Free. Any other reply counts as Busy, and
				// any exception gives Error.
				return responseString.Equals("true", StringComparison.OrdinalIgnoreCase) ? EmailResult.Free : EmailResult.Busy;
			}
			catch
			{
				return EmailResult.Error;
			}
		}
		public EmailResult CheckName(string name)
		{
			try
			{
				// The name is passed through EscapeDataString and follows the same Free, Busy or
				// Error rules as CheckEmail.
				var cs = Site + "CheckName?" + "name=" + Uri.EscapeDataString(name);
				var responseString = new WebClientEx(3).DownloadString(cs);
				return responseString.Equals("true", StringComparison.OrdinalIgnoreCase) ? EmailResult.Free : EmailResult.Busy;
			}
			catch
			{
				return EmailResult.Error;
			}
		}

		public void SendAvatars(string path, out byte[] big, out byte[] little)
		{
			// FileMode.Open throws if the file does not exist. The image is cropped and resized to
			// 256 and to 64, and both are uploaded as PNG parts.
			using (var originalImageStream = new FileStream(path, FileMode.Open))
			using (var avatar = ImageResizeUtil.CropResizeImageStream(originalImageStream, 256))
			using (var miniAvatar = ImageResizeUtil.CropResizeImageStream(originalImageStream, 64))
			{
				RequestHelper.PostMultipart(Site + "SendAvatars", new Dictionary<string, object>() { { "userID", ID }, { "session", Session }, { "avatar", new FormFile { Stream = avatar, Name = "avatar.png", ContentType = "image/png" } }, { "miniavatar", new FormFile { Stream = miniAvatar, Name = "avatar.png", ContentType = "image/png" } } });
				// The bytes are copied after the upload and inside the using blocks, before the
				// streams are disposed.
				big = avatar.ToArray();
				little = miniAvatar.ToArray();
			}
		}
	}
}
