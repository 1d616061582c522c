/*
 * Read-only description of an achievement, with its progress, image and points, plus a callback
 * that delivers loaded achievements as a list together with an Error.
 */
using System.Collections.Generic;

using UnityEngine;

namespace FennoRo.Network
{
    public interface IAchievement
    {
        string AchievementId { get; }
        string Name { get; }
        string IncompleteDescription { get; }
        string CompletedDescription { get; }
        float Progress { get; }
        Texture2D Image { get; }
        int Points { get; }
        bool Hidden { get; }
        bool IsCompleted { get; }
    }

    public delegate void AchievementCallback(List<Achievement> achievements, Error error);

}
