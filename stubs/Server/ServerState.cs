// Stand-in for the product's web service (its source is not among the project's sources):
// the in-memory state of the stand-in server — users and sessions, packs and their market
// records, publications, votes, statistics, saves and dumps — and the work done on them.
// Sign-in is a plain stand-in (no real security) and there is no payment logic.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Ixrelio.Common.Requests.PublishRequest;
using Newtonsoft.Json;

namespace Ixrelio.Server
{
    /// <summary>A registered user as the server keeps it.</summary>
    public sealed class ServerUser
    {
        public Guid ID;
        public string Email;
        public string Name;
        public string PasswordHash;
        public string Session;
        public string Culture;
        public string SocialUrl;
        public DateTime RegistrationDate;
        public DateTime LastSeen;
        public double Donated;
        public byte[] Avatar;
        public byte[] MiniAvatar;
        public readonly List<SessionStatistic> Statistics = new List<SessionStatistic>();
    }

    /// <summary>A pack as the server keeps it: the content plus its market record.</summary>
    public sealed class ServerPack
    {
        public Pack Pack;
        public Guid CreatedBy;
        public bool IsDefault;
        public int Downloads;
        public DateTime Updated;
    }

    public sealed class ServerPublication
    {
        public Guid ID;
        public Guid PackID;
        public Guid CreatedBy;
        public string Culture;
        public string Value;
        public DateTime CreationDate;
    }

    /// <summary>A save uploaded by UploadSave; its content is read back by DownloadSave.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class ServerSave
    {
        [JsonProperty("ID")] public Guid ID { get; set; }
        [JsonProperty("DeviceName")] public string DeviceName { get; set; }
        [JsonProperty("Date")] public DateTime Date { get; set; }
        [JsonProperty("Size")] public long Size { get; set; }
        public Guid UserID;
        public byte[] Content;
    }

    public sealed class ServerDump
    {
        public string Reason;
        public string DeviceName;
        public string Email;
        public DateTime Date;
        public byte[] Content;
    }

    public enum AuthorizeOutcome
    {
        SignedIn,
        Registered,
        WrongPassword,
        NameTaken,
        MissingData
    }

    public sealed class ServerState
    {
        public const int MarketActionType = 1;
        public const int PublicationActionType = 2;

        /// <summary>A user counts as online this long after the last request that named their session.</summary>
        public static readonly TimeSpan OnlineWindow = TimeSpan.FromMinutes(5);

        readonly object gate = new object();
        readonly Dictionary<Guid, ServerUser> users = new Dictionary<Guid, ServerUser>();
        readonly Dictionary<Guid, ServerPack> packs = new Dictionary<Guid, ServerPack>();
        readonly List<ServerPublication> publications = new List<ServerPublication>();
        // object ID -> (user ID -> +1 / -1)
        readonly Dictionary<Guid, Dictionary<Guid, int>> votes = new Dictionary<Guid, Dictionary<Guid, int>>();
        readonly Dictionary<Guid, ServerSave> saves = new Dictionary<Guid, ServerSave>();
        readonly List<ServerDump> dumps = new List<ServerDump>();
        // connect key of a device -> phrases typed on its web-source page, not yet fetched
        readonly Dictionary<string, List<string>> webSource = new Dictionary<string, List<string>>();

        #region users

        static string Hash(string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? "")));
        }

        ServerUser FindByEmail(string email) => users.Values.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));

        ServerUser FindByName(string name) => users.Values.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));

        public bool IsEmailFree(string email)
        {
            lock (gate) return !string.IsNullOrWhiteSpace(email) && FindByEmail(email.Trim()) == null;
        }

        public bool IsNameFree(string name)
        {
            lock (gate) return !string.IsNullOrWhiteSpace(name) && FindByName(name.Trim()) == null;
        }

        /// <summary>
        /// Not a real sign-in: a new e-mail with a nickname and a password is registered, a known
        /// e-mail with its password gets a new session. Anything else fails.
        /// </summary>
        public AuthorizeOutcome Authorize(string email, string password, string nickname, string culture, out ServerUser user)
        {
            user = null;
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
                return AuthorizeOutcome.MissingData;
            email = email.Trim();
            lock (gate)
            {
                var known = FindByEmail(email);
                if (known != null)
                {
                    if (known.PasswordHash != Hash(password))
                        return AuthorizeOutcome.WrongPassword;
                    // The session a known user already has is answered again, so sign-ins on
                    // several devices do not end one another's sessions.
                    if (string.IsNullOrEmpty(known.Session))
                        known.Session = Guid.NewGuid().ToString("N");
                    if (!string.IsNullOrEmpty(culture)) known.Culture = culture;
                    known.LastSeen = DateTime.UtcNow;
                    user = known;
                    return AuthorizeOutcome.SignedIn;
                }
                if (string.IsNullOrWhiteSpace(nickname))
                    return AuthorizeOutcome.MissingData;
                if (FindByName(nickname.Trim()) != null)
                    return AuthorizeOutcome.NameTaken;
                user = new ServerUser
                {
                    ID = Guid.NewGuid(),
                    Email = email,
                    Name = nickname.Trim(),
                    PasswordHash = Hash(password),
                    Session = Guid.NewGuid().ToString("N"),
                    Culture = culture,
                    RegistrationDate = DateTime.UtcNow,
                    LastSeen = DateTime.UtcNow
                };
                users[user.ID] = user;
                return AuthorizeOutcome.Registered;
            }
        }

        /// <summary>The user whose ID and session match, or null; a match marks the user online.</summary>
        public ServerUser Authenticate(string userId, string session, string culture = null)
        {
            if (!Guid.TryParse(userId, out var id) || string.IsNullOrEmpty(session))
                return null;
            lock (gate)
            {
                if (!users.TryGetValue(id, out var user) || user.Session != session)
                    return null;
                user.LastSeen = DateTime.UtcNow;
                if (!string.IsNullOrEmpty(culture)) user.Culture = culture;
                return user;
            }
        }

        public void UpdateProfile(ServerUser user, string socialUrl)
        {
            lock (gate) user.SocialUrl = socialUrl;
        }

        public void SetAvatars(ServerUser user, byte[] avatar, byte[] miniAvatar)
        {
            lock (gate)
            {
                if (avatar != null) user.Avatar = avatar;
                if (miniAvatar != null) user.MiniAvatar = miniAvatar;
            }
        }

        public byte[] FindAvatar(Guid userId, bool small)
        {
            lock (gate)
            {
                if (!users.TryGetValue(userId, out var u)) return null;
                return small ? (u.MiniAvatar ?? u.Avatar) : (u.Avatar ?? u.MiniAvatar);
            }
        }

        int ReputationOf(Guid userId)
        {
            int rank = 0;
            foreach (var p in packs.Values.Where(p => p.CreatedBy == userId)) rank += RankOf(p.Pack.ID);
            foreach (var p in publications.Where(p => p.CreatedBy == userId)) rank += RankOf(p.ID);
            return rank;
        }

        User ToUser(ServerUser u)
        {
            if (u == null) return null;
            return new User
            {
                ID = u.ID,
                Name = u.Name,
                RegistrationDate = u.RegistrationDate,
                Reputation = ReputationOf(u.ID),
                Donated = u.Donated
            };
        }

        public List<User> Online()
        {
            lock (gate)
            {
                var since = DateTime.UtcNow - OnlineWindow;
                return users.Values.Where(u => u.LastSeen >= since).OrderBy(u => u.Name, StringComparer.OrdinalIgnoreCase).Select(ToUser).ToList();
            }
        }

        public List<User> TopByReputation(int take)
        {
            lock (gate)
                return users.Values.Select(ToUser).Where(u => u.Reputation > 0).OrderByDescending(u => u.Reputation).ThenBy(u => u.Name).Take(take).ToList();
        }

        public List<User> TopByDonations(int take)
        {
            lock (gate)
                return users.Values.Where(u => u.Donated > 0).OrderByDescending(u => u.Donated).ThenBy(u => u.Name).Take(take).Select(ToUser).ToList();
        }

        public UserProfile GetProfile(Guid userId)
        {
            lock (gate)
            {
                if (!users.TryGetValue(userId, out var u)) return null;
                var user = ToUser(u);
                return new UserProfile
                {
                    ID = u.ID,
                    Name = u.Name,
                    Reputation = user.Reputation,
                    Donated = u.Donated,
                    TextDictated = u.Statistics.Sum(s => s.TextDictated),
                    VoiceCommandsDone = u.Statistics.Sum(s => s.VoiceCommandsDone),
                    WebsiteCommandsDone = u.Statistics.Sum(s => s.WebsiteCommandsDone),
                    CommunicationsDone = u.Statistics.Sum(s => s.CommunicationsDone)
                };
            }
        }

        #endregion

        #region statistics, saves, dumps

        public void AddStatistic(ServerUser user, SessionStatistic statistic)
        {
            lock (gate) user.Statistics.Add(statistic);
        }

        public ServerSave AddSave(ServerUser user, string deviceName, byte[] content)
        {
            var save = new ServerSave { ID = Guid.NewGuid(), UserID = user.ID, DeviceName = deviceName, Date = DateTime.UtcNow, Size = content.LongLength, Content = content };
            lock (gate) saves[save.ID] = save;
            return save;
        }

        public ServerSave FindSave(ServerUser user, Guid saveId)
        {
            lock (gate) return saves.TryGetValue(saveId, out var s) && s.UserID == user.ID ? s : null;
        }

        public int AddDump(ServerDump dump)
        {
            lock (gate)
            {
                dumps.Add(dump);
                return dumps.Count;
            }
        }

        #endregion

        #region web source

        /// <summary>Keeps a phrase typed on the web-source page of a device until the device fetches it.</summary>
        public void AddWebSourcePhrase(string key, string phrase)
        {
            lock (gate)
            {
                if (!webSource.TryGetValue(key, out var list))
                    webSource[key] = list = new List<string>();
                list.Add(phrase);
            }
        }

        /// <summary>The phrases waiting for a device, oldest first; they are handed out once.</summary>
        public string[] TakeWebSourcePhrases(string key)
        {
            lock (gate)
            {
                if (!webSource.TryGetValue(key, out var list)) return new string[0];
                webSource.Remove(key);
                return list.ToArray();
            }
        }

        #endregion

        #region votes

        int RankOf(Guid objectId) => votes.TryGetValue(objectId, out var v) ? v.Values.Sum() : 0;

        void FillRating(RatingObject target, Guid objectId, Guid? viewer)
        {
            votes.TryGetValue(objectId, out var v);
            target.Likes = v?.Values.Count(x => x > 0) ?? 0;
            target.Dislikes = v?.Values.Count(x => x < 0) ?? 0;
            target.Rank = target.Likes - target.Dislikes;
            target.Voted = viewer.HasValue && v != null && v.TryGetValue(viewer.Value, out var mine) ? mine : 0;
        }

        /// <summary>
        /// One vote per user and object: a positive value likes, a negative one dislikes, zero
        /// withdraws. Returns the object with its new rating as the voter sees it, or null for an
        /// unknown object or action type.
        /// </summary>
        public RatingObject Vote(ServerUser user, int actionType, Guid objectId, int value)
        {
            lock (gate)
            {
                bool known = actionType == MarketActionType ? packs.TryGetValue(objectId, out var p) && p.CreatedBy != Guid.Empty
                           : actionType == PublicationActionType && publications.Any(x => x.ID == objectId);
                if (!known) return null;
                if (!votes.TryGetValue(objectId, out var v))
                    votes[objectId] = v = new Dictionary<Guid, int>();
                if (value == 0) v.Remove(user.ID);
                else v[user.ID] = Math.Sign(value);
                return actionType == MarketActionType ? ToMarketPack(packs[objectId], user.ID) : ToPublication(publications.First(x => x.ID == objectId), user.ID);
            }
        }

        #endregion

        #region packs and publications

        static T Copy<T>(T value) => value == null ? value : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

        static bool CultureMatches(string culture, string filter) => string.IsNullOrEmpty(filter) || string.Equals(culture, filter, StringComparison.OrdinalIgnoreCase);

        MarketPack ToMarketPack(ServerPack p, Guid? viewer)
        {
            var m = new MarketPack
            {
                ID = p.Pack.ID,
                Name = p.Pack.Name,
                Culture = p.Pack.Culture,
                Version = p.Pack.Version,
                Downloads = p.Downloads,
                CreatedBy = users.TryGetValue(p.CreatedBy, out var u) ? ToUser(u) : null
            };
            FillRating(m, p.Pack.ID, viewer);
            return m;
        }

        Publication ToPublication(ServerPublication p, Guid? viewer)
        {
            var m = new Publication
            {
                ID = p.ID,
                Value = p.Value,
                CreationDate = p.CreationDate,
                Status = PublicationStatus.Approved,
                CreatedBy = users.TryGetValue(p.CreatedBy, out var u) ? ToUser(u) : null
            };
            FillRating(m, p.ID, viewer);
            return m;
        }

        /// <summary>Adds packs read from a data file as the default packs of their culture.</summary>
        public void SeedDefaultPacks(IEnumerable<Pack> seed, string culture)
        {
            lock (gate)
                foreach (var pack in seed.Where(x => x != null))
                {
                    if (string.IsNullOrEmpty(pack.Culture)) pack.Culture = culture;
                    packs[pack.ID] = new ServerPack { Pack = pack, IsDefault = true, Updated = DateTime.UtcNow };
                }
        }

        /// <summary>Published packs of a culture (all cultures when empty), best rated first, then newest.</summary>
        public MarketPack[] Market(string culture, int skip, int take, Guid? viewer)
        {
            lock (gate)
                return packs.Values.Where(p => p.CreatedBy != Guid.Empty && CultureMatches(p.Pack.Culture, culture))
                    .OrderByDescending(p => RankOf(p.Pack.ID)).ThenByDescending(p => p.Updated).ThenBy(p => p.Pack.ID)
                    .Skip(Math.Max(0, skip)).Take(Math.Max(0, take)).Select(p => ToMarketPack(p, viewer)).ToArray();
        }

        public Publication[] Publications(string culture, Guid? author, int skip, int take, Guid? viewer)
        {
            lock (gate)
                return publications.Where(p => CultureMatches(p.Culture, culture) && (!author.HasValue || p.CreatedBy == author.Value))
                    .OrderByDescending(p => p.CreationDate).ThenBy(p => p.ID)
                    .Skip(Math.Max(0, skip)).Take(Math.Max(0, take)).Select(p => ToPublication(p, viewer)).ToArray();
        }

        public Pack GetPack(Guid id)
        {
            lock (gate) return packs.TryGetValue(id, out var p) ? Copy(p.Pack) : null;
        }

        public Pack[] DefaultPacks(string culture)
        {
            lock (gate)
                return packs.Values.Where(p => p.IsDefault && CultureMatches(p.Pack.Culture, culture)).Select(p => Copy(p.Pack)).ToArray();
        }

        /// <summary>Counts a download; false for an unknown pack.</summary>
        public bool CountDownload(Guid id)
        {
            lock (gate)
            {
                if (!packs.TryGetValue(id, out var p)) return false;
                p.Downloads++;
                return true;
            }
        }

        /// <summary>
        /// Applies a publish request to the stored copy of its pack (a new pack is created in the
        /// publisher's culture), raises the pack's version, and records the request as a
        /// publication, which is returned.
        /// </summary>
        public Publication[] Publish(ServerUser user, PublishRequestPack request)
        {
            if (request == null || request.ID == Guid.Empty)
                throw new ArgumentException("The publish request names no pack.");
            lock (gate)
            {
                if (!packs.TryGetValue(request.ID, out var stored))
                {
                    stored = new ServerPack
                    {
                        Pack = new Pack
                        {
                            ID = request.ID,
                            Name = request.Name,
                            Culture = user.Culture,
                            Version = 0,
                            IsEnabled = true,
                            Categories = new ObservableCollection<PackCategory>(),
                            Questions = new ObservableCollection<Question>(),
                            Answers = new ObservableCollection<Answer>(),
                            Rules = new ObservableCollection<Rule>(),
                            Variables = new ObservableCollection<StaticVariable>()
                        }
                    };
                    packs[request.ID] = stored;
                }
                if (stored.CreatedBy == Guid.Empty)
                    stored.CreatedBy = user.ID;

                var pack = stored.Pack;
                EnsureCollections(pack);
                PackChanges.Apply(pack, request);
                pack.Version++;
                stored.Updated = DateTime.UtcNow;

                var publication = new ServerPublication
                {
                    ID = Guid.NewGuid(),
                    PackID = pack.ID,
                    CreatedBy = user.ID,
                    Culture = pack.Culture,
                    Value = JsonConvert.SerializeObject(request),
                    CreationDate = DateTime.UtcNow
                };
                publications.Add(publication);
                return new[] { ToPublication(publication, user.ID) };
            }
        }

        static void EnsureCollections(Pack pack)
        {
            if (pack.Categories == null) pack.Categories = new ObservableCollection<PackCategory>();
            if (pack.Questions == null) pack.Questions = new ObservableCollection<Question>();
            if (pack.Answers == null) pack.Answers = new ObservableCollection<Answer>();
            if (pack.Rules == null) pack.Rules = new ObservableCollection<Rule>();
            if (pack.Variables == null) pack.Variables = new ObservableCollection<StaticVariable>();
            foreach (var c in pack.Categories)
                if (c.Commands == null) c.Commands = new ObservableCollection<IxrelioCommand>();
        }

        #endregion
    }

    /// <summary>Applies the changes of a PublishRequestPack to a stored Pack.</summary>
    public static class PackChanges
    {
        static IEnumerable<T> Items<T>(IEnumerable<T> list) => list ?? Enumerable.Empty<T>();

        static T FindOrAdd<T>(IList<T> list, Func<T, bool> match, Func<T> create)
        {
            var item = list.FirstOrDefault(match);
            if (item == null)
                list.Add(item = create());
            return item;
        }

        static void RemoveWhere<T>(IList<T> list, Func<T, bool> match)
        {
            foreach (var item in list.Where(match).ToList())
                list.Remove(item);
        }

        public static void Apply(Pack pack, PublishRequestPack request)
        {
            if (!string.IsNullOrWhiteSpace(request.Name))
                pack.Name = request.Name;

            // Removals first, so an item that is removed and sent again in one request ends up present.
            foreach (var c in Items(request.CommandsToRemove))
                foreach (var category in pack.Categories)
                    RemoveWhere(category.Commands, x => x.ID == c.ID);
            foreach (var c in Items(request.CategoriesToRemove))
                RemoveWhere(pack.Categories, x => x.ID == c.ID);
            foreach (var q in Items(request.QuestionsToRemove))
                RemoveWhere(pack.Questions, x => x.ID == q.ID);
            foreach (var a in Items(request.AnswersToRemove))
                RemoveWhere(pack.Answers, x => x.ID == a.ID);
            foreach (var r in Items(request.RulesToRemove))
                RemoveWhere(pack.Rules, x => x.ID == r.ID);
            foreach (var v in Items(request.VariablesToRemove))
                RemoveWhere(pack.Variables, x => x.ID == v.ID);

            foreach (var c in Items(request.Categories))
                ApplyCategory(pack, c);

            foreach (var q in Items(request.Questions))
            {
                var question = FindOrAdd(pack.Questions, x => x.ID == q.ID, () => new Question { ID = q.ID, IsEnabled = true });
                question.Value = q.Value;
                question.Connections = q.Connections;
                question.IsRoot = q.IsRoot;
            }

            foreach (var a in Items(request.Answers))
            {
                var answer = FindOrAdd(pack.Answers, x => x.ID == a.ID, () => new Answer { ID = a.ID, IsEnabled = true });
                answer.Connections = a.Connections;
                answer.ActionsArray = a.ActionsArray == null ? new List<CommandAction>() : a.ActionsArray.ToList();
            }

            foreach (var r in Items(request.Rules))
            {
                var rule = FindOrAdd(pack.Rules, x => x.ID == r.ID, () => new Rule { ID = r.ID });
                rule.Word = r.Word;
                rule.Replacement = r.Replacement;
            }

            foreach (var v in Items(request.Variables))
            {
                var variable = FindOrAdd(pack.Variables, x => x.ID == v.ID, () => new StaticVariable { ID = v.ID });
                variable.Key = v.Key;
                variable.Value = v.Value;
            }
        }

        static void ApplyCategory(Pack pack, PublishRequestCategory c)
        {
            var category = pack.Categories.FirstOrDefault(x => x.ID == c.ID);
            if (category == null)
            {
                category = new PackCategory { ID = c.ID, Name = c.Name, Commands = new ObservableCollection<IxrelioCommand>() };
                pack.Categories.Add(category);
            }
            if (c.Name != null) category.Name = c.Name;
            if (c.Order.HasValue) category.Order = c.Order.Value;

            foreach (var rc in Items(c.Commands))
            {
                // A command is matched by ID in any category, so a command moved between categories moves here too.
                var command = pack.Categories.SelectMany(x => x.Commands).FirstOrDefault(x => x.ID == rc.ID);
                if (command == null)
                    command = new IxrelioCommand { ID = rc.ID, IsEnabled = true };
                foreach (var other in pack.Categories)
                    RemoveWhere(other.Commands, x => x.ID == rc.ID);
                category.Commands.Add(command);

                command.Order = rc.Order;
                command.Phrases = rc.Phrases == null ? new List<string>() : rc.Phrases.ToList();
                command.Actions = new ObservableCollection<CommandAction>(Items(rc.Actions));
            }
        }
    }
}
