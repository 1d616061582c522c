/*
 * Shows a status label while the app connects to the in-app purchase store. On a show from Hidden
 * it displays a connecting message, subscribes to the IAP state event and asks the native bridge
 * for a status update. The first state event removes the handler and either shows a connection
 * error or hides the label.
 */
using System;
using UnityEngine;
using GamePlay = FennoRo.GamePlay;

public class UpgradesIAPView
{
    public UILabel StatusLabel;

    #region MonoBehaviour methods

    public void Awake()
    {
    }

    protected void Show(UIViewVisibilityState previousVisibilityState)
    {
        if (previousVisibilityState != UIViewVisibilityState.Hidden)
        {
            return;
        }

        StatusLabel.text = "Connecting to iTunes store...";
        StatusLabel.gameObject.SetActive(true);
        GamePlay.ItemManager.Instance.IAPStateChangedEvent += IAPStateChanged;
        GamePlay.GameManager.Instance.NativeBridge.UpdateIAPStatus();
    }
    #endregion

    private void IAPStateChanged(GamePlay.ItemManager sender, GamePlay.IAPStateChangedEventArgs eventArgs)
    {
        // The handler removes itself before acting, so each Show gets a single response.
        sender.IAPStateChangedEvent -= IAPStateChanged;

        if (!eventArgs.Succes)
        {
            StatusLabel.text = "Could not connect to the iTunes store." + Environment.NewLine + "Make sure you have a network connection.";
            return;
        }

        StatusLabel.gameObject.SetActive(false);
    }
}
