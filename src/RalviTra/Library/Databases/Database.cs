/*
 * Declares the online database's requests as abstract methods for a subclass to implement, each
 * taking a callback plus the caller's values and returning whether the request went out. The two
 * non-abstract overloads forward to their abstract counterparts with a null callback and no
 * values, so the implementations of those two requests receive a null callback from them. Dispose
 * follows the Dispose(bool) pattern: the public method calls the virtual one, and only the base
 * virtual method sets IsDisposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FennoRo.Network;

namespace RalviTra.Library.Databases
{
    /// <summary>
    /// The game's online database: challenges, leaderboards, ranks, multiplayer ghosts, push
    /// notifications and server variables. Each call returns whether the request was sent and
    /// reports its result through the callback.
    /// </summary>
    public abstract class Database : IDisposable
    {
        /// <summary>
        /// Starts false, is set true by the base Dispose(bool) and is never cleared.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// ghostData uses Hashtable, the same object form that MiniJSON reads and writes.
        /// </summary>
        public abstract bool CreateChallenge(string myName, Challenge challenge, List<Hashtable> ghostData, DatabaseCallback databaseCallback, params object[] values);

        public abstract bool GetUserChallenges(long facebookId, DatabaseWithResponse databaseCallback, params object[] values);

        public abstract bool UpdateChallenge(string myName, IChallenge challenge, DatabaseCallback databaseCallback, params object[] values);

        public abstract bool DeleteChallenge(int challengeId, DatabaseCallback databaseCallback, params object[] values);

        public abstract bool ReserveChallengeId(ChallengeType challengeType, DatabaseWithResponse databaseCallback, params object[] values);

        public abstract bool PostScoreToFacebook(string levelName, int score, long facebookId, DatabaseCallback databaseCallback, params object[] values);

        public abstract bool ReadFacebookLeaderboard(string levelName, List<long> facebookIds, DatabaseWithResponse databaseCallback, params object[] values);

        public abstract bool ReadWorldLeaderboard(string levelName, DatabaseWithResponse databaseCallback, params object[] values);

        public abstract bool UpdateDeviceToken(long facebookId, string deviceToken, string oldDeviceToken, DatabaseCallback databaseCallback, params object[] values);

        public abstract bool UpdateRank(long facebookId, int totalStars, DatabaseWithResponse databaseCallback, params object[] values);

        public abstract bool GetRank(long facebookId, DatabaseWithResponse databaseCallback, params object[] values);

        /// <summary>
        /// A coroutine: it prepares the upload over several frames.
        /// </summary>
        public abstract IEnumerator UpdateMultiplayerGhost(long facebookId, string levelName, int score, float time, Hashtable ghostData, DatabaseCallback databaseCallback, params object[] values);

        public abstract bool GetBestGhostMatch(long facebookId, List<long> facebookFriends, string levelName, int score, float time, DatabaseWithResponse databaseCallback, params object[] values);

        public abstract bool SendPushNNotification(string message, List<long> facebookFriends, DatabaseCallback databaseCallback, params object[] values);

        public abstract bool CheckVersion(string version, DatabaseWithResponse databaseCallback, params object[] values);

        public abstract bool GetVariable(string variableName, DatabaseWithResponse databaseCallback, params object[] values);

        /// <summary>
        /// Sends the notification without waiting for the result.
        /// </summary>
        public bool SendPushNNotification(string message, List<long> facebookFriends)
        {
            // The null binds to databaseCallback and values becomes an empty array, so the
            // abstract overload must cope with a missing callback.
            return SendPushNNotification(message, facebookFriends, null);
        }

        /// <summary>
        /// Sends the token without waiting for the result.
        /// </summary>
        public bool UpdateDeviceToken(long facebookId, string deviceToken, string oldDeviceToken)
        {
            // Same pattern: a null callback and an empty values array reach the abstract
            // UpdateDeviceToken.
            return UpdateDeviceToken(facebookId, deviceToken, oldDeviceToken, null);
        }

        public void Dispose()
        {
            // true marks an explicit call in the Dispose(bool) pattern; calling Dispose again just
            // sets IsDisposed again.
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // An override that does its own cleanup must call base.Dispose(disposing), or
            // IsDisposed stays false.
            IsDisposed = true;
        }
    }
}
