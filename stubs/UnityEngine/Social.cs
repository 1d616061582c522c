// Stand-in for UnityEngine's Social (the platform has no social service here: sign-in and reports fail, loads are empty).
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        private static readonly ILocalUser LocalUser = new NoLocalUser();

        public static ILocalUser localUser
        {
            get { return LocalUser; }
        }

        public static ILeaderboard CreateLeaderboard()
        {
            return new NoLeaderboard();
        }

        public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            callback(new IUserProfile[0]);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback(new IAchievement[0]);
        }

        public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
        {
            callback(new IAchievementDescription[0]);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            callback(false);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            callback(false);
        }

        private class NoLocalUser : ILocalUser
        {
            public string userName
            {
                get { return string.Empty; }
            }

            public string id
            {
                get { return "0"; }
            }

            public Texture2D image
            {
                get { return null; }
            }

            public bool authenticated
            {
                get { return false; }
            }

            public void Authenticate(Action<bool> callback)
            {
                callback(false);
            }
        }

        private class NoLeaderboard : ILeaderboard
        {
            public string id { get; set; }

            public UserScope userScope { get; set; }

            public IScore[] scores
            {
                get { return new IScore[0]; }
            }

            public void LoadScores(Action<bool> callback)
            {
                callback(false);
            }
        }
    }
}
