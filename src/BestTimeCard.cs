/*
 * Shows how far a best time was beaten, as a minus sign followed by minutes, seconds and
 * hundredths. Assigning TimeDifference stores its absolute value and redraws both labels.
 */
using Localization = RalviTra.Library.Localization.Localization;

public class BestTimeCard : LevelEndCard
{
    public UILabel TimeLabel;
    public UILabel MessageLabel;

    private float _timeDifference;

    public float TimeDifference
    {
        get
        {
            return _timeDifference;
        }

        set
        {
            // The absolute value is kept because the format string always adds the leading minus
            // sign.
            _timeDifference = UnityEngine.Mathf.Abs(value);
            UpdateContent();
        }
    }

    public override void Awake()
    {
        base.Awake();

        Title = Localization.Instance.GetLocalizedString("card_best_time_title");

        UpdateContent();
    }

    private void UpdateContent()
    {
        // Example: 75.456 gives mins 1, secs 15 and hundredths 45, which displays as "-1:15:45".
        int mins = (int)(_timeDifference / 60f);
        int secs = (int)(_timeDifference - (mins * 60));
        int hundredths = (int)((_timeDifference % 1f) * 100f);

        TimeLabel.text = string.Format("-{0}:{1:00}:{2:00}", mins, secs, hundredths);
        MessageLabel.text = Localization.Instance.GetLocalizedString("card_best_time_message");
    }
}
