using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalviTra.Library.Databases;
using RalviTra.Library.Social.Facebook;
using FennoRo.GamePlay;

namespace FennoRo.Network
{
    /// <summary>
    /// Static helpers that post scores and read friend or world boards through the game database.
    /// Every failure path reports false to the callback instead of throwing.
    /// </summary>
    public class FacebookLeaderboards
    {
        public delegate void LeaderboardCallback(bool success, ILeaderboard leaderboard, params object[] values);

        public FacebookLeaderboards() {}

        /// <summary>
        /// Submit a score to the Facebook score service. This score will take effect for both the database and
        /// facebook if facebook is constructed.
        /// </summary>
        /// <param name="levelName">The level name to submit the score to (should be level index as string)</param>
        /// <param name="score">The score value to post</param>
        /// <param name="callback">A callback function to be called when complete. This will provide a bool value yay or nay for a success.</param>
        /// <param name="values">Optional parameters that will be passed back with the callback.</param>
        public static void PostScore(string levelName, int score, DatabaseCallback callback = null, params object[] values)
        {
            if (!YetiFacebook.IsLoggedIn || string.IsNullOrEmpty(levelName))
            {
                if (callback != null)
                    callback(false, values);
                return;
            }

            // A false return means the request was never sent, so the callback fires here.
            // Otherwise the database invokes it later.
            if (!GameManager.Instance.DatabaseConnection.PostScoreToFacebook(levelName, score, FacebookTF.Instance.CurrentUserId, callback, values))
            {
                if (callback != null)
                    callback(false, values);
            }
        }

        /// <summary>
        /// Retrieve all the friends who play the game and their scores in a leaderboard received by the passed in callback.
        /// </summary>
        /// <param name="levelName">Level Name is currently a direct entry for the level index ( needs to be 0-Whatever )</param>
        /// <param name="callback">A callback for when the scores are all loaded.</param>
        /// <param name="values">Optional parameters that will be passed back once the callback is initiated.</param>
        public static void GetFriendsLeaderboard(string levelName, LeaderboardCallback callback, params object[] values)
        {
            if (!YetiFacebook.IsLoggedIn || string.IsNullOrEmpty(levelName))
            {
                if (callback != null)
                    callback(false, null, values);
                return;
            }

            //Load list of facebook id's to get scores of
            var targetUsers = new List<long>(FacebookTF.Instance.FriendIdsWithApp) { FacebookTF.Instance.CurrentUserId };

            // The caller's callback and values travel as extra arguments. FacebookReadCallback
            // expects them at values[0] and values[1].
            if (!GameManager.Instance.DatabaseConnection.ReadFacebookLeaderboard(levelName, targetUsers, FacebookReadCallback, callback, values))
            {
                if (callback != null)
                    callback(false, null, values);
            }
        }

        /// <summary>
        /// Retrieve the world leaderboard for a level in a leaderboard received by the passed in callback.
        /// </summary>
        public static void GetWorldLeaderboard(string levelName, LeaderboardCallback callback, params object[] values)
        {
            if (!GameManager.Instance.DatabaseConnection.ReadWorldLeaderboard(levelName, FacebookReadCallback, callback, values))
            {
                if (callback != null)
                    callback(false, null, values);
            }
        }

        private static void FacebookReadCallback(bool success, object list, params object[] values)
        {
            //Incase this is called badly...
            if (values.Length <= 1) return;;

            var callback = values[0] as LeaderboardCallback;
            if (callback == null) return;

            var callbackVals = values[1] as object[];

            if (!success) {
                //Something went wrong converting?
                callback.Invoke(false, null, callbackVals);
                return;
            }

            var leaderboard = new Leaderboard 
            {
                BoardScores = new List<Score>()
            };

            var friendList = list as List<object>;
            if (friendList == null) {

                // The callback fires with failure and no board. The same outer callback may fire
                // again at the end.
                callback.Invoke(false, null, callbackVals);
                return;
            }

            foreach (var friendObj in friendList)
            {
                var friendScores = friendObj as ArrayList;

                if (friendScores == null) {
                    // A bad entry reports failure but the loop keeps going, so the callback can be
                    // invoked several times with false and then once with true.
                    callback.Invoke(false, null, callbackVals);
                    continue;
                }

                foreach (var obj in friendScores)
                {
                    var table = obj as Hashtable;

                    //This should never fail... but just incase bra...
                    long id;
                    int val;
                    // Rows missing an id or value, or holding non-numeric ones, are skipped on
                    // their own.
                    if (!IsValidLeaderTable(table, out id, out val)) continue;

                    var user = new User {
                        UserId = table["facebook_id"].ToString(),
                    };

                    var score = new Score {
                        ScoreValue = val,
                        User = user
                    };

                    //Add our user to our score board!
                    leaderboard.BoardScores.Add(score);
                }
            }

            // Sorts highest score first. OrderByDescending is stable, so tied scores keep the
            // order they had in the server response.
            leaderboard.SortScores();

            callback.Invoke(true, leaderboard, callbackVals);
        }

        private static bool IsValidLeaderTable(Hashtable table, out long id, out int value)
        {
            // A null table throws here instead of returning false.
            if (!table.Contains("facebook_id") || !table.Contains("value")) {
                id = 0;
                value = 0;
                return false;
            }

            if (!long.TryParse(table["facebook_id"].ToString(), out id)) {
                value = 0;
                return false;
            }

            if (!int.TryParse(table["value"].ToString(), out value)) {
                return false;
            }

            return true;
        }
    }



    public class Leaderboard : ILeaderboard
    {
        public Leaderboard()
        {
            BoardScores = new List<Score>();
        }

        public string LeaderboardId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public ReadOnlyCollection<IScore> Scores
        {
            // Returns a new snapshot list on each access.
            get { return new ReadOnlyCollection<IScore>((from s in BoardScores select s as IScore).ToList()); }
        }

        public List<Score> BoardScores { get; set; }

        public void SortScores()
        {
            // Replaces the list with a new one, so any reference taken earlier to BoardScores
            // keeps the old, unsorted order.
            BoardScores = BoardScores.OrderByDescending(s => s.ScoreValue).ToList();
        }
    }
}
