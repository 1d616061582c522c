/*
 * Leaderboard and score contracts: a board exposes its scores as a read-only collection, each
 * score links a value, a time and a user, and callbacks return loaded boards, scores or score
 * strings with an Error.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FennoRo.Network
{
    public interface ILeaderboard
    {
        string                    LeaderboardId { get; }
        string                    Name          { get; }
        string                    Description   { get; }
        ReadOnlyCollection<IScore>   Scores        { get; }
    }

    public delegate void LeaderboardCallback(List<Leaderboard> leaderboards, Error error);

    public interface IScore
    {
        int     ScoreValue { get; }
        System.DateTime DateTime { get; }
        User    User { get; }
    }

    public delegate void ScoreCallback(List<Score> scores, Error error);
    public delegate void StringScoreCallback(List<string> scores, Error error);
}
