using System;
using System.Collections;

using RalviTra.Library.Localization;

using UnityEngine;

using Environment = System.Environment;

namespace FennoRo.GamePlay
{
    /// <summary>
    /// Mission definition loaded from the missions table: what to do, how much of it, and what
    /// completing it pays.
    /// </summary>
    public class MissionData
    {
        #region Properties

        public int MissionId { get; private set; }

        /// <summary>
        /// Picks the Mission subclass that tracks the progress.
        /// </summary>
        public MissionType MissionType { get; private set; }

        /// <summary>
        /// The amount a mission has to reach to be completed.
        /// </summary>
        public int TargetAmount { get; private set; }

        public MissionRewardType RewardType { get; private set; }

        /// <summary>
        /// Coins or rewinds paid on claiming, depending on RewardType.
        /// </summary>
        public int RewardAmount { get; private set; }

        /// <summary>
        /// Stars added to the rank total on claiming; also picks the icon ("Star1".."Star3").
        /// </summary>
        public int StarRating { get; private set; }

        private string NameKey { get; set; }

        private string DescriptionKey { get; set; }

        /// <summary>
        /// The (localized) name; {0} in the text is the target amount.
        /// </summary>
        public string MissionName
        {
            get { return Localization.Instance.GetLocalizedString(NameKey, TargetAmount); }
        }

        /// <summary>
        /// The (localized) description; {0} in the text is the target amount.
        /// </summary>
        public string MissionDescription
        {
            get { return Localization.Instance.GetLocalizedString(DescriptionKey, TargetAmount); }
        }

        #endregion

        /// <summary>
        /// Creates a mission definition from one table entry, or null when the entry cannot be read.
        /// </summary>
        public static MissionData CreateMissionData(Hashtable table)
        {
            var missionData = new MissionData();

            if (missionData.LoadMissionData(table))
            {
                return missionData;
            }

            return null;
        }

        /// <summary>
        /// Reads every key of the entry; numbers may come as JSON numbers or numeric strings, the
        /// type names must match MissionType and MissionRewardType exactly.
        /// </summary>
        private bool LoadMissionData(Hashtable table)
        {
            try
            {
                MissionId = int.Parse(table["mission_id"].ToString());
                MissionType = (MissionType)Enum.Parse(typeof(MissionType), table["mission_type"].ToString());
                TargetAmount = int.Parse(table["target_amount"].ToString());
                RewardType = (MissionRewardType)Enum.Parse(typeof(MissionRewardType), table["reward_type"].ToString());
                RewardAmount = int.Parse(table["reward_amount"].ToString());
                StarRating = int.Parse(table["star_rating"].ToString());
                NameKey = table["name_key"].ToString();
                DescriptionKey = table["description_key"].ToString();

                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("An error occured while trying to load a mission, json error."
                    + Environment.NewLine
                    + e);
            }

            return false;
        }
    }
}
