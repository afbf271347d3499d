// Stand-in for the game's HTTP server (the .php/.txt URLs in src/NetworkManager.cs), written from
// what src/ calls and how its callers parse the replies. All state is kept in memory.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace StandIn
{
    /// <summary>One user record, in the fields (and field names) of src/UserData.cs.</summary>
    public class UserRecord
    {
        public int unique_id;
        public string player_id = "";
        public string nickname = "";
        public string todohuken = "";
        public int isban;
        public uint player_point;
        public int chara_hash = -1;
        public short chara_type;
        public short rate;
        public uint wincount;
        public uint losecount;
        public int is_gm;

        public UserRecord Clone() => (UserRecord)MemberwiseClone();
    }

    /// <summary>The campaign, in the fields of src/CampaignData.cs.</summary>
    public class CampaignSettings
    {
        public int campaign_id = -1;
        public string campaign_title = "";
        public string campaign_startDate = "";
        public string campaign_endDate = "";
        public string campaign_url = "";
    }

    /// <summary>settings.json: what the real server's operator would set.</summary>
    public class Settings
    {
        public string currentVersion = "1.0.4";
        public string theKey = "YOUR_API_KEY";
        public int sessionTimeoutSeconds = 1440;
        public short defaultRate = 1500;
        public int rankingLimit = 100;
        public bool maintenance;
        public string[] gmIds = new string[0];
        public int[] pointTable = { 0, 20, 40, 60, 100, 200, 300, 400, 600, 800, 1000, 1200, 1500, 2000, 3000, 5000, 10000, 20000, 30000, 40000, 40000 };
        public CampaignSettings campaign = new CampaignSettings();
    }

    public class Account
    {
        public string Password;
        public string BanUntil;     // the date text as execBan.php got it; null when not banned
        public UserRecord User;
    }

    public class Report
    {
        public string From, Title, Content;
    }

    public class CampaignEntry
    {
        public int CampaignId;
        public string SessionPlayerId, PlayerId, TwitterId;
    }

    public class GameServerStandIn
    {
        public const string CookieName = "NEKOSESSID";
        const string Prefix = "/NekoSensha/";

        static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        readonly object _lock = new object();
        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        readonly Dictionary<string, (string Id, DateTime LastSeen)> _sessions = new Dictionary<string, (string, DateTime)>();
        int _nextUniqueId = 1;

        public Settings Settings { get; }
        public List<Report> Reports { get; } = new List<Report>();
        public List<CampaignEntry> CampaignEntries { get; } = new List<CampaignEntry>();
        readonly List<string> _asked = new List<string>();

        /// <summary>How many requests a URL (the part after /NekoSensha/) has had.</summary>
        public int Asked(string name)
        {
            lock (_lock) { return _asked.Count(n => n == name); }
        }

        GameServerStandIn(Settings settings)
        {
            Settings = settings;
        }

        /// <summary>Reads settings.json (settingsPath, else env GAME_SERVER_SETTINGS, else next to
        /// the assembly; built-in defaults when missing) and starts listening on 127.0.0.1:port.</summary>
        public static GameServerStandIn Start(int port, string settingsPath = null)
        {
            settingsPath ??= Environment.GetEnvironmentVariable("GAME_SERVER_SETTINGS");
            settingsPath ??= Path.Combine(AppContext.BaseDirectory, "settings.json");
            Settings settings = File.Exists(settingsPath)
                ? JsonSerializer.Deserialize<Settings>(File.ReadAllText(settingsPath), JsonOptions)
                : new Settings();
            return Start(port, settings);
        }

        public static GameServerStandIn Start(int port, Settings settings)
        {
            var server = new GameServerStandIn(settings ?? new Settings());
            server._listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            server._listener.Start();
            new Thread(server.Loop) { IsBackground = true, Name = "GameServerStandIn" }.Start();
            Console.WriteLine($"[GameServer] listening on http://127.0.0.1:{port}{Prefix}");
            return server;
        }

        public void Stop()
        {
            try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
        }

        /// <summary>A copy of the user record of a login id, or null.</summary>
        public UserRecord GetUser(string playerId)
        {
            lock (_lock)
            {
                return _accounts.TryGetValue(playerId ?? "", out var a) ? Copy(a) : null;
            }
        }

        void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }  // stopped
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var res = ctx.Response;
            string path = req.Url.AbsolutePath;
            int status = 200;
            string body;
            try
            {
                var form = ReadForm(req);
                string session = GetCookie(req.Headers["Cookie"]);
                lock (_lock)
                {
                    body = Answer(path, form, session, res);
                }
                if (body == null) { status = 404; body = "not found"; }
            }
            catch (Exception e)
            {
                status = 500;
                body = "error";
                Console.WriteLine("[GameServer] " + e);
            }

            Console.WriteLine($"[GameServer] {req.HttpMethod} {path} -> {status} {Shorten(body)}");
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            res.StatusCode = status;
            res.ContentType = body.StartsWith("{") ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
            res.ContentLength64 = bytes.Length;
            try { res.OutputStream.Write(bytes, 0, bytes.Length); res.Close(); }
            catch (Exception) { }
        }

        // ---- the URLs ----

        string Answer(string path, Dictionary<string, string> form, string sessionKey, HttpListenerResponse res)
        {
            if (!path.StartsWith(Prefix, StringComparison.Ordinal)) { return null; }
            string name = path.Substring(Prefix.Length);
            _asked.Add(name);

            // Files fetched with GET (no session, no key).
            switch (name)
            {
                case "currentVersion.txt": return Settings.currentVersion;
                case "pointTable.txt": return ToJson(new Dictionary<string, int[]> { ["pointTable"] = Settings.pointTable });
                case "Campaign/Campaign.txt": return ToJson(Settings.campaign);
                case "Ranking/rateRanking.txt":
                    return RankingJson(u => u.rate, u => u.wincount);
                case "Ranking/winRanking.txt":
                    return RankingJson(u => u.wincount, u => u.rate);
            }

            if (!IsKnownPhp(name)) { return null; }
            if (!form.TryGetValue("the_key", out string key) || key != Settings.theKey) { return "key"; }
            if (name == "login.php") { return Login(form, res); }

            Account me = LiveSession(sessionKey);
            if (me == null) { return "sessiontimeout"; }
            if (name == "logout.php")
            {
                _sessions.Remove(sessionKey);
                return "ok";
            }
            string ban = BanText(me);
            if (ban != null) { return ban; }

            UserRecord u = me.User;
            switch (name)
            {
                case "updateSessionTime.php":
                    return "ok";
                case "userData.php":
                    return ToJson(Copy(me));
                case "updateNickName.php":
                    {
                        string nick = Field(form, "nickname").Trim();
                        if (nick.Length == 0) { return "error"; }
                        u.nickname = nick;
                        return "ok";
                    }
                case "updateCharacterType.php":
                    {
                        if (!short.TryParse(Field(form, "chara_type"), out short t) || t < 0) { return "error"; }
                        u.chara_type = t;
                        return "ok";
                    }
                case "updateCharaHash.php":
                    {
                        if (!int.TryParse(Field(form, "chara_hash"), out int h)) { return "error"; }
                        u.chara_hash = h;
                        return "ok";
                    }
                case "updateTodohuken.php":
                    u.todohuken = Field(form, "todouhuken");
                    return "ok";
                case "updateAfterTheBattle.php":
                    {
                        // NetworkManager.UpdateBattle sends iswin 0 for a win and 1 for a loss.
                        string isWin = Field(form, "iswin");
                        if ((isWin != "0" && isWin != "1")
                            || !short.TryParse(Field(form, "set_rate"), out short rate)
                            || !uint.TryParse(Field(form, "set_playerPoint"), out uint point)) { return "error"; }
                        if (isWin == "0") { u.wincount++; } else { u.losecount++; }
                        u.rate = Math.Max((short)0, rate);
                        u.player_point = point;
                        return "ok";
                    }
                case "getOtherPlayer.php":
                    {
                        // Named in NetworkManager but never called: the unbanned player nearest in rate.
                        var other = _accounts.Values.Where(a => a != me && BanText(a) == null)
                            .OrderBy(a => Math.Abs(a.User.rate - u.rate)).ThenBy(a => a.User.unique_id).FirstOrDefault();
                        return other == null ? "error" : ToJson(Copy(other));
                    }
                case "getFriendPlayer.php":
                    {
                        // Named in NetworkManager but never called: the friend's record by login id.
                        if (!_accounts.TryGetValue(Field(form, "friend_id"), out var friend) || friend == me) { return "errorNoFriend"; }
                        return ToJson(Copy(friend));
                    }
                case "userReport.php":
                    Reports.Add(new Report { From = u.player_id, Title = Field(form, "title"), Content = Field(form, "content") });
                    Console.WriteLine($"[GameServer] report #{Reports.Count} from {u.player_id}: {Field(form, "title")}");
                    return "ok";
                case "execBan.php":
                    {
                        if (u.is_gm != 1) { return "error"; }
                        string until = Field(form, "bantime").Trim();
                        if (!_accounts.TryGetValue(Field(form, "userID"), out var target) || !TryParseDate(until, out _)) { return "error"; }
                        target.BanUntil = until;
                        return "ok";
                    }
                case "Campaign/sendCampaign.php":
                    {
                        string twitter = Field(form, "twitterid");
                        if (Settings.campaign.campaign_id == -1 || twitter.Length == 0) { return "error"; }
                        CampaignEntries.Add(new CampaignEntry
                        {
                            CampaignId = Settings.campaign.campaign_id, SessionPlayerId = u.player_id,
                            PlayerId = Field(form, "playerid"), TwitterId = twitter,
                        });
                        return "ok";
                    }
            }
            return null;
        }

        static bool IsKnownPhp(string name) => name switch
        {
            "login.php" or "logout.php" or "updateSessionTime.php" or "userData.php"
            or "updateNickName.php" or "updateCharacterType.php" or "updateCharaHash.php" or "updateTodohuken.php"
            or "updateAfterTheBattle.php" or "getOtherPlayer.php" or "getFriendPlayer.php"
            or "userReport.php" or "execBan.php" or "Campaign/sendCampaign.php" => true,
            _ => false,
        };

        string Login(Dictionary<string, string> form, HttpListenerResponse res)
        {
            if (Settings.maintenance) { return "errorMaintenance"; }
            string id = Field(form, "userid");
            string pw = Field(form, "password");
            if (id.Length == 0 || pw.Length == 0) { return "error_idpw"; }

            string reply = "ok";
            if (!_accounts.TryGetValue(id, out var account))
            {
                account = new Account
                {
                    Password = pw,
                    User = new UserRecord { unique_id = _nextUniqueId++, player_id = id, rate = Settings.defaultRate,
                                         is_gm = Settings.gmIds.Contains(id) ? 1 : 0 },
                };
                _accounts[id] = account;
                reply = "newIDcreate";
            }
            else if (account.Password != pw)
            {
                return "error_idpw";
            }
            string ban = BanText(account);
            if (ban != null) { return ban; }

            // One session per account: a new login replaces the old one.
            foreach (var old in _sessions.Where(s => s.Value.Id == id).Select(s => s.Key).ToList()) { _sessions.Remove(old); }
            string key = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            _sessions[key] = (id, DateTime.UtcNow);
            res.AddHeader("Set-Cookie", $"{CookieName}={key}; path=/");
            return reply;
        }

        /// <summary>The account of a session that has not timed out; refreshes its time.</summary>
        Account LiveSession(string key)
        {
            if (key == null || !_sessions.TryGetValue(key, out var s)) { return null; }
            if ((DateTime.UtcNow - s.LastSeen).TotalSeconds > Settings.sessionTimeoutSeconds || !_accounts.ContainsKey(s.Id))
            {
                _sessions.Remove(key);
                return null;
            }
            _sessions[key] = (s.Id, DateTime.UtcNow);
            return _accounts[s.Id];
        }

        /// <summary>"ban &lt;date&gt;" while the ban lasts; a ban whose date has passed is lifted.</summary>
        static string BanText(Account a)
        {
            if (a.BanUntil == null) { return null; }
            if (TryParseDate(a.BanUntil, out DateTime until) && until > DateTime.Now) { return "ban " + a.BanUntil; }
            a.BanUntil = null;
            return null;
        }

        string RankingJson(Func<UserRecord, long> key, Func<UserRecord, long> then)
        {
            var list = _accounts.Values.Where(a => BanText(a) == null).Select(Copy)
                .OrderByDescending(key).ThenByDescending(then).ThenBy(u => u.unique_id)
                .Take(Settings.rankingLimit).ToArray();
            return ToJson(new Dictionary<string, object> { ["user_datas"] = list, ["time_stamp"] = Now() });
        }

        static UserRecord Copy(Account a)
        {
            UserRecord u = a.User.Clone();
            u.isban = BanText(a) == null ? 0 : 1;
            return u;
        }

        // ---- helpers ----

        static string ToJson(object o) => JsonSerializer.Serialize(o, JsonOptions);

        static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        static bool TryParseDate(string s, out DateTime d) =>
            DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out d);

        static string Field(Dictionary<string, string> form, string name) =>
            form.TryGetValue(name, out string v) ? v : "";

        static string Shorten(string s)
        {
            s = s.Replace("\n", " ");
            return s.Length > 100 ? s.Substring(0, 100) + "..." : s;
        }

        static string GetCookie(string header)
        {
            if (string.IsNullOrEmpty(header)) { return null; }
            foreach (string part in header.Split(';'))
            {
                string p = part.Trim();
                if (p.StartsWith(CookieName + "=", StringComparison.Ordinal)) { return p.Substring(CookieName.Length + 1); }
            }
            return null;
        }

        /// <summary>The query string plus a urlencoded or multipart/form-data body.</summary>
        static Dictionary<string, string> ReadForm(HttpListenerRequest req)
        {
            var form = new Dictionary<string, string>();
            AddUrlEncoded(form, req.Url.Query.TrimStart('?'));
            if (!req.HasEntityBody) { return form; }
            string body;
            using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) { body = reader.ReadToEnd(); }
            string type = req.ContentType ?? "";
            int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && b >= 0)
            {
                string boundary = "--" + type.Substring(b + 9).Split(';')[0].Trim('"');
                foreach (string part in body.Split(boundary))
                {
                    int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    if (split < 0) { continue; }
                    string head = part.Substring(0, split);
                    int n = head.IndexOf("name=\"", StringComparison.Ordinal);
                    if (n < 0) { continue; }
                    string name = head.Substring(n + 6, head.IndexOf('"', n + 6) - n - 6);
                    string value = part.Substring(split + 4);
                    if (value.EndsWith("\r\n", StringComparison.Ordinal)) { value = value.Substring(0, value.Length - 2); }
                    form[name] = value;
                }
            }
            else
            {
                AddUrlEncoded(form, body);
            }
            return form;
        }

        static void AddUrlEncoded(Dictionary<string, string> form, string text)
        {
            foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                form[name] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
        }
    }
}
