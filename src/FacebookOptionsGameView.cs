/// <summary>
/// The Facebook options in the level UI. A result view that needs a login sets TransitToView to
/// itself; after the connect (or on back) that view is shown again.
/// </summary>
public class FacebookOptionsGameView : FacebookOptionsView
{
    public string TransitToView { get; set; }

    protected override void ShowNextViews()
    {
        if (string.IsNullOrEmpty(TransitToView))
        {
            base.ShowNextViews();
            return;
        }

        UIManager.ShowUIView(TransitToView);
        TransitToView = null;
    }
}
