/*
 * Yes/no dialog: ShowMessage stores the callbacks, sets the text and shows the view, and each
 * button hides the view before running its callback if one was given.
 */
using System;
using UnityEngine;

public class ConfirmationView : NGUIView
{
    [SerializeField] private UILabel _messageLabel;

    private Action _yesCallback;
    private Action _noCallback;

    public void ShowMessage(string message, Action yesCallback = null, Action noCallback = null)
    {
        // Callbacks stay stored after a click and are replaced only by the next ShowMessage.
        _yesCallback = yesCallback;
        _noCallback = noCallback;
        _messageLabel.text = message;
        UIManager.ShowUIView(Name);
    }

    public void YesClicked()
    {
        UIManager.HideUIView(Name, true);
        if (_yesCallback == null)
        {
            return;
        }
        _yesCallback();
    }

    public void NoClicked()
    {
        UIManager.HideUIView(Name, true);
        if (_noCallback == null)
        {
            return;
        }
        _noCallback();
    }
}
