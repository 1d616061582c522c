/// <summary>
/// Level-end card whose write-only Message is written straight into its label.
/// </summary>
public class BonusCard : LevelEndCard
{
    public UILabel MessageLabel;

    public string Message
    {
        set
        {
            MessageLabel.text = value;
        }
    }
}
