/*
 * Holds one leaderboard entry. The second constructor copies the date and the value, cast from
 * long to int, from a Unity score.
 */
using System;
using UnityEngine.SocialPlatforms;

namespace FennoRo.Network
{
  public class Score : IScore
  {
    public Score()
    {
    }

    public Score(UnityEngine.SocialPlatforms.IScore score)
    {
      ScoreValue = (int) score.value;
      DateTime = score.date;
    }

    public User User { get; set; }

    public int ScoreValue { get; set; }

    public DateTime DateTime { get; set; }
  }
}
