/*
 * Serves sign-in, achievements and one leaderboard entirely from memory, with no native calls. A
 * static constructor fills the achievement list once; sign-in state, the local user and both
 * caches are static and shared by every instance. Each method answers through its callback before
 * it returns. UnlockAchievement and PostAchievementProgress change the cached achievements in
 * place. PostScore changes the board that GetAllLeaderboards builds, so that method must be called
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Error = FennoRo.Network.Error;

namespace FennoRo.Network
{
    public class DummyCenter : ISocialCenter
    {
        #region Statics
        /// <summary>
        /// Set by the first AuthenticateLocalUser call and never reset, so sign-in lasts for the
        /// rest of the run across all instances.
        /// </summary>
        private static bool _isAuthenticated;

        /// <summary>
        /// Static so that every DummyCenter hands out the same User object; the leaderboard entry
        /// and PostScore's lookup both depend on that one object.
        /// </summary>
        private static User _localUser;

        /// <summary>
        /// Built by the static constructor and never cleared, so progress set on its entries lasts
        /// for the run. It holds 22 entries of 10 points each, 220 in all.
        /// </summary>
        private static readonly List<Achievement> Achievements = new List<Achievement>();

        /// <summary>
        /// Holds one board after GetAllLeaderboards, and is replaced on each call.
        /// </summary>
        private static readonly List<Leaderboard> Leaderboards = new List<Leaderboard>();

        /// <summary>
        /// Runs once, before the class is first used.
        /// </summary>
        static DummyCenter()
        {
            // AchievementId is the key that UnlockAchievement and PostAchievementProgress match
            // with case-sensitive string equality, so callers must pass it exactly as written in
            // these entries.
            Achievements.Add(new Achievement
            {
                Name = "Finish chapter 1",
                AchievementId = "grp.YSG_FinsihChapter1",
                IncompleteDescription = "Finish the first chapter in the story mode.",
                CompletedDescription = "You have finished the first chapter in the story mode.",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            Achievements.Add(new Achievement
            {
                Name = "Finish chapter 2",
                AchievementId = "grp.YSG_FinishChapter2",
                IncompleteDescription = "Finish the second chapter of the story mode.",
                CompletedDescription = "You have finished the second chapter of the story mode.",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            Achievements.Add(new Achievement
            {
                Name = "Challenge a friend",
                AchievementId = "grp.YSG_ChallengeAFriend",
                IncompleteDescription = "Challenge a friend from facebook.",
                CompletedDescription = "You have challenged your friend, and made him an addict, good job!",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            Achievements.Add(new Achievement
            {
                Name = "Accept a challenge",
                AchievementId = "grp.YSG_ChallengeAccept",
                IncompleteDescription = "Accept a challenge from a friend.",
                CompletedDescription = "Challenge accepted!",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            Achievements.Add(new Achievement
            {
                Name = "Win a challenge",
                AchievementId = "grp.YSG_ChallengeWin",
                IncompleteDescription = "Win a challenge from a friend.",
                CompletedDescription = "You have beaten your friend.",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            Achievements.Add(new Achievement
            {
                Name = "First free ride",
                AchievementId = "grp.YSG_FreerideFirst",
                IncompleteDescription = "Play your first free ride game.",
                CompletedDescription = "You have played the free ride mode.",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            // Nothing in this class measures distance; callers decide when to unlock these entries
            // or post progress to them.
            Achievements.Add(new Achievement
            {
                Name = "Casual freerider",
                AchievementId = "grp.YSG_Freeride1",
                IncompleteDescription = "Reach 5000 meters in free ride mode.",
                CompletedDescription = "You have reached 5000 meters in free ride mode.",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            Achievements.Add(new Achievement
            {
                Name = "Expert freerider",
                AchievementId = "grp.YSG_Freeride2",
                IncompleteDescription = "Reach 10.000 meters in free ride mode.",
                CompletedDescription = "You have reached 10.000 meters in free ride mode.",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            Achievements.Add(new Achievement
            {
                Name = "Die hard freerider",
                AchievementId = "grp.YSG_Freeride3",
                IncompleteDescription = "Reach 100.000 meters in free ride mode.",
                CompletedDescription = "You have reached 100.000 meters in free ride mode. Crazy!!",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            Achievements.Add(new Achievement
            {
                Name = "King freerider",
                AchievementId = "grp.YSG_Freeride4",
                IncompleteDescription = "Reach  1.000.000 meters in free ride mode.",
                CompletedDescription = "You have reached 1.000.000 meters!!!",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            Achievements.Add(new Achievement
            {
                Name = "Upgrader",
                AchievementId = "grp.YSG_Upgrade",
                IncompleteDescription = "Buy an upgrade from the item shop.",
                CompletedDescription = "You have upgraded your yeti.",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            // The score thresholds in these descriptions are text only and are not checked
            // anywhere in this class.
            Achievements.Add(new Achievement
            {
                Name = "Score",
                AchievementId = "grp.YSG_Score1",
                IncompleteDescription = "Get a high score of 5000 on any level.",
                CompletedDescription = "You got a score of 5000 in a level.",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            Achievements.Add(new Achievement
            {
                Name = "Big score",
                AchievementId = "grp.YSG_Score2",
                IncompleteDescription = "Get a high score of 10.000 in any level.",
                CompletedDescription = "You got a score of 10.000 in a level.",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            Achievements.Add(new Achievement
            {
                Name = "Super score",
                AchievementId = "grp.YSG_Score3",
                IncompleteDescription = "Get a high score of 15.000 in any level.",
                CompletedDescription = "You got a score of 15.000 in a level.",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            Achievements.Add(new Achievement
            {
                Name = "Rewind",
                AchievementId = "grp.YSG_Rewind",
                IncompleteDescription = "Rewind the game.",
                CompletedDescription = "You have used rewinds in the game.",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            // As with the other entries, each Add builds its own blue texture, so the static
            // constructor creates 22 textures.
            Achievements.Add(new Achievement
            {
                Name = "Coins",
                AchievementId = "grp.YSG_Coins1",
                IncompleteDescription = "Collect 100 coins.",
                CompletedDescription = "You have collected 100 coins.",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            Achievements.Add(new Achievement
            {
                Name = "We need more coins",
                AchievementId = "grp.YSG_Coins2",
                IncompleteDescription = "Collect 1.000 coins.",
                CompletedDescription = "You have collected 1.000 coins.",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            Achievements.Add(new Achievement
            {
                Name = "Coin collector",
                AchievementId = "grp.YSG_Coins3",
                IncompleteDescription = "Collect 10.000 coins.",
                CompletedDescription = "You have collected 10.000 coins.",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            Achievements.Add(new Achievement
            {
                Name = "Coins coins coins",
                AchievementId = "grp.YSG_Coins4",
                IncompleteDescription = "Collect 100.000 coins.",
                CompletedDescription = "You have collected 100.000 coins.",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            Achievements.Add(new Achievement
            {
                Name = "Kleptomaniac",
                AchievementId = "grp.YSG_Coins5",
                IncompleteDescription = "Collect 1.000.000 coins!",
                CompletedDescription = "You have collected 1.000.000 coins! You die-hard!",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            Achievements.Add(new Achievement
            {
                Name = "All coins",
                AchievementId = "grp.YSG_CoinsAll",
                IncompleteDescription = "Collect all the coins from a single level.",
                CompletedDescription = "You have collected all the coins from a single level.",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
            Achievements.Add(new Achievement
            {
                Name = "No rewind",
                AchievementId = "grp.YSG_RewindNo",
                IncompleteDescription = "Complete a level without rewinding.",
                CompletedDescription = "You have completed a level without rewinding.",
                Points = 10,
                Image = GetDefaultTexture(Color.blue)
            });
        }
        #endregion

        #region Auth

        public void AuthenticateLocalUser(ActionCallback callback)
        {
            if (!_isAuthenticated)
            {
                // Only the first call builds the user; later calls reuse it.
                _isAuthenticated = true;

                _localUser = new User {
                    UserId = "ID:10053",
                    UserName = "Fred",
                    Image = GetDefaultTexture(Color.green)
                };
            }

            // This sits outside the if so that a DummyCenter created after sign-in still gets
            // LocalUser on its own first call; without it, that instance's LocalUser would stay
            // null.
            LocalUser = _localUser;

            // A null callback is allowed here. Most other methods return at once on a null
            // callback without doing anything.
            if (callback != null)
                callback(Error.None);
        }

        public User LocalUser { get; private set; }

        #endregion

        #region Achievements

        private static Texture2D GetDefaultTexture(Color color)
        {
            // Fills 32 × 32 = 1024 pixels, the count SetPixels needs for this size; Apply commits
            // them to the texture.
            Texture2D texture = new Texture2D(32, 32);
            var pix = new List<Color>();
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                    pix.Add(color);

            texture.SetPixels(pix.ToArray());
            texture.Apply();
            return texture;
        }

        public void GetAllAchievements(AchievementCallback callback)
        {
            if (callback == null)
                return;

            if (!_isAuthenticated)
            {
                callback(new List<Achievement>(), Error.NotAuthenticated);
                return;
            }

            // Hands out the static list itself, not a copy, so later unlocks and progress posts
            // show through a list the caller already holds.
            callback(Achievements, Error.None);
        }

        public void UnlockAchievement(string achievementId, ActionCallback callback)
        {
            if (callback == null)
                return;

            if (!_isAuthenticated)
            {
                callback(Error.NotAuthenticated);
                return;
            }

            // Linear search by exact, case-sensitive id; an unknown or null id gives IdNotFound.
            var achievement = Achievements.FirstOrDefault(a => a.AchievementId == achievementId);
            if (achievement == null)
            {
                callback(Error.IdNotFound);
                return;
            }

            // Unlocking an entry that is already at 1 still reports Error.None.
            achievement.Progress = 1;
            callback(Error.None);
        }

        public void PostAchievementProgress(string achievementId, float progress, ActionCallback callback)
        {
            if (callback == null)
                return;

            if (!_isAuthenticated)
            {
                callback(Error.NotAuthenticated);
                return;
            }

            var achievement = Achievements.FirstOrDefault(a => a.AchievementId == achievementId);
            if (achievement == null)
            {
                callback(Error.IdNotFound);
                return;
            }

            // Progress never goes down. At 0.5, posting 0.3 keeps 0.5, and posting 0.8 sets 0.8.
            // The value is not clamped here, so posting 1.5 stores 1.5. After UnlockAchievement
            // has set 1, any lower post changes nothing.
            achievement.Progress = Mathf.Max(achievement.Progress, progress);
            callback(Error.None);
        }

        #endregion

        #region Leaderboards

        public void GetAllLeaderboards(LeaderboardCallback callback)
        {
            // Runs before both the callback check and the sign-in check, so every call resets the
            // cache, and any score posted earlier goes back to 2000.
            Leaderboards.Clear();

            var leaderboard = new Leaderboard();
            leaderboard.LeaderboardId = "C01L03";
            // The single entry belongs to LocalUser as it is at this moment; before sign-in that
            // is null, and the board is still cached with that entry.
            leaderboard.BoardScores = new List<Score>()
            {
                new Score()
                {
                    // Each rebuild stamps the entry with the local time of the call.
                    DateTime = DateTime.Now,
                    ScoreValue = 2000,
                    User = LocalUser
                }
            };

            leaderboard.SortScores();
            // Added whether or not the user is signed in; only the callback result depends on
            // sign-in.
            Leaderboards.Add(leaderboard);

            if (callback == null)
                return;

            if (!_isAuthenticated)
            {
                callback(new List<Leaderboard>(), Error.NotAuthenticated);
                return;
            }

            // The caller gets the static list itself, which the next call clears.
            callback(Leaderboards, Error.None);
        }

        public void LoadScores(string boardId, StringScoreCallback callback, string format = "%s")
        {
            if (callback == null)
                return;

            if (!_isAuthenticated)
            {
                callback(new List<string>(), Error.NotAuthenticated);
                return;
            }

            var board = Leaderboards.FirstOrDefault(l => l.LeaderboardId == boardId);
            if (board == null)
            {
                callback(new List<string>(), Error.IdNotFound);
                return;
            }

            // i is the 1-based rank written for %r, counted in the order board.Scores yields
            // entries.
            var i = 1;
            var list = new List<string>();

            foreach (var score in board.Scores)
            {
                // With format "%r) %s" and entries of 2000 then 1500, the lines are "1) 2000" and
                // "2) 1500".
                var str = format.Replace("%r", i.ToString(System.Globalization.CultureInfo.InvariantCulture));
                str = str.Replace("%s", score.ScoreValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
                str = str.Replace("%d", score.DateTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
                // %u is replaced last, so text inside a user name is not scanned for other
                // placeholders.
                str = str.Replace("%u", score.User.UserName);

                list.Add(str);
                ++i;
            }

            callback(list, Error.None);
        }

        public void LoadScores(string boardId, ScoreCallback callback)
        {
            if (callback == null)
                return;

            if (!_isAuthenticated)
            {
                callback(new List<Score>(), Error.NotAuthenticated);
                return;
            }

            var board = Leaderboards.FirstOrDefault(l => l.LeaderboardId == boardId);
            if (board == null)
            {
                callback(new List<Score>(), Error.IdNotFound);
                return;
            }

            // Passes the board's own list rather than a copy, so later PostScore changes show
            // through it.
            callback(board.BoardScores, Error.None);
        }

        public void PostScore(string boardId, int score, ActionCallback callback)
        {
            if (callback == null)
                return;

            if (!_isAuthenticated)
            {
                callback(Error.NotAuthenticated);
                return;
            }

            var board = Leaderboards.FirstOrDefault(l => l.LeaderboardId == boardId);
            if (board == null)
            {
                callback(Error.IdNotFound);
                return;
            }

            // The entry is found with == against this instance's LocalUser; if none matches, the
            // result is UnknownError rather than IdNotFound.
            var sc = board.BoardScores.FirstOrDefault(s => s.User == LocalUser);
            if (sc == null)
            {
                callback(Error.UnknownError);
                return;
            }

            // Keeps the higher value: posting 1500 over 2000 leaves 2000, and posting 2500 sets
            // 2500.
            sc.ScoreValue = Mathf.Max(score, sc.ScoreValue);

            // Re-sorted because the changed value can move the entry.
            board.SortScores();

            callback(Error.None);
        }

        #endregion
    }
}
