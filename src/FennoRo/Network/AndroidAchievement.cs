/*
 * Builds an Achievement from a string dictionary of Android achievement fields. The state code
 * sets visibility and progress, and the text fields are copied. The platform id is translated into
 * the shared AchievementId that AchievementManager searches by. The dictionary must hold the
 * state, id, description and name keys, or the indexer throws KeyNotFoundException.
 */
using System.Collections.Generic;

namespace FennoRo.Network
{
	/// <summary>
	/// Android implementation of Achievement.
	/// </summary>
	public class AndroidAchievement : Achievement
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidAchievement"/> class.
        /// </summary>
        /// <param name="achievement">Achievement.</param>
        public AndroidAchievement (Dictionary<string, string> achievement)
		{
			// Only progress 0 or 1 comes out of here: state "0" gives full progress, "1" is
			// visible with none, and "2" is hidden with none. Any other code leaves Hidden and
			// Progress unassigned by this constructor.
			switch (achievement["state"])
			{
			case "0":
				Hidden = false;
                Progress = 1f;
				break;
			case "1":
				Hidden = false;
                Progress = 0f;
				break;
			case "2":
				Hidden = true;
                Progress = 0f;
				break;
			}

			// Kept separately because AchievementId below may be replaced by a mapped name, so the
			// raw platform id is not lost.
			AndroidId = achievement["id"];
            CompletedDescription = null;
			IncompleteDescription = achievement["description"];
			Name = achievement["name"];
			Image = null;

            // AchievementManager matches every unlock and update request against AchievementId, so
            // each known platform id is renamed to a shared name. For example, a record whose id
            // matches the first case is found by UnlockAchievement("grp.YSG_FinishChapter1").
            switch (AndroidId)
            {
                case "CgkI8bnh8uQGEAIQAA":
                    AchievementId = "grp.YSG_FinishChapter1";
                    break;
                case "CgkI8bnh8uQGEAIQAQ":
                    AchievementId = "grp.YSG_FinishChapter2";
                    break;
                case "CgkI8bnh8uQGEAIQAg":
                    AchievementId = "grp.YSG_ChallengeAFriend";
                    break;
                case "CgkI8bnh8uQGEAIQAw":
                    AchievementId = "grp.YSG_ChallengeAccept";
                    break;
                case "CgkI8bnh8uQGEAIQBA":
                    AchievementId = "grp.YSG_ChallengeWin";
                    break;
                case "CgkI8bnh8uQGEAIQBg":
                    AchievementId = "grp.YSG_Upgrade";
                    break;
                case "CgkI8bnh8uQGEAIQBw":
                    AchievementId = "grp.YSG_Score1";
                    break;
                case "CgkI8bnh8uQGEAIQCQ":
                    AchievementId = "grp.YSG_Score2";
                    break;
                case "CgkI8bnh8uQGEAIQCg":
                    AchievementId = "grp.YSG_Score3";
                    break;
                case "CgkI8bnh8uQGEAIQCw":
                    AchievementId = "grp.YSG_Rewind";
                    break;
                case "CgkI8bnh8uQGEAIQDA":
                    AchievementId = "grp.YSG_Coins1";
                    break;
                case "CgkI8bnh8uQGEAIQDQ":
                    AchievementId = "grp.YSG_Coins2";
                    break;
                case "CgkI8bnh8uQGEAIQDg":
                    AchievementId = "grp.YSG_Coins3";
                    break;
                case "CgkI8bnh8uQGEAIQDw":
                    AchievementId = "grp.YSG_Coins4";
                    break;
                case "CgkI8bnh8uQGEAIQEA":
                    AchievementId = "grp.YSG_Coins5";
                    break;
                case "CgkI8bnh8uQGEAIQEQ":
                    AchievementId = "grp.YSG_CoinsAll";
                    break;
                case "CgkI8bnh8uQGEAIQEg":
                    AchievementId = "grp.YSG_RewindNo";
                    break;
                // Unknown ids keep the platform id, so a lookup by a shared name misses them and
                // AchievementManager answers the callback with IdNotFound.
                default:
                    AchievementId = AndroidId;
                    break;
            }
		}

		/// <summary>
		/// Gets or sets the android achievement identifier.
		/// </summary>
		/// <value>The android identifier.</value>
		public string AndroidId { get; set; }
	}
}
