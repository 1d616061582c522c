/*
 * A rating prompt whose rate button opens the store page in RateUrl; both of its buttons hide it.
 * Whenever it is hidden, it clears the logo view's blocking flag so the menu is released.
 */
using UnityEngine;

public class RateView : NGUIView
{
    private const string RateUrl = "market://details?id=com.RalviTra.FennoRo&reviewId=0";

    protected override void Hide(UIViewVisibilityState previousVisibilityState)
    {
        base.Hide(previousVisibilityState);
        
        // The logo view is looked up by name. If no LogoView is registered as "Logo", nothing is
        // cleared.
        var logoView = UIManager.GetUIView("Logo") as LogoView;
        if (logoView != null)
        {
            logoView.IsBlockingMenu = false;
        }
    }

    public void RateClicked()
    {
        Application.OpenURL(RateUrl);
        UIManager.HideUIView(Name);
    }

    public void CancelClicked()
    {
        UIManager.HideUIView(Name);
    }
}
