using System.Collections.Generic;
using RalviTra.Library.Social.Facebook;
using UnityEngine;
using FennoRo.Network;

/// <summary>
/// Lets the player connect to or disconnect from Facebook. After a successful connect, and on
/// back, it shows the views the caller asked for (OverrideViews) or else the main menu again.
/// </summary>
public class FacebookOptionsView : NGUIView
{
    public UIButton ConnectButton;
    public UIButton DisconnectButton;

    /// <summary>
    /// Views to show instead of the main menu when this view closes; used for one exit, then
    /// cleared.
    /// </summary>
    public List<string> OverrideViews { get; set; }

    /// <summary>
    /// Set while a login started here is running, so logins started elsewhere (e.g. at boot) do
    /// not close this view.
    /// </summary>
    private bool _isConnecting;

    public override void Awake()
    {
        base.Awake();
        YetiFacebook.LoggedInEvent += FacebookLoggedIn;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        YetiFacebook.LoggedInEvent -= FacebookLoggedIn;
    }

    protected override void Show(UIViewVisibilityState previousVisibilityState)
    {
        base.Show(previousVisibilityState);
        UpdateButtons();
    }

    public override void Update()
    {
        base.Update();

        // The Escape key is also the Android back button.
        if (VisibilityState == UIViewVisibilityState.Visible && Input.GetKeyDown(KeyCode.Escape))
        {
            OnBackButtonClicked();
        }
    }

    private void UpdateButtons()
    {
        ConnectButton.gameObject.SetActive(!YetiFacebook.IsLoggedIn);
        DisconnectButton.gameObject.SetActive(YetiFacebook.IsLoggedIn);
    }

    public void OnConnectButtonClicked()
    {
        _isConnecting = true;
        YetiFacebook.LoginAndRetrieveData();
    }

    public void OnDisconnectButtonClicked()
    {
        YetiFacebook.Logout();
        UpdateButtons();
    }

    public void OnBackButtonClicked()
    {
        Close();
    }

    private void FacebookLoggedIn(FacebookTF facebook, LogInEventArgs eventArgs)
    {
        if (!_isConnecting)
        {
            return;
        }
        _isConnecting = false;

        // A failed login leaves the player here to try again.
        if (!eventArgs.Success)
        {
            UpdateButtons();
            return;
        }

        Close();
    }

    /// <summary>
    /// The next views are shown before this one hides, so the screen is never empty.
    /// </summary>
    private void Close()
    {
        ShowNextViews();
        UIManager.HideUIView(Name);
    }

    protected virtual void ShowNextViews()
    {
        if (OverrideViews != null && OverrideViews.Count > 0)
        {
            foreach (string view in OverrideViews)
            {
                UIManager.ShowUIView(view);
            }
            OverrideViews = null;
        }
        else
        {
            UIManager.ShowUIView("StartMenu");
            UIManager.ShowUIView("Statistics");
            UIManager.ShowUIView("Missions");
        }
    }
}
