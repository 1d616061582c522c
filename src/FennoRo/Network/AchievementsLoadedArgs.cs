/*
 * Event payload telling AchievementsLoadedEvent handlers whether the full achievement fetch
 * finished without error.
 */
using System;

namespace FennoRo.Network
{
    public class AchievementsLoadedArgs : EventArgs
    {
        public AchievementsLoadedArgs (bool success)
        {
            Success = success;
        }


        public bool Success { get; private set; }
    }
}
