using FennoRo.Network;
using UnityEngine;

/// <summary>
/// One row of the achievements list in the Leaderboards view, filled through the write-only
/// Achievement property.
/// </summary>
public class AchievementEntry : MonoBehaviour
{
    public UILabel NameLabel;
    public UILabel DescriptionLabel;
    public GameObject CompletedIndicator;

    public IAchievement Achievement
    {
        set
        {
            NameLabel.text = value.Name;
            // A completed achievement shows what was done, an open one what is still to do. Play
            // Games sends one description only, so a completed row falls back to it (as the popup does).
            DescriptionLabel.text = value.IsCompleted ? value.CompletedDescription ?? value.IncompleteDescription : value.IncompleteDescription;
            CompletedIndicator.SetActive(value.IsCompleted);
        }
    }
}
