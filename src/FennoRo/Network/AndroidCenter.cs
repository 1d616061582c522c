/*
 * Connects the game's social interface to a Java game-services object on Android. Achievement
 * lists come back from Java through a NativeListener event, and unlocks are sent to Java, while
 * sign-in and leaderboards are kept in this class. Sign-in state and both caches are static, so
 * every instance shares them. GetAllAchievements must run before UnlockAchievement, and
 * GetAllLeaderboards before LoadScores or PostScore, because those methods look ids up only in the
 * caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FennoRo.Network
{
  public class AndroidCenter : ISocialCenter
  {
    /// <summary>
    /// Set by the first AuthenticateLocalUser call and never cleared; while it is false, most
    /// public methods answer Error.NotAuthenticated.
    /// </summary>
    private static bool _isAuthenticated;

    /// <summary>
    /// Filled only by AchievementResult, so every entry is an AndroidAchievement, which the cast in
    /// UnlockAchievement relies on.
    /// </summary>
    private static readonly List<Achievement> Achievements = new List<Achievement>();

    /// <summary>
    /// Holds at most one board, and only after GetAllLeaderboards has run while signed in.
    /// </summary>
    private static readonly List<Leaderboard> Leaderboards = new List<Leaderboard>();

    /// <summary>
    /// The one handler that passes Java's achievement results to the latest GetAllAchievements
    /// callback.
    /// </summary>
    private static NativeListener.AchievementResultDelegate _achievementResultHandler;

    private AndroidJavaObject _java;

    public AndroidCenter()
    {
      // Fetches the static GameServices Java object once; achievement requests and unlocks go
      // through it.
      _java = RalviTraLibrary.Instance.AndroidLibrary.GetStatic<AndroidJavaObject>("GameServices");
    }

    public User LocalUser { get; private set; }
    
    public void AuthenticateLocalUser(ActionCallback callback)
    {
      // Only the first call creates the user; later calls keep it and still report Error.None.
      if (!_isAuthenticated)
      {
        _isAuthenticated = true;

        LocalUser = new User()
        {
          UserId = "ID:10053",
          UserName = "Fred",
          Image = GetDefaultTexture(Color.green)
        };
      }

      if (callback != null)
        callback(Error.None);
    }

    private static Texture2D GetDefaultTexture(Color color)
    {
      // Fills 32 × 32 = 1024 pixels row by row, which is the count SetPixels needs for this size;
      // Apply then commits them to the texture.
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

      // Each call replaces the handler, so a result reaches only the latest callback.
      NativeListener.AchievementResultEvent -= _achievementResultHandler;
      // The lambda captures this instance and the callback, so the result is handled by the center
      // that made the request.
      _achievementResultHandler = (e) => AchievementResult(e, callback);
      NativeListener.AchievementResultEvent += _achievementResultHandler;

      // The list arrives later through AchievementResultEvent, not as a return value.
      _java.Call("GetAchievements");
    }

    private void AchievementResult(NativeListener.AchievementResultArgs eventArgs, AchievementCallback callback)
    {
      // The cache is cleared first so that it holds only the latest Java list. The callback
      // receives this same list object, which the next result clears and refills.
      Achievements.Clear();
      foreach (var data in eventArgs.Achievements)
      {
        Achievements.Add(new AndroidAchievement(data));
      }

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

      // Fails with IdNotFound until GetAllAchievements has filled the cache.
      var achievement = Achievements.FirstOrDefault(a => a.AchievementId == achievementId);
      if (achievement == null)
      {
        callback(Error.IdNotFound);
        return;
      }

      // Java is sent the Android id, not AchievementId.
      var aa = (AndroidAchievement) achievement;
      _java.Call("UnlockAchievement", aa.AndroidId);

      // Progress is set locally straight after the Java call, without waiting for any reply.
      achievement.Progress = 1;
      callback(Error.None);
    }

    public void PostAchievementProgress(string achievementId, float progress, ActionCallback callback)
    {
      if (callback == null)
        return;

      callback(Error.PostFailed);
    }

    /// <summary>
    /// Rebuilds one fixed board with one score for the local user. This happens even without a
    /// callback, and the board's score resets to 2000. Before sign-in there is no local user, so
    /// the cache is only cleared.
    /// </summary>
    public void GetAllLeaderboards(LeaderboardCallback callback)
    {
      Leaderboards.Clear();

      var leaderboard = new Leaderboard();
      leaderboard.LeaderboardId = "C01L03";
      leaderboard.BoardScores = new List<Score>()
      {
        new Score()
        {
          DateTime = DateTime.Now,
          ScoreValue = 2000,
          User = LocalUser
        }
      };
      
      leaderboard.SortScores();
      if (_isAuthenticated)
        Leaderboards.Add(leaderboard);
      
      if (callback == null)
        return;

      if (!_isAuthenticated)
      {
        callback(new List<Leaderboard>(), Error.NotAuthenticated);
        return;
      }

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

      // i is the 1-based rank written for %r, counted in the order board.Scores yields entries.
      var i = 1;
      var list = new List<string>();

      foreach (var score in board.Scores)
      {
        // With format "%r) %s" and entries of 2000 then 1500, the lines are "1) 2000" and "2)
        // 1500". %u is replaced last, so text inside a user name is never scanned for other
        // placeholders.
        var str = format.Replace("%r", i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        str = str.Replace("%s", score.ScoreValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
        str = str.Replace("%d", score.DateTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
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

      // Passes the board's own list rather than a copy, so later PostScore changes show through
      // it.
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

      // Finds the local user's entry by comparing each score's User with LocalUser using ==.
      var sc = board.BoardScores.FirstOrDefault(s => s.User == LocalUser);
      if (sc == null)
      {
        callback(Error.UnknownError);
        return;
      }

      // Keeps the higher value: posting 1500 over 2000 leaves 2000, and posting 2500 sets 2500.
      // The raise lasts only until the next GetAllLeaderboards rebuild.
      sc.ScoreValue = Mathf.Max(score, sc.ScoreValue);

      // Re-sorted because the changed value can move the entry.
      board.SortScores();

      callback(Error.None);
    }
  }
}
