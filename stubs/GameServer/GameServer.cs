// Stand-in for the game's server: the HTTP server that the game's CmdNet client talks to (sign-in, the user's saved
// game and decoration, level/name/icon/reputation, rating and season tables, static data, analytics). It listens on
// http://127.0.0.1:<GAME_SERVER_PORT, default 8085>/ and keeps each user in a JSON file under GAME_SERVER_DATA
// (default ./serverdata), analytics batches logged to standard output and to analytics.log there. Settings: GAME_SERVER_CLIENT_VERSION (latestClientVersion, default 11),
// GAME_SERVER_SEASON_DAYS (length of a season, default 7). Beside it runs the TCP side (TcpServer.cs: matchmaking and
// combat relay) on 127.0.0.1:<GAME_TCP_PORT, default 33000>; both start and stop together.
// It also keeps the PvP matches waiting for a player (/matches: list by name, create, join, refresh, leave).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace GameServer
{
    /// <summary>Starts the server: from Main, or in-process from a test.</summary>
    public static class ServerHost
    {
        public static void Main(string[] args)
        {
            string port = Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
            string data = Environment.GetEnvironmentVariable("GAME_SERVER_DATA");
            using (ManualResetEventSlim stop = new ManualResetEventSlim())
            using (RunningServer server = Start(string.IsNullOrEmpty(port) ? 8085 : int.Parse(port),
                       string.IsNullOrEmpty(data) ? "serverdata" : data))
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                Console.WriteLine("Game server on http://127.0.0.1:" + server.Port + "/ and tcp 127.0.0.1:" + server.TcpPort);
                stop.Wait();
            }
        }

        /// <param name="staticsPath">The file answered for /statics; default statics.json beside this assembly.</param>
        public static RunningServer Start(int port, string dataDir, string staticsPath = null)
        {
            string tcpPort = Environment.GetEnvironmentVariable("GAME_TCP_PORT");
            return Start(port, dataDir, staticsPath, string.IsNullOrEmpty(tcpPort) ? 33000 : int.Parse(tcpPort));
        }

        /// <param name="tcpPort">The port of the TCP side (matchmaking and combat) on 127.0.0.1.</param>
        public static RunningServer Start(int port, string dataDir, string staticsPath, int tcpPort)
        {
            return new RunningServer(port, dataDir, staticsPath ?? Path.Combine(AppContext.BaseDirectory, "statics.json"), tcpPort);
        }
    }

    /// <summary>One user as the server keeps it (the file user_&lt;id&gt;.json).</summary>
    public sealed class UserRecord
    {
        public int UserId { get; set; }
        public string DeviceId { get; set; }
        public int Mode { get; set; }
        public string Token { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public int Level { get; set; }
        public int Rating { get; set; }
        public int DataVersion { get; set; }
        public string Data { get; set; }
        public string Decoration { get; set; }
        public Dictionary<int, int> SeasonRatings { get; set; } = new Dictionary<int, int>();
        public Dictionary<int, string> RatingKeys { get; set; } = new Dictionary<int, string>();
    }

    /// <summary>
    /// The running server. Requests are handled one at a time on its own thread; an error answers
    /// {"error":"..."} with 401 (bad or missing token), 400 (bad body), 404 (unknown path) or 500.
    /// </summary>
    public sealed class RunningServer : IDisposable
    {
        private static readonly DateTime SeasonEpoch = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private const int TableSize = 100;

        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;
        private readonly string _dataDir;
        private readonly string _staticsPath;
        private readonly int _clientVersion;
        private readonly long _seasonLength;
        private readonly int _seasonCount;
        private readonly Dictionary<int, UserRecord> _users = new Dictionary<int, UserRecord>();
        private readonly TcpServer _tcp;
        private readonly List<MatchRecord> _matches = new List<MatchRecord>();
        private int _lastUserId;
        private int _lastMatchId;

        internal RunningServer(int port, string dataDir, string staticsPath, int tcpPort)
        {
            Port = port;
            TcpPort = tcpPort;
            _dataDir = dataDir;
            _staticsPath = staticsPath;
            _clientVersion = IntSetting("GAME_SERVER_CLIENT_VERSION", 11);
            _seasonLength = IntSetting("GAME_SERVER_SEASON_DAYS", 7) * 86400L;
            _seasonCount = IntSetting("GAME_SERVER_SEASON_COUNT", 0);

            Directory.CreateDirectory(dataDir);
            foreach (string file in Directory.GetFiles(dataDir, "user_*.json"))
            {
                UserRecord user = JsonSerializer.Deserialize<UserRecord>(File.ReadAllText(file));
                _users[user.UserId] = user;
                _lastUserId = Math.Max(_lastUserId, user.UserId);
            }

            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            _thread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
            _thread.Start();
            _tcp = TcpServer.Start(tcpPort);
        }

        public int Port { get; private set; }

        public int TcpPort { get; private set; }

        public void Stop()
        {
            if (!_listener.IsListening)
                return;
            _tcp?.Stop();
            _listener.Stop();
            _listener.Close();
            _thread.Join();
        }

        public void Dispose()
        {
            Stop();
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Handle(context);
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    // Stopped while answering: the request's reply has nowhere to go.
                    return;
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string route = request.HttpMethod + " " + request.Url.AbsolutePath;
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            int status = 200;
            string answer;
            try
            {
                answer = Answer(route, request, body);
            }
            catch (HttpError e)
            {
                status = e.Status;
                answer = Json(new { error = e.Message });
            }
            catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException || e is FormatException)
            {
                status = 400;
                answer = Json(new { error = "bad request body: " + e.Message });
            }
            catch (Exception e)
            {
                status = 500;
                answer = Json(new { error = e.Message });
            }

            Console.WriteLine(route + " -> " + status);
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string Answer(string route, HttpListenerRequest request, string body)
        {
            switch (route)
            {
                case "POST /login":
                    return Login(body);
                case "GET /statics":
                    return File.Exists(_staticsPath) ? File.ReadAllText(_staticsPath) : "{}";
                case "GET /seasons":
                    return Json(new { seasons = Seasons() });
                case "POST /analytics":
                    UserRecord sender = FindByToken(request);
                    Console.WriteLine("analytics from user " + (sender == null ? "-" : sender.UserId.ToString()) + ": " + body);
                    File.AppendAllText(Path.Combine(_dataDir, "analytics.log"), body.Replace("\n", " ") + "\n");
                    return "{}";
            }

            UserRecord user = FindByToken(request);
            if (user == null)
                throw new HttpError(401, "authorization");

            switch (route)
            {
                case "GET /user/data":
                    return user.Data ?? string.Empty;
                case "GET /user/decoration":
                    return user.Decoration ?? string.Empty;
                case "PUT /user/data":
                    user.Data = body;
                    user.DataVersion++;
                    break;
                case "PUT /user/decoration":
                    user.Decoration = body;
                    break;
                case "POST /user/level":
                    user.Level = Value(body).GetInt32();
                    break;
                case "POST /user/name":
                    user.Name = Value(body).GetString();
                    break;
                case "POST /user/icon":
                    user.Icon = Value(body).GetString();
                    break;
                case "POST /user/reputation":
                    int gained = Value(body).GetInt32();
                    int season = CurrentSeason();
                    user.Rating += gained;
                    // After the last season has ended, no season counts the gain.
                    if (_seasonCount == 0 || season < _seasonCount || Now() < SeasonStart(season + 1))
                        user.SeasonRatings[season] = user.SeasonRatings.GetValueOrDefault(season) + gained;
                    break;
                case "POST /user/ratingkey":
                    user.RatingKeys[CurrentSeason() - 1] = Value(body).GetString();
                    break;
                case "POST /pay/check":
                    // A purchase is confirmed only for a receipt this server issued; it issues none, so every
                    // store receipt is refused.
                    throw new HttpError(403, "receipt not issued by this server");
                case "POST /user/delete":
                    _users.Remove(user.UserId);
                    File.Delete(UserFile(user.UserId));
                    return "{}";
                case "GET /matches":
                    string name = request.QueryString["name"] ?? string.Empty;
                    return Json(new { matches = OpenMatches().Where(m => m.name == name).OrderByDescending(m => m.Seen) });
                case "POST /matches":
                    MatchRecord match = JsonSerializer.Deserialize<MatchRecord>(body);
                    match.id = ++_lastMatchId;
                    match.Seen = DateTime.UtcNow;
                    _matches.Add(match);
                    return Json(match);
                case "POST /matches/join":
                    // The match is the joiner's: nobody else finds it.
                    MatchRecord joined = OpenMatches().FirstOrDefault(m => m.id == Value(body).GetInt32()) ?? throw new HttpError(404, "no such open match");
                    _matches.Remove(joined);
                    return Json(joined);
                case "POST /matches/update":
                    MatchRecord kept = _matches.FirstOrDefault(m => m.id == Value(body).GetInt32()) ?? throw new HttpError(404, "no such open match");
                    kept.Seen = DateTime.UtcNow;
                    return "{}";
                case "POST /matches/leave":
                    _matches.RemoveAll(m => m.id == Value(body).GetInt32());
                    return "{}";
                case "GET /rating":
                    return Table(user, _users.Values, u => u.Rating, -1);
                case "GET /rating/season":
                    int asked = int.Parse(request.QueryString["season"] ?? throw new HttpError(400, "season is missing"));
                    return Table(user, _users.Values.Where(u => u.SeasonRatings.ContainsKey(asked)),
                        u => u.SeasonRatings.GetValueOrDefault(asked), asked);
                default:
                    throw new HttpError(404, "unknown path");
            }

            Save(user);
            return "{}";
        }

        /// <summary>A PvP match waiting for a player: its name (the game's filter) and where its host listens.</summary>
        private sealed class MatchRecord
        {
            public int id { get; set; }
            public string name { get; set; }
            public string address { get; set; }
            public int port { get; set; }
            [System.Text.Json.Serialization.JsonIgnore]
            public DateTime Seen { get; set; }
        }

        /// <summary>The listed matches whose hosts refreshed them within the last 30 seconds; the others are dropped.</summary>
        private List<MatchRecord> OpenMatches()
        {
            _matches.RemoveAll(m => DateTime.UtcNow - m.Seen > TimeSpan.FromSeconds(30));
            return _matches;
        }

        /// <summary>Finds the user of this device and mode, or makes one; every sign-in gives a new token.</summary>
        private string Login(string body)
        {
            JsonElement root = JsonDocument.Parse(body).RootElement;
            string deviceId = root.GetProperty("deviceId").GetString();
            int mode = root.GetProperty("mode").GetInt32();

            UserRecord user = _users.Values.FirstOrDefault(u => u.DeviceId == deviceId && u.Mode == mode);
            bool created = user == null;
            if (created)
            {
                user = new UserRecord { UserId = ++_lastUserId, DeviceId = deviceId, Mode = mode };
                _users[user.UserId] = user;
            }

            user.Token = Guid.NewGuid().ToString("N");
            Save(user);

            return Json(new
            {
                userId = user.UserId,
                userDataVersion = user.DataVersion,
                accessToken = user.Token,
                accessExpiresAt = string.Empty,
                shardUrl = string.Empty,
                latestClientVersion = _clientVersion,
                staticDataVersion = string.Empty,
                userName = user.Name ?? string.Empty,
                newUser = created ? "true" : "false"
            });
        }

        /// <summary>
        /// A rating table: the best of the ranked users by the given score (then level, then id), and the asking
        /// user's own place (0 when not ranked: a season in which the user gained no reputation). In a finished
        /// season, a winner (a place with a prize) who has not sent the rating key yet is told so.
        /// </summary>
        private string Table(UserRecord me, IEnumerable<UserRecord> ranked, Func<UserRecord, int> score, int season)
        {
            List<UserRecord> order = ranked
                .OrderByDescending(score).ThenByDescending(u => u.Level).ThenBy(u => u.UserId).ToList();
            int position = order.IndexOf(me) + 1;
            bool finished = season > 0 && season < CurrentSeason();
            bool winner = Rewards().Any(r => r.playerPositionMin <= position && position <= r.playerPositionMax);

            return Json(new
            {
                currentGamer = new
                {
                    rating = score(me),
                    level = me.Level,
                    userPosition = position,
                    shouldNotifyWinner = finished && winner && !me.RatingKeys.ContainsKey(season)
                },
                gamers = order.Take(TableSize).Select(u => new
                {
                    userId = u.UserId,
                    name = u.Name ?? string.Empty,
                    level = u.Level,
                    rating = score(u),
                    icon = u.Icon ?? string.Empty
                })
            });
        }

        /// <summary>
        /// Seasons follow one another every GAME_SERVER_SEASON_DAYS from 2024-01-01 UTC, numbered from 1; the running
        /// one. With GAME_SERVER_SEASON_COUNT set the server runs that many seasons: once the last is over, no season
        /// runs and this is the last one.
        /// </summary>
        private int CurrentSeason()
        {
            int season = (int)((Now() - SeasonStart(1)) / _seasonLength) + 1;
            return _seasonCount > 0 ? Math.Min(season, _seasonCount) : season;
        }

        private long SeasonStart(int season)
        {
            return (long)(SeasonEpoch - DateTime.UnixEpoch).TotalSeconds + (season - 1) * _seasonLength;
        }

        private static long Now()
        {
            return (long)(DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
        }

        /// <summary>The two seasons before the running one, the running one and the next (if any), with inclusive bounds.</summary>
        private IEnumerable<object> Seasons()
        {
            int current = CurrentSeason();
            int last = _seasonCount > 0 ? Math.Min(current + 1, _seasonCount) : current + 1;
            for (int season = Math.Max(1, current - 2); season <= last; season++)
            {
                long start = SeasonStart(season);
                yield return new { season, startTime = start, finishTime = start + _seasonLength - 1, rewards = Rewards() };
            }
        }

        private sealed class Reward
        {
            public string rewardId { get; set; }
            public string icon { get; set; }
            public string smallicon { get; set; }
            public string localizationName { get; set; }
            public string localizationDescr { get; set; }
            public int playerPositionMin { get; set; }
            public int playerPositionMax { get; set; }
        }

        /// <summary>The prizes of every season: first place, second and third, fourth to tenth.</summary>
        private static List<Reward> Rewards()
        {
            List<Reward> rewards = new List<Reward>();
            int[,] places = { { 1, 1 }, { 2, 3 }, { 4, 10 } };
            for (int i = 0; i < places.GetLength(0); i++)
            {
                string id = "season_prize_" + (i + 1);
                rewards.Add(new Reward
                {
                    rewardId = id, icon = id, smallicon = id + "_small", localizationName = id, localizationDescr = id + "_descr",
                    playerPositionMin = places[i, 0], playerPositionMax = places[i, 1]
                });
            }
            return rewards;
        }

        private UserRecord FindByToken(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Bearer "))
                return null;
            string token = header.Substring("Bearer ".Length);
            return _users.Values.FirstOrDefault(u => u.Token == token);
        }

        private static JsonElement Value(string body)
        {
            return JsonDocument.Parse(body).RootElement.GetProperty("value");
        }

        private void Save(UserRecord user)
        {
            File.WriteAllText(UserFile(user.UserId), JsonSerializer.Serialize(user));
        }

        private string UserFile(int userId)
        {
            return Path.Combine(_dataDir, "user_" + userId + ".json");
        }

        private static string Json(object value)
        {
            return JsonSerializer.Serialize(value);
        }

        private static int IntSetting(string name, int fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : int.Parse(value);
        }

        private sealed class HttpError : Exception
        {
            public HttpError(int status, string message) : base(message)
            {
                Status = status;
            }

            public int Status { get; private set; }
        }
    }
}
