// Stand-in for the studio's PHP game server: the rows it keeps in memory (its database tables).
using System.Collections.Generic;

namespace StudioServer
{
    /// <summary>
    /// A challenge row. A reserved id holds only its type until update_challenge fills it in.
    /// </summary>
    public sealed class StoredChallenge
    {
        public int ChallengeId { get; set; }

        /// <summary>
        /// 0 Score, 1 Time, 2 Yeti, 3 SuperTime.
        /// </summary>
        public int Type { get; set; }

        public long StarterUserId { get; set; }

        public long TargetUserId { get; set; }

        /// <summary>
        /// The name sent with the last create or update (starter_name / challenger_name).
        /// </summary>
        public string SenderName { get; set; }

        public string Data { get; set; }

        /// <summary>
        /// 0 Unaccepted, 1 Accepted, 2 Completed.
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 0 None, 1 Starter, 2 Target.
        /// </summary>
        public int Winner { get; set; }

        /// <summary>
        /// Ghost file names (timestamps without ".ghost") joined by ';'.
        /// </summary>
        public string GhostFile { get; set; }
    }

    public sealed class LeaderboardEntry
    {
        public long FacebookId { get; set; }

        public string LevelName { get; set; }

        public int Value { get; set; }
    }

    /// <summary>
    /// A user's best multiplayer run on a level; GhostFile is the uploaded file's name without ".ghost".
    /// </summary>
    public sealed class MultiplayerGhost
    {
        public long FacebookId { get; set; }

        public string LevelName { get; set; }

        public int Score { get; set; }

        public float Time { get; set; }

        public string GhostFile { get; set; }
    }

    public sealed class SentNotification
    {
        public string Message { get; set; }

        public List<long> Receivers { get; set; }
    }
}
