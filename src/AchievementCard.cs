/*
 * Shows an unlocked achievement on a level-end card. The title is set once in Awake, and each
 * assignment to the Achievement property refreshes the name and description labels.
 */
using UnityEngine;
using Achievement = FennoRo.Network.Achievement;
using Localization = RalviTra.Library.Localization.Localization;

public class AchievementCard : LevelEndCard
{
    public UILabel AchievementNameLabel;
    public UILabel AchievemenDescriptionLabel;
    public Renderer AchievementIcon;

    private Achievement _achievement;

    public Achievement Achievement
    {
        get
        {
            return _achievement;
        }
        set
        {
            _achievement = value;
            UpdateContent();
        }
    }

    public override void Awake()
    {
        base.Awake();

        Title = Localization.Instance.GetLocalizedString("achievement_unlocked");
    }

    private void UpdateContent()
    {
        // A null achievement leaves the labels with whatever text they already had.
        if (Achievement != null)
        {
            AchievementNameLabel.text = Achievement.Name.ToUpperInvariant();
            // Uses the completed description when there is one, otherwise the incomplete one.
            AchievemenDescriptionLabel.text = Achievement.CompletedDescription ?? Achievement.IncompleteDescription;
        }
    }
}
