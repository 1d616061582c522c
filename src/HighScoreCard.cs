/*
 * Level-end card announcing a new best score; after the base setup, Awake sets the localized title
 * and message.
 */
using Localization = RalviTra.Library.Localization.Localization;

public class HighScoreCard : LevelEndCard
{
    public UILabel MessageLabel;

    public override void Awake()
    {
        base.Awake();

        Title = Localization.Instance.GetLocalizedString("card_best_score_title");
        MessageLabel.text = Localization.Instance.GetLocalizedString("card_best_score_message");
    }
}
