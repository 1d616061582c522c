/*
 * Wraps a platform achievement and its description into one settable object, keeping progress as a
 * fraction.
 */
using System;

using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace FennoRo.Network
{
    public class Achievement : IAchievement
    {
        public Achievement()
        {
        }

        /// <summary>
        /// The description is read unconditionally, while the achievement may be null, which leaves
        /// Progress at 0. Progress is the platform percentage scaled to 0..1, so 50 becomes 0.5 and
        /// IsCompleted needs 100.
        /// </summary>
        public Achievement(UnityEngine.SocialPlatforms.IAchievement achievement, IAchievementDescription description)
        {
            Hidden = description.hidden;
            AchievementId = description.id;
            CompletedDescription = description.achievedDescription;
            IncompleteDescription = description.unachievedDescription;
            Name = description.title;
            Image = description.image;
            Points = description.points;

            if (achievement != null)
            {
                Progress = (float) achievement.percentCompleted / 100f;
            }
        }

        public string AchievementId { get; set; }
        public string Name { get; set; }
        public string IncompleteDescription { get; set; }
        public string CompletedDescription { get; set; }
        public float Progress { get; set; }
        public Texture2D Image { get; set; }
        public int Points { get; set; }
        public bool Hidden { get; set; }

        public bool IsCompleted
        {
            get { return Progress >= 1f; }
        }
    }
}
