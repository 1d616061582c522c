/*
 * Carries a mission's state before and after a change, set once in the constructor; both
 * properties have private setters, so handlers can only read them.
 */
namespace FennoRo.GamePlay
{
    using System;

    public class MissionStateChangedEventArgs : EventArgs
    {
        public MissionStateChangedEventArgs(Mission.MissionState previousMissionState, Mission.MissionState currentMissionState)
        {
            this.PreviousMissionState = previousMissionState;
            this.CurrentMissionState = currentMissionState;
        }

        public Mission.MissionState CurrentMissionState { get; private set; }

        public Mission.MissionState PreviousMissionState { get; private set; }
    }
}
