/*
 * Keeps a local list of leaderboards fetched through the parent's SocialCenter, and tracks a
 * Status for how well that list is in sync. LoadLeaderboards replaces the whole list and raises
 * LeaderboardsLoadedEvent. UpdateLeaderboard quietly refreshes or adds a single board. PostScore
 * works as a chain: it checks the board is known, posts the score, marks the list OutOfSync,
 * reloads that board's scores, and then raises LeaderboardUpdatedEvent. Initialize should run
 * first, so the list exists before any of these are called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalviTra.Library.Extensions;

namespace FennoRo.Network
{
  public class LeaderboardManager
  {
    public delegate void LeaderboardsLoadedHandler(LeaderboardManager manager, LeaderboardsLoadedArgs eventArgs);

    public delegate void LeaderboardUpdatedHandler(LeaderboardManager manager, LeaderboardUpdatedArgs eventArgs);

    private readonly NetworkManager _networkParent;

    private List<Leaderboard> _leaderboards;

    public LeaderboardManager(NetworkManager parent)
    {
      _networkParent = parent;
      // Begins as OutOfSync; only a successful LoadLeaderboards or score reload changes it.
      Status = Status.OutOfSync;
    }

    public Status Status { get; private set; }

    public ReadOnlyCollection<ILeaderboard> Leaderboards
    {
      // Builds a new snapshot list on every call, and throws if _leaderboards is still null
      // because neither Initialize nor a load has run.
      get { return new ReadOnlyCollection<ILeaderboard>(_leaderboards.Select(l => (ILeaderboard) l).ToList()); }
    }

    public event LeaderboardsLoadedHandler LeaderboardsLoadedEvent;

    public event LeaderboardUpdatedHandler LeaderboardUpdatedEvent;
    
    private void OnLeaderboardsLoadedEvent(LeaderboardsLoadedArgs eventargs)
    {
      var handler = LeaderboardsLoadedEvent;
      if(handler != null)
        handler(this, eventargs);
    }

    private void OnLeaderboardUpdatedEvent(LeaderboardUpdatedArgs eventargs)
    {
      var handler = LeaderboardUpdatedEvent;
      if(handler != null)
        handler(this, eventargs);
    }

    public void Initialize()
    {
      // An empty list here lets LeaderboardUpdated add boards before LoadLeaderboards has
      // returned.
      _leaderboards = new List<Leaderboard>();
    }

    public void LoadLeaderboards()
    {
      _networkParent.SocialCenter.GetAllLeaderboards(LeaderboardsLoaded);
    }

    public void UpdateLeaderboard(string id)
    {
      _networkParent.SocialCenter.LoadScores(id, (s, e) => LeaderboardUpdated(s, e, id));
    }
    
    /// <summary>
    /// Errors are ignored silently. An unknown id adds a new board and a known one has its scores
    /// replaced, and unlike ScoresLoaded no event is raised.
    /// </summary>
    private void LeaderboardUpdated(List<Score> scores, Error error, string id)
    {
      if (error != Error.None)
        return;
      
      var board = DoesLeaderboardExist(id);
      if (board == null)
      {
        board = new Leaderboard() {BoardScores = scores, LeaderboardId = id};
        _leaderboards.Add(board);
      }
      else
      {
        board.BoardScores = scores;
      }
    }

    private void LeaderboardsLoaded(List<Leaderboard> leaderboards, Error error)
    {
      if (error != Error.None)
      {
        // The earlier list is kept, so callers still see the last good data.
        Status = Status.LoadFailed;
        OnLeaderboardsLoadedEvent(new LeaderboardsLoadedArgs(false));
        return;
      }

      // The returned list replaces the current one outright, so boards added by LeaderboardUpdated
      // are dropped.
      _leaderboards = leaderboards;

      Status = Status.Remove(Status.OutOfSync);
      OnLeaderboardsLoadedEvent(new LeaderboardsLoadedArgs(true));
    }

    public void PostScore(string boardId, int score, Action<Error, object[]> callback = null, params object[] param)
    {
      // An unknown board id reports IdNotFound through the callback, and nothing is posted.
      if (DoesLeaderboardExist(boardId, callback, param) == null)
        return;

      _networkParent.SocialCenter.PostScore(boardId, score, (error) => ScorePosted(boardId, error, callback, param));
    }

    private void ScorePosted(string boardId, Error error, Action<Error, object[]> callback, params object[] param)
    {
      if (error != Error.None)
      {
        if (callback != null)
          callback(error, param);

        return;
      }

      // Stays OutOfSync until the reload below succeeds.
      Status = Status.Add(Status.OutOfSync);
      _networkParent.SocialCenter.LoadScores(boardId, (scores, error2) => ScoresLoaded(boardId, scores, error2, callback, param));
    }

    private void ScoresLoaded(string boardId, List<Score> scores, Error error, Action<Error, object[]> callback, params object[] param)
    {
      // The callback gets the reload's error, not the post's, and it runs before the scores are
      // stored.
      if (callback != null)
        callback(error, param);

      if (error != Error.None)
        return;

      var leaderboard = _leaderboards.FirstOrDefault(b => b.LeaderboardId == boardId);
      // If the board is gone, the scores are discarded and Status stays OutOfSync.
      if (leaderboard == null)
        return;

      leaderboard.BoardScores = scores;
      OnLeaderboardUpdatedEvent(new LeaderboardUpdatedArgs(leaderboard));

      Status = Status.Remove(Status.OutOfSync);
    }

    public ILeaderboard GetLeaderBoard(string id)
    {
      return DoesLeaderboardExist(id);
    }

    private Leaderboard DoesLeaderboardExist(string boardId, Action<Error, object[]> callback = null, params object[] param)
    {
      // A null list counts as no match; the callback fires only when nothing matches.
      Leaderboard board = null;
      if (_leaderboards != null)
        board = _leaderboards.FirstOrDefault(l => l.LeaderboardId == boardId);

      if (board == null)
      {
        if (callback != null)
          callback(Error.IdNotFound, param);
        return null;
      }

      return board;
    }
  }

  public class LeaderboardsLoadedArgs : EventArgs
  {
    public LeaderboardsLoadedArgs(bool success)
    {
      Success = success;
    }

    public bool Success { get; private set; }
  }

  public class LeaderboardUpdatedArgs : EventArgs
  {
    public LeaderboardUpdatedArgs(ILeaderboard leaderboard)
    {
      Leaderboard = leaderboard;
    }

    public ILeaderboard Leaderboard { get; private set; }
  }
}
