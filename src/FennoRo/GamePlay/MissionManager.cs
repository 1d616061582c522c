using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace FennoRo.GamePlay
{
    /// <summary>
    /// Process-wide mission list: loads the mission definitions, keeps three active missions, and
    /// replaces each one with the next definition in the table once its reward is claimed. Its
    /// event arguments are in MissionManager.cs.
    /// </summary>
    public class MissionManager
    {
        public delegate void MissionsLoadedEventHandler(MissionManager sender, MissionsLoadedEventArgs eventArgs);
        public delegate void NewMissionSelectedEventHandler(MissionManager sender, NewMissionSelectedEventArgs eventArgs);

        public static readonly MissionManager Instance = new MissionManager();

        public event MissionsLoadedEventHandler MissionsLoadedEvent;
        public event NewMissionSelectedEventHandler NewMissionSelectedEvent;

        /// <summary>
        /// Resources path of the missions table (a JSON list of the objects MissionData reads).
        /// </summary>
        private const string MissionsResourcePath = "Data/Missions";

        private const int ActiveMissionCount = 3;

        private readonly List<MissionData> _missionDatas = new List<MissionData>();
        private readonly List<Mission> _activeMissions = new List<Mission>();
        private bool _activeMissionsSelected;

        private MissionManager()
        {
        }

        #region Properties

        /// <summary>
        /// True once the table has been read.
        /// </summary>
        public bool MissionsLoaded { get; private set; }

        /// <summary>
        /// The three missions in play. Missions listen to the inventory, which GameManager creates
        /// after LoadAllMissions, so when no saved missions were restored the first ones are
        /// chosen on first use.
        /// </summary>
        public List<Mission> ActiveMissions
        {
            get
            {
                if (!_activeMissionsSelected && MissionsLoaded)
                {
                    InitActiveMissions(new ArrayList(), true);
                }

                return _activeMissions;
            }
        }

        /// <summary>
        /// The active missions that reached their target and wait to be claimed. A new list on
        /// every call, so claiming while going through it is safe.
        /// </summary>
        public List<Mission> CompletedMissions
        {
            get { return ActiveMissions.Where(mission => mission.State == Mission.MissionState.Completed).ToList(); }
        }

        #endregion

        /// <summary>
        /// Reads the missions table from Resources and raises MissionsLoadedEvent. Entries that
        /// MissionData cannot read are skipped.
        /// </summary>
        public void LoadAllMissions()
        {
            _missionDatas.Clear();
            _missionDatas.AddRange(ItemManager.LoadTable(MissionsResourcePath, MissionData.CreateMissionData));

            MissionsLoaded = true;
            var handler = MissionsLoadedEvent;
            if (handler != null) handler(this, new MissionsLoadedEventArgs(true));
        }

        /// <summary>
        /// Replaces the active missions with saved ones, entries of {"mission_id", "amount"} as
        /// ActiveMissionsToArrayList writes them. Ids the missions table no longer has are skipped.
        /// With selectMissingMissions the list is then topped up to three with new missions.
        /// </summary>
        public void InitActiveMissions(ArrayList activeMissions, bool selectMissingMissions)
        {
            foreach (var mission in _activeMissions)
            {
                mission.Dispose();
            }

            _activeMissions.Clear();
            _activeMissionsSelected = true;

            foreach (Hashtable entry in activeMissions)
            {
                int missionId = int.Parse(entry["mission_id"].ToString());
                var missionData = _missionDatas.FirstOrDefault(data => data.MissionId == missionId);
                if (missionData == null)
                {
                    continue;
                }

                var restored = CreateMission(missionData, int.Parse(entry["amount"].ToString()));
                if (restored != null)
                {
                    _activeMissions.Add(restored);
                }
            }

            if (!selectMissingMissions)
            {
                return;
            }

            while (_activeMissions.Count < ActiveMissionCount)
            {
                // Continues after the last mission in play, so new missions follow the table order.
                var last = _activeMissions.LastOrDefault();
                var next = SelectNextMission(last == null ? -1 : _missionDatas.IndexOf(last.MissionData), null);
                if (next == null)
                {
                    break;
                }

                _activeMissions.Add(next);
            }
        }

        /// <summary>
        /// The active missions as saved in Statistics.json: one {"mission_id", "amount"} per mission.
        /// </summary>
        public ArrayList ActiveMissionsToArrayList()
        {
            var list = new ArrayList();

            foreach (var mission in ActiveMissions)
            {
                list.Add(new Hashtable
                {
                    { "mission_id", mission.MissionData.MissionId },
                    { "amount", mission.Amount }
                });
            }

            return list;
        }

        /// <summary>
        /// Called by Mission.ClaimReward: puts the next mission in the claimed one's place, disposes
        /// the claimed one and raises NewMissionSelectedEvent.
        /// </summary>
        internal void ReplaceMission(Mission oldMission)
        {
            int index = _activeMissions.IndexOf(oldMission);
            if (index < 0)
            {
                return;
            }

            var newMission = SelectNextMission(_missionDatas.IndexOf(oldMission.MissionData), oldMission);
            if (newMission == null)
            {
                return;
            }

            _activeMissions[index] = newMission;
            oldMission.Dispose();

            var handler = NewMissionSelectedEvent;
            if (handler != null) handler(this, new NewMissionSelectedEventArgs(newMission, oldMission));
        }

        /// <summary>
        /// Creates a new mission (amount 0) from the first definition after position
        /// previousIndex, wrapping to the start, that is not in play. The mission being replaced
        /// counts as not in play, so a table of three or fewer missions repeats them.
        /// </summary>
        private Mission SelectNextMission(int previousIndex, Mission replacedMission)
        {
            for (int offset = 1; offset <= _missionDatas.Count; offset++)
            {
                var missionData = _missionDatas[(previousIndex + offset + _missionDatas.Count) % _missionDatas.Count];

                if (_activeMissions.Any(mission => mission != replacedMission && mission.MissionData == missionData))
                {
                    continue;
                }

                var mission = CreateMission(missionData, 0);
                if (mission != null)
                {
                    return mission;
                }
            }

            return null;
        }

        /// <summary>
        /// The Mission subclass for the definition's type, or null for a type that has none.
        /// </summary>
        private static Mission CreateMission(MissionData missionData, int amount)
        {
            switch (missionData.MissionType)
            {
                case MissionType.CollectCoinsSingleLevel:
                    return new CollectCoinsSingleLevelMission(missionData, amount);
                case MissionType.CollectCoins:
                    return new CollectCoinsMission(missionData, amount);
                case MissionType.ChallengeFriend:
                    return new ChallengeFriendMission(missionData, amount);
                default:
                    Debug.LogWarning("No mission class for mission type " + missionData.MissionType + " (mission " + missionData.MissionId + ").");
                    return null;
            }
        }
    }
}
