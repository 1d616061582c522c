/*
 * Asynchronous social service facade that authenticates the local user and reads or posts
 * achievements and leaderboard scores. Every operation reports through a callback carrying an
 * Error instead of returning a value, and LoadScores also has an overload that yields formatted
 * strings.
 */
namespace FennoRo.Network
{
    public delegate void ActionCallback(Error error);

    public interface ISocialCenter
    {
        User LocalUser { get; }

        void AuthenticateLocalUser(ActionCallback callback);

        void GetAllAchievements(AchievementCallback callback);
        void UnlockAchievement(string achievementId, ActionCallback callback);
        void PostAchievementProgress(string achievementId, float progress, ActionCallback callback);

        void GetAllLeaderboards(LeaderboardCallback callback);
        void LoadScores(string boardId, StringScoreCallback callback, string format);
        void LoadScores(string boardId, ScoreCallback callback);
        void PostScore(string boardId, int score, ActionCallback callback);
    }
}
