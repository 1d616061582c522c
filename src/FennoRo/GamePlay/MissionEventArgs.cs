/*
 * Immutable payloads for the mission events: whether the mission table loaded, and which new
 * mission took a claimed mission's place.
 */
using UnityEngine;

namespace FennoRo.GamePlay
{
    public class MissionsLoadedEventArgs
    {
        public MissionsLoadedEventArgs(bool succes)
        {
            Succes = succes;
        }

        public bool Succes { get; private set; }
    }

    public class NewMissionSelectedEventArgs
    {
        public NewMissionSelectedEventArgs(Mission newMission, Mission oldMission)
        {
            NewMission = newMission;
            OldMission = oldMission;
        }

        public Mission NewMission { get; private set; }
        /// <summary>
        /// This mission is already disposed by the time the event is raised.
        /// </summary>
        public Mission OldMission { get; private set; }
    }
}
