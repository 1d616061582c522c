// Stand-in for the studio's PHP game server (API and ghost file hosts), kept in memory on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace StudioServer
{
    /// <summary>
    /// Answers the endpoints DatabaseBehindPhp calls, in its {"success": ..., "data": ...} envelope,
    /// and serves the uploaded ghost files on the ghost host's paths. The game reaches it as an
    /// HTTP proxy (HTTP_PROXY), so a request may carry an absolute URI. The signature argument is
    /// not checked. Facebook ids are answered as strings, other numbers as numbers.
    /// </summary>
    public sealed class GameServer
    {
        private const string ChallengeGhostPath = "ghost_files/challenges/";
        private const string MultiplayerGhostPath = "ghost_files/multiplayer/";

        private readonly object _sync = new object();
        private TcpListener _listener;

        /// <summary>
        /// Port 0 picks a free port when started; Port then holds it.
        /// </summary>
        public GameServer(int port)
        {
            Port = port;
            Challenges = new List<StoredChallenge>();
            NextChallengeId = 1;
            ChallengeGhostFiles = new Dictionary<string, byte[]>();
            MultiplayerGhostFiles = new Dictionary<string, byte[]>();
            LeaderboardEntries = new List<LeaderboardEntry>();
            RankStars = new Dictionary<long, int>();
            DeviceTokens = new Dictionary<long, string>();
            MultiplayerGhosts = new List<MultiplayerGhost>();
            SentNotifications = new List<SentNotification>();
            Variables = new Dictionary<string, string>();
            VersionAnswer = 2;
        }

        public int Port { get; private set; }

        public List<StoredChallenge> Challenges { get; private set; }

        /// <summary>
        /// The id that the next reserve_challenge_id or create_challenge hands out.
        /// </summary>
        public int NextChallengeId { get; set; }

        /// <summary>
        /// Files uploaded to challenge/ghost_upload, by file name ("&lt;timestamp&gt;.ghost").
        /// </summary>
        public Dictionary<string, byte[]> ChallengeGhostFiles { get; private set; }

        /// <summary>
        /// Files uploaded to multiplayer/ghost_upload, by file name ("&lt;timestamp&gt;.ghost").
        /// </summary>
        public Dictionary<string, byte[]> MultiplayerGhostFiles { get; private set; }

        /// <summary>
        /// The highest value add_entry sent per user and level.
        /// </summary>
        public List<LeaderboardEntry> LeaderboardEntries { get; private set; }

        /// <summary>
        /// Star total per Facebook id: update_rank sends the player's total and keeps the highest.
        /// </summary>
        public Dictionary<long, int> RankStars { get; private set; }

        /// <summary>
        /// The last device token sent per Facebook id (the platform is always "android").
        /// </summary>
        public Dictionary<long, string> DeviceTokens { get; private set; }

        /// <summary>
        /// The best run per user and level (highest score, then lowest time).
        /// </summary>
        public List<MultiplayerGhost> MultiplayerGhosts { get; private set; }

        public List<SentNotification> SentNotifications { get; private set; }

        /// <summary>
        /// What variables/get_variable answers; an unknown name answers success false.
        /// </summary>
        public Dictionary<string, string> Variables { get; private set; }

        /// <summary>
        /// What check_version answers: 0 update required, 1 outdated, 2 up to date.
        /// </summary>
        public int VersionAnswer { get; set; }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, Port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;

            Thread acceptThread = new Thread(AcceptConnections) { IsBackground = true, Name = "GameServer" };
            acceptThread.Start(_listener);
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void AcceptConnections(object listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = ((TcpListener)listener).AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                // A thread of its own: Serve blocks reading the request, and on the thread pool it
                // would starve the pool the game's HTTP client answers on.
                new Thread(Serve) { IsBackground = true }.Start(client);
            }
        }

        private void Serve(object state)
        {
            using (TcpClient client = (TcpClient)state)
            using (NetworkStream stream = client.GetStream())
            {
                Reply reply;
                try
                {
                    HttpRequest request = HttpRequest.Read(stream);
                    if (request == null)
                    {
                        return;
                    }

                    Console.WriteLine("Game server: " + request.Method + " /" + request.Path);
                    lock (_sync)
                    {
                        reply = Dispatch(request);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Game server: " + e);
                    reply = new Reply(500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
                }

                string head = "HTTP/1.1 " + reply.Status.ToString(CultureInfo.InvariantCulture) + " " + StatusText(reply.Status) + "\r\n"
                    + "Content-Type: " + reply.ContentType + "\r\n"
                    + "Content-Length: " + reply.Body.Length.ToString(CultureInfo.InvariantCulture) + "\r\n"
                    + "Connection: close\r\n\r\n";
                byte[] headBytes = Encoding.ASCII.GetBytes(head);
                try
                {
                    stream.Write(headBytes, 0, headBytes.Length);
                    stream.Write(reply.Body, 0, reply.Body.Length);
                }
                catch (IOException)
                {
                    // The client has gone; nothing to answer.
                }
            }
        }

        private static string StatusText(int status)
        {
            switch (status)
            {
                case 200:
                    return "OK";
                case 404:
                    return "Not Found";
                default:
                    return "Internal Server Error";
            }
        }

        private Reply Dispatch(HttpRequest request)
        {
            Dictionary<string, string> args = request.Arguments;
            switch (request.Path)
            {
                case "challenge/ghost_upload":
                    return Upload(request, ChallengeGhostFiles);
                case "challenge/create_challenge":
                    return CreateChallenge(args);
                case "challenge/get_challenges":
                    return GetChallenges(args);
                case "challenge/update_challenge":
                    return UpdateChallenge(args);
                case "challenge/delete_challenge":
                    return Json(Challenges.RemoveAll(c => c.ChallengeId == ParseInt(args["challenge_id"])) > 0, null);
                case "challenge/reserve_challenge_id":
                    return ReserveChallengeId(args);
                case "leaderboard/add_entry":
                    return AddEntry(args);
                case "leaderboard/get_entries":
                    List<long> users = ParseIds(args["facebook_users"]);
                    return Entries(args["level_name"], e => users.Contains(e.FacebookId));
                case "leaderboard/get_entries_world":
                    return Entries(args["level_name"], e => true);
                case "other/update_device_token":
                    DeviceTokens[ParseLong(args["facebook_id"])] = args["device_token"];
                    return Json(true, null);
                case "rank/update_rank":
                    return UpdateRank(args);
                case "rank/get_rank":
                    int stars;
                    RankStars.TryGetValue(ParseLong(args["facebook_id"]), out stars);
                    return Json(true, new Dictionary<string, object> { { "stars", stars } });
                case "multiplayer/ghost_upload":
                    return Upload(request, MultiplayerGhostFiles);
                case "multiplayer/update_ghost":
                    return UpdateGhost(args);
                case "multiplayer/get_best_ghost":
                    return GetBestGhost(args);
                case "other/send_notification":
                    SentNotifications.Add(new SentNotification { Message = args["message"], Receivers = ParseIds(args["receivers"]) });
                    return Json(true, null);
                case "other/check_version":
                    return Json(true, new Dictionary<string, object> { { "version", VersionAnswer } });
                case "variables/get_variable":
                    string value;
                    if (!Variables.TryGetValue(args["var_name"], out value))
                    {
                        return Json(false, null);
                    }

                    return Json(true, new Dictionary<string, object> { { "value", value } });
            }

            if (request.Path.StartsWith(ChallengeGhostPath, StringComparison.Ordinal))
            {
                return GhostDownload(ChallengeGhostFiles, request.Path.Substring(ChallengeGhostPath.Length));
            }

            if (request.Path.StartsWith(MultiplayerGhostPath, StringComparison.Ordinal))
            {
                return GhostDownload(MultiplayerGhostFiles, request.Path.Substring(MultiplayerGhostPath.Length));
            }

            return NotFound();
        }

        private static Reply Upload(HttpRequest request, Dictionary<string, byte[]> files)
        {
            UploadedFile file = request.Files.FirstOrDefault(f => f.ArgumentName == "ghost_file");
            if (file == null)
            {
                return Json(false, null);
            }

            files[file.FileName] = file.Contents;
            return Json(true, null);
        }

        private static Reply GhostDownload(Dictionary<string, byte[]> files, string fileName)
        {
            byte[] contents;
            if (!files.TryGetValue(fileName, out contents))
            {
                return NotFound();
            }

            return new Reply(200, "application/octet-stream", contents);
        }

        private Reply CreateChallenge(Dictionary<string, string> args)
        {
            Challenges.Add(new StoredChallenge
            {
                ChallengeId = NextChallengeId++,
                Type = ParseInt(args["type"]),
                StarterUserId = ParseLong(args["starter_user_id"]),
                TargetUserId = ParseLong(args["reciever_user_id"]),
                SenderName = args["starter_name"],
                Data = args["data"],
                GhostFile = args["ghost_file"]
            });
            return Json(true, null);
        }

        private Reply GetChallenges(Dictionary<string, string> args)
        {
            long facebookId = ParseLong(args["facebook_id"]);
            List<object> rows = new List<object>();
            foreach (StoredChallenge challenge in Challenges.Where(c => c.StarterUserId == facebookId || c.TargetUserId == facebookId))
            {
                rows.Add(new Dictionary<string, object>
                {
                    { "challenge_id", challenge.ChallengeId },
                    { "type", challenge.Type },
                    { "starter_user_id", Id(challenge.StarterUserId) },
                    { "target_user_id", Id(challenge.TargetUserId) },
                    { "data", challenge.Data },
                    { "status", challenge.Status },
                    { "winner", challenge.Winner },
                    { "ghost_file", challenge.GhostFile }
                });
            }

            return Json(true, rows);
        }

        private Reply UpdateChallenge(Dictionary<string, string> args)
        {
            StoredChallenge challenge = Challenges.FirstOrDefault(c => c.ChallengeId == ParseInt(args["challenge_id"]));
            if (challenge == null)
            {
                return Json(false, null);
            }

            challenge.SenderName = args["challenger_name"];
            challenge.StarterUserId = ParseLong(args["starter_id"]);
            challenge.TargetUserId = ParseLong(args["reciever_id"]);
            challenge.Data = args["data"];
            challenge.Status = ParseInt(args["status"]);
            challenge.Winner = ParseInt(args["winner"]);
            challenge.GhostFile = args["ghost_file"];
            return Json(true, null);
        }

        private Reply ReserveChallengeId(Dictionary<string, string> args)
        {
            StoredChallenge challenge = new StoredChallenge
            {
                ChallengeId = NextChallengeId++,
                Type = ParseInt(args["challenge_type"]),
                Data = string.Empty,
                GhostFile = string.Empty
            };
            Challenges.Add(challenge);
            return Json(true, new Dictionary<string, object> { { "challenge_id", challenge.ChallengeId } });
        }

        private Reply AddEntry(Dictionary<string, string> args)
        {
            long facebookId = ParseLong(args["facebook_id"]);
            string levelName = args["level_name"];
            int value = ParseInt(args["value"]);

            LeaderboardEntry entry = LeaderboardEntries.FirstOrDefault(e => e.FacebookId == facebookId && e.LevelName == levelName);
            if (entry == null)
            {
                LeaderboardEntries.Add(new LeaderboardEntry { FacebookId = facebookId, LevelName = levelName, Value = value });
            }
            else
            {
                entry.Value = Math.Max(entry.Value, value);
            }

            return Json(true, null);
        }

        private Reply Entries(string levelName, Func<LeaderboardEntry, bool> include)
        {
            List<object> rows = new List<object>();
            foreach (LeaderboardEntry entry in LeaderboardEntries.Where(e => e.LevelName == levelName && include(e)).OrderByDescending(e => e.Value))
            {
                rows.Add(new Dictionary<string, object> { { "facebook_id", Id(entry.FacebookId) }, { "value", entry.Value } });
            }

            return Json(true, rows);
        }

        private Reply UpdateRank(Dictionary<string, string> args)
        {
            long facebookId = ParseLong(args["facebook_id"]);
            int stars;
            RankStars.TryGetValue(facebookId, out stars);
            stars = Math.Max(stars, ParseInt(args["new_stars"]));
            RankStars[facebookId] = stars;
            return Json(true, new Dictionary<string, object> { { "stars", stars } });
        }

        private Reply UpdateGhost(Dictionary<string, string> args)
        {
            MultiplayerGhost ghost = new MultiplayerGhost
            {
                FacebookId = ParseLong(args["facebook_id"]),
                LevelName = args["level_name"],
                Score = ParseInt(args["score"]),
                Time = float.Parse(args["time"], CultureInfo.InvariantCulture),
                GhostFile = args["ghost_file"]
            };

            MultiplayerGhost stored = MultiplayerGhosts.FirstOrDefault(g => g.FacebookId == ghost.FacebookId && g.LevelName == ghost.LevelName);
            if (stored == null)
            {
                MultiplayerGhosts.Add(ghost);
            }
            else if (IsBetter(ghost, stored))
            {
                MultiplayerGhosts[MultiplayerGhosts.IndexOf(stored)] = ghost;
            }

            return Json(true, null);
        }

        private Reply GetBestGhost(Dictionary<string, string> args)
        {
            List<long> friends = ParseIds(args["facebook_friends"]);
            string levelName = args["level_name"];

            MultiplayerGhost best = null;
            foreach (MultiplayerGhost ghost in MultiplayerGhosts.Where(g => g.LevelName == levelName && friends.Contains(g.FacebookId)))
            {
                if (best == null || IsBetter(ghost, best))
                {
                    best = ghost;
                }
            }

            if (best == null)
            {
                return Json(false, null);
            }

            return Json(true, new Dictionary<string, object>
            {
                { "ghost_file", best.GhostFile },
                { "score", best.Score },
                { "time", best.Time },
                { "facebook_id", Id(best.FacebookId) }
            });
        }

        private static bool IsBetter(MultiplayerGhost ghost, MultiplayerGhost other)
        {
            return ghost.Score > other.Score || (ghost.Score == other.Score && ghost.Time < other.Time);
        }

        private static Reply Json(bool success, object data)
        {
            Dictionary<string, object> envelope = new Dictionary<string, object> { { "success", success } };
            if (data != null)
            {
                envelope["data"] = data;
            }

            return new Reply(200, "application/json; charset=utf-8", JsonSerializer.SerializeToUtf8Bytes(envelope));
        }

        private static Reply NotFound()
        {
            return new Reply(404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
        }

        /// <summary>
        /// Facebook ids go out as strings: the game's JSON reader turns numbers into doubles,
        /// which would lose long ids.
        /// </summary>
        private static string Id(long facebookId)
        {
            return facebookId.ToString(CultureInfo.InvariantCulture);
        }

        private static int ParseInt(string text)
        {
            return int.Parse(text, CultureInfo.InvariantCulture);
        }

        private static long ParseLong(string text)
        {
            return long.Parse(text, CultureInfo.InvariantCulture);
        }

        private static List<long> ParseIds(string joined)
        {
            return joined.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(ParseLong).ToList();
        }

        private sealed class Reply
        {
            public Reply(int status, string contentType, byte[] body)
            {
                Status = status;
                ContentType = contentType;
                Body = body;
            }

            public int Status { get; private set; }

            public string ContentType { get; private set; }

            public byte[] Body { get; private set; }
        }
    }
}
