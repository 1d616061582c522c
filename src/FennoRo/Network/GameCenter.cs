/*
 * Wraps Unity's Social API behind ISocialCenter to handle authentication, achievements,
 * leaderboard scores and score posting, and reports each result through a callback carrying an
 * Error value. Every public call except authentication first checks that the local user is
 * authenticated. If not, and a callback was given, it answers at once with Error.NotAuthenticated.
 * Results arrive asynchronously: each request hands a lambda to the Social API, and a private Done
 * or Loaded method turns the bool or array it receives into the caller's callback. Leaderboard ids
 * are the short ids in LeaderboardIds joined to LeaderboardPrefix, and GetAllLeaderboards walks
 * them one at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace FennoRo.Network
{
    public class GameCenter : ISocialCenter
    {
        /// <summary>
        /// Placed in front of each short id to form the full leaderboard id the Social API
        /// receives, both when loading scores and when posting them.
        /// </summary>
        public const string LeaderboardPrefix = "grp.YSG_";

        /// <summary>
        /// Short ids of the boards that GetAllLeaderboards loads, in this order; each one gets
        /// LeaderboardPrefix added before it reaches the platform.
        /// </summary>
        public static string[] LeaderboardIds =
        {
            "C01L01",
            "C01L02",
            "C01L03",
            "C01L04",
            "C01L05",
            "C01L06",
            "C01L07",
            "C01L08",
            "C01L09",
            "C01L10",
            "C01L11",
            "C01L12",
            "C01L13",
            "C01L14",
            "C01L15",
            "C02L01",
            "C02L02",
            "C02L03",
            "C02L04",
            "C02L05",
            "C02L06",
            "C02L07",
            "C02L08",
            "C02L09",
            "C02L10",
            "C02L11",
            "C02L12",
            "C02L13",
            "C02L14",
            "C02L15",
        };

        private readonly List<Leaderboard> _leaderBoards = new List<Leaderboard>();
        /// <summary>
        /// Set from Social.localUser after every authentication attempt, successful or not, and
        /// replaced by a new User each time.
        /// </summary>
        public User LocalUser { get; private set; }

        /// <summary>
        /// A user who is already authenticated skips the platform request and gets Error.None
        /// straight away.
        /// </summary>
        public void AuthenticateLocalUser(ActionCallback callback)
        {
            if (!Social.localUser.authenticated)
            {
                // The platform reports only a bool, which AuthenticateDone maps to an Error.
                Social.localUser.Authenticate(success => AuthenticateDone(callback, success));
            }
            else
            {
                // LocalUser is set before the callback, so a callback reading LocalUser on this
                // path sees the current user.
                LocalUser = new User(Social.localUser);
                if (callback != null)
                {
                    callback(Error.None);
                }
            }
        }

        /// <summary>
        /// LocalUser is refreshed before the success check, so it reflects the platform's user even
        /// after a failed attempt; any failure is reported as Error.Canceled.
        /// </summary>
        private void AuthenticateDone(ActionCallback callback, bool success)
        {
            LocalUser = new User(Social.localUser);
            if (callback != null)
            {
                if (!success)
                {
                    callback(Error.Canceled);
                    return;
                }
                callback(Error.None);
            }
        }

        public void GetAllAchievements(AchievementCallback callback)
        {
            // With no callback nothing is requested at all.
            if (callback != null)
            {
                if (!Social.localUser.authenticated)
                {
                    callback(new List<Achievement>(), Error.NotAuthenticated);
                }
                else
                {
                    // Loading takes two platform round trips: the player's reported achievements
                    // first, then all descriptions, which LoadDescriptionDone merges.
                    Social.LoadAchievements(achievements => LoadAchievementDone(achievements, callback));
                }
            }
        }

        private static void LoadAchievementDone(UnityEngine.SocialPlatforms.IAchievement[] achievements, AchievementCallback callback)
        {
            Social.LoadAchievementDescriptions(descriptions => LoadDescriptionDone(achievements, descriptions, callback));
        }

        private static void LoadDescriptionDone(UnityEngine.SocialPlatforms.IAchievement[] achievements,
            UnityEngine.SocialPlatforms.IAchievementDescription[] descriptions, AchievementCallback callback)
        {
            // An empty description list counts as a failed load, because the merged list is built
            // from the descriptions.
            if (descriptions.Length == 0)
            {
                callback(new List<Achievement>(), Error.LoadFailed);
                return;
            }
            Debug.Log("LENGTH DESCRIPTIONS: " + descriptions.Length);
            var gamerAchievements = new List<Achievement>();
            // Each description yields one entry. An achievement the player has not reported finds
            // no match, so FirstOrDefault gives null and the entry is built with a null
            // achievement. For example, 5 descriptions and 2 reported achievements give 5 entries,
            // 3 of them with null.
            foreach (var description in descriptions)
            {
                var achievement = achievements.FirstOrDefault(ac => ac.id == description.id);
                gamerAchievements.Add(new Achievement(achievement, description));
            }
            callback(gamerAchievements, Error.None);
        }

        public void UnlockAchievement(string achievementId, ActionCallback callback)
        {
            if (!Social.localUser.authenticated)
            {
                if (callback != null)
                {
                    callback(Error.NotAuthenticated);
                }
            }
            else
            {
                // Unlocking reports 100 percent progress.
                Social.ReportProgress(achievementId, 100, success => AchievementProgressDone(callback, success));
            }
        }

        public void PostAchievementProgress(string achievementId, float progress, ActionCallback callback)
        {
            if (!Social.localUser.authenticated)
            {
                if (callback != null)
                {
                    callback(Error.NotAuthenticated);
                }
            }
            else
            {
                // progress is a fraction scaled to the platform's percent: 0.25 becomes 25, and 1
                // sends the same value as UnlockAchievement.
                Social.ReportProgress(achievementId, progress*100, success => AchievementProgressDone(callback, success));
            }
        }

        /// <summary>
        /// Shared by both progress calls; any failure maps to Error.PostFailed.
        /// </summary>
        private static void AchievementProgressDone(ActionCallback callback, bool success)
        {
            if (callback != null)
            {
                if (!success)
                {
                    callback(Error.PostFailed);
                    return;
                }
                callback(Error.None);
            }
        }

        public void GetAllLeaderboards(LeaderboardCallback callback)
        {
            if (callback != null)
            {
                if (!Social.localUser.authenticated)
                {
                    callback(new List<Leaderboard>(), Error.NotAuthenticated);
                    return;
                }
                // Each call collects into its own list, so overlapping calls do not share results.
                _leaderBoards.Clear();
                var boards = new List<Leaderboard>();
                // Starts a chain that loads one board at a time; InitScoresLoaded requests the
                // next board only after the previous one has answered.
                LoadScores(LeaderboardIds[0], (s, e) => InitScoresLoaded(s, e, 0, boards, callback));
            }
        }

        /// <summary>
        /// index is the position in LeaderboardIds of the board that just answered. A board whose
        /// load failed is left out, yet the final callback still passes Error.None, so the result
        /// can hold fewer boards than there are ids. For example, with three ids where the second
        /// fails, boards ends with the first and third.
        /// </summary>
        private void InitScoresLoaded(List<Score> scores, Error error, int index, List<Leaderboard> boards, LeaderboardCallback callback)
        {
            if (error == Error.None)
            {
                var leaderboard = new Leaderboard
                {
                    BoardScores = scores,
                    LeaderboardId = LeaderboardIds[index],
                };
                boards.Add(leaderboard);
            }
            if (index < LeaderboardIds.Length - 1)
            {
                index++;
                // The lambda captures this call's index, which is not changed afterwards, so the
                // next answer is labelled with the right id.
                LoadScores(LeaderboardIds[index], (s, e) => InitScoresLoaded(s, e, index, boards, callback));
            }
            else
            {
                if (callback != null)
                {
                    callback(boards, Error.None);
                }
            }
        }

        /// <summary>
        /// format is a template filled in per score: %r is the rank, %s the raw value, %f the
        /// formatted value, %d the date and %u the user name. The default yields just the formatted
        /// value. Unauthenticated calls get a null list, not an empty one.
        /// </summary>
        public void LoadScores(UnityEngine.SocialPlatforms.ILeaderboard board, StringScoreCallback callback, string format = "%f")
        {
            if (!Social.localUser.authenticated)
            {
                if (callback != null)
                {
                    callback(null, Error.NotAuthenticated);
                }
            }
            else
            {
                board.LoadScores(success => ScoresLoaded(board, callback, success, format));
            }
        }

        /// <summary>
        /// Builds a platform leaderboard with global scope from the short id, so "C01L03" becomes
        /// LeaderboardPrefix + "C01L03", then loads it through the board overload.
        /// </summary>
        public void LoadScores(string boardId, StringScoreCallback callback, string format = "%f")
        {
            var board = Social.CreateLeaderboard();
            board.id = LeaderboardPrefix + boardId;
            board.userScope = UnityEngine.SocialPlatforms.UserScope.Global;
            LoadScores(board, callback, format);
        }

        private static void ScoresLoaded(UnityEngine.SocialPlatforms.ILeaderboard board, StringScoreCallback callback, bool success, string format)
        {
            if (callback != null)
            {
                if (!success)
                {
                    callback(null, Error.LoadFailed);
                    return;
                }
                var scores = new List<string>();
                foreach (var score in board.scores)
                {
                    // Placeholders are replaced in a fixed order, with numbers and dates written
                    // in invariant culture. Example: format "%r. %f" with rank 3 and formatted
                    // value "1200" gives "3. 1200".
                    var result = format.Replace("%r", score.rank.ToString(CultureInfo.InvariantCulture));
                    result = result.Replace("%s", score.value.ToString(CultureInfo.InvariantCulture));
                    result = result.Replace("%f", score.formattedValue);
                    result = result.Replace("%d", score.date.ToString(CultureInfo.InvariantCulture));
                    scores.Add(result);
                }
                // %u needs a second round trip for profiles, so it stays in the strings until
                // UserInfoLoaded substitutes it.
                if (format.Contains("%u"))
                {
                    Social.LoadUsers(board.scores.Select(score => score.userID).ToArray(), profiles => UserInfoLoaded(profiles, scores, callback));
                }
                else
                {
                    callback(scores, Error.None);
                }
            }
        }

        /// <summary>
        /// Profile i fills the %u of string i, so the profiles must come back in the order of the
        /// requested user ids. An empty profile array reports Error.LoadFailed but still hands back
        /// the strings with %u left in place.
        /// </summary>
        private static void UserInfoLoaded(UnityEngine.SocialPlatforms.IUserProfile[] profiles, List<string> formatted, StringScoreCallback callback)
        {
            if (profiles.Length == 0)
            {
                callback(formatted, Error.LoadFailed);
            }
            else
            {
                for (var i = 0; i < profiles.Length; i++)
                {
                    formatted[i] = formatted[i].Replace("%u", profiles[i].userName);
                }
                callback(formatted, Error.None);
            }
        }

        /// <summary>
        /// Follows the same path as the string overload, but builds Score objects and, on success,
        /// always resolves user profiles.
        /// </summary>
        public void LoadScores(UnityEngine.SocialPlatforms.ILeaderboard board, ScoreCallback callback)
        {
            if (!Social.localUser.authenticated)
            {
                if (callback != null)
                {
                    callback(null, Error.NotAuthenticated);
                }
            }
            else
            {
                board.LoadScores(success => ScoresLoaded(board, callback, success));
            }
        }

        public void LoadScores(string boardId, ScoreCallback callback)
        {
            var board = Social.CreateLeaderboard();
            board.id = LeaderboardPrefix + boardId;
            board.userScope = UnityEngine.SocialPlatforms.UserScope.Global;
            LoadScores(board, callback);
        }

        private static void ScoresLoaded(UnityEngine.SocialPlatforms.ILeaderboard board, ScoreCallback callback, bool success)
        {
            if (callback != null)
            {
                if (!success)
                {
                    callback(null, Error.LoadFailed);
                    return;
                }
                var scores = board.scores.Select(score => new Score(score)).ToList();
                Social.LoadUsers(board.scores.Select(score => score.userID).ToArray(), profiles => UserInfoLoaded(profiles, scores, callback));
            }
        }

        private static void UserInfoLoaded(UnityEngine.SocialPlatforms.IUserProfile[] profiles, List<Score> formatted, ScoreCallback callback)
        {
            // An empty profile array counts as a failure only when there were scores to match, so
            // an empty board returns an empty list with Error.None.
            if (profiles.Length == 0 && formatted.Count > 0)
            {
                callback(formatted, Error.LoadFailed);
            }
            else
            {
                // Each Score is read out, given its User and written back, which keeps the change
                // whether Score is a struct or a class.
                for (var i = 0; i < profiles.Length; i++)
                {
                    var score = formatted[i];
                    score.User = new User(profiles[i]);
                    formatted[i] = score;
                }
                callback(formatted, Error.None);
            }
        }

        /// <summary>
        /// boardId is the short id; LeaderboardPrefix is added here, matching how LoadScores names
        /// boards.
        /// </summary>
        public void PostScore(string boardId, int score, ActionCallback callback)
        {
            if (!Social.localUser.authenticated)
            {
                if (callback != null)
                {
                    callback(Error.NotAuthenticated);
                }
            }
            else
            {
                Social.ReportScore(score, LeaderboardPrefix + boardId, success => PostingScoreDone(callback, success));
            }
        }

        private static void PostingScoreDone(ActionCallback callback, bool success)
        {
            if (callback != null)
            {
                if (!success)
                {
                    callback(Error.PostFailed);
                    return;
                }
                callback(Error.None);
            }
        }
    }
}
