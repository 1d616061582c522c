// Stand-in for UnityEngine.SocialPlatforms' interfaces (the platform's social service is not here).
using System;

namespace UnityEngine.SocialPlatforms
{
    public enum UserScope
    {
        Global = 0
    }

    public interface IUserProfile
    {
        string userName { get; }

        string id { get; }

        Texture2D image { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }

        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; }

        double percentCompleted { get; }
    }

    public interface IAchievementDescription
    {
        string id { get; }

        string title { get; }

        Texture2D image { get; }

        string achievedDescription { get; }

        string unachievedDescription { get; }

        bool hidden { get; }

        int points { get; }
    }

    public interface IScore
    {
        string userID { get; }

        long value { get; }

        DateTime date { get; }

        string formattedValue { get; }

        int rank { get; }
    }

    public interface ILeaderboard
    {
        string id { get; set; }

        UserScope userScope { get; set; }

        IScore[] scores { get; }

        void LoadScores(Action<bool> callback);
    }
}
