/*
 * Prompt asking the user to connect Facebook: Facebook replaces all views with FacebookOptions,
 * Cancel closes it, and any hide clears the Logo view's menu block.
 */
using UnityEngine;

public class ConnectFacebookRequestView : NGUIView
{
    protected override void Hide(UIViewVisibilityState previousVisibilityState)
    {
        base.Hide(previousVisibilityState);
        LogoView logoView = UIManager.GetUIView("Logo") as LogoView;
        if (logoView != null)
        {
            logoView.IsBlockingMenu = false;
        }
    }

    public void FacebookClicked()
    {
        UIManager.HideAllUIViews(true);
        UIManager.ShowUIView("FacebookOptions");
    }

    public void CancelClicked()
    {
        UIManager.HideUIView(Name, true);
    }
}
