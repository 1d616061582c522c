/*
 * Tracks a daily reward streak in PlayerPrefs as a stored claim date plus a counter of claims,
 * resetting the counter once a day is skipped.
 */
using System;
using UnityEngine;

namespace FennoRo.GamePlay
{
    public static class DailyRewardManager
    {
        public static bool RewardClaimed
        {
            get
            {
                var lastDate = DateTime.Parse(DateTime.Now.ToShortDateString());
                var lastClaim = lastDate.AddDays(-1);
                // The short date round trip drops the time of day, so differences are whole days;
                // a missing or unparsable stored date counts as yesterday, meaning not yet
                // claimed.
                if(!DateTime.TryParse(PlayerPrefs.GetString("LastDailyRewardClaim", "NO DATE"), out lastClaim))
                    lastClaim = lastDate.AddDays(-1);
                var diff = lastDate - lastClaim;
                // Reading has a side effect: last claim Monday and now Wednesday gives 2 days and
                // resets the streak.
                if (diff.TotalDays >= 2)
                    Day = 0;
                return diff.TotalDays < 1;
            }
            set
            {
                // Assigning false is ignored; true advances Day and stamps today's date.
                if (!value)
                    return;
                Day++;
                PlayerPrefs.SetString("LastDailyRewardClaim", DateTime.Now.ToShortDateString());
                PlayerPrefs.Save();
            }
        }

        public static int Day
        {
            get
            {
                return PlayerPrefs.GetInt("DailyRewardCount", 0);
            }
            private set
            {
                PlayerPrefs.SetInt("DailyRewardCount",value);
                PlayerPrefs.Save();
            }
        }
    }
}
