/*
 * Shows one timed message popup at a time. ShowMessage sets the label, icon and position, then
 * asks UIManager to show the view. Show starts a coroutine that plays the in animation, waits for
 * the display time and then hides the popup. A click or Escape cuts the wait short, and the
 * callback runs once, after the view is hidden.
 */
using System;
using System.Collections;
using RalviTra.Library.Extensions;
using UnityEngine;

public class PopupView : NGUIView
{
    /// <summary>
    /// Used when center is false; it places the panel 285 units below the centre.
    /// </summary>
    private static readonly Vector3 Offset = new Vector3(0f, -285f, 0f);

    public UILabel MessageLabel;
    
    public GameObject SuccessSprite;
    public GameObject FailureSprite;
    public GameObject CoinSprite;
    public GameObject RewindSprite;

    public Transform PanelTransform;

    public enum PopupIcon {Success, Failure, CoinReward, RewindReward}

    private float _displayTime;
    private bool _visible;
    private bool _inputEnabled;
    private Action _callback;

    public void ShowMessage(string message, PopupIcon icon, float displayTime = 1.5f, bool center = true, Action callback = null)
    {
        // _visible is true from the start of ShowPopup until the out animation ends, so any
        // request in that span is dropped.
        if (_visible)
        {
            Debug.LogWarning("Warning: Tried to show popup with popup already active, ignoring.");
            return;
        }

        if (center)
        {
            PanelTransform.localPosition = Vector3.zero;
        }
        else
        {
            PanelTransform.localPosition = Offset;
        }

        _inputEnabled = true;
        MessageLabel.text = message;
        _displayTime = displayTime;
        // Only the sprite matching icon stays active; the other three are switched off.
        SuccessSprite.SetActive(icon == PopupIcon.Success);
        FailureSprite.SetActive(icon == PopupIcon.Failure);
        CoinSprite.SetActive(icon == PopupIcon.CoinReward);
        RewindSprite.SetActive(icon == PopupIcon.RewindReward);
        _callback = callback;

        UIManager.ShowUIView(Name);
    }

    protected override void Show(UIViewVisibilityState previousVisibilityState)
    {
        base.Show(previousVisibilityState);

        StartCoroutine(ShowPopup());
    }

    private IEnumerator ShowPopup()
    {
        _visible = true;

        PlayAnimation("ConfirmationPopup-In");

        yield return StartCoroutine(_displayTime.WaitForRealSeconds());

        StartCoroutine(HidePopup());
    }

    private IEnumerator HidePopup()
    {
        // Input is disabled first, so a click during the out animation cannot start a second hide.
        _inputEnabled = false;

        PlayAnimation("ConfirmationPopup-Out");

        // Waits 0.25 seconds for the out animation before hiding the view.
        yield return StartCoroutine((0.25f).WaitForRealSeconds());
        
        _visible = false;

        // Cleared before calling so it cannot run twice.
        Action callback = _callback;
        _callback = null;

        UIManager.HideUIView(Name);

        if (callback != null)
        {
            callback();
        }
    }

    public override void Update()
    {
        base.Update();

        if (VisibilityState == UIViewVisibilityState.Visible && Input.GetKeyDown(KeyCode.Escape))
        {
            Clicked();
        }
    }

    public void Clicked()
    {
        if (!_inputEnabled)
        {
            return;
        }

        // Stops the pending display wait so its own scheduled hide does not also run.
        StopAllCoroutines();

        StartCoroutine(HidePopup());
    }
}
