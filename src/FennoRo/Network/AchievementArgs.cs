/*
 * Event payload that hands one achievement to AchievementManager's unlocked and updated event
 * handlers.
 */
using System;

namespace FennoRo.Network
{
    public class AchievementArgs : EventArgs
    {
        public AchievementArgs (IAchievement achievement)
        {
            Achievement = achievement;
        }


        public IAchievement Achievement { get; private set; }
    }
}
