/*
 * Presents a reusable dialog that shows one of six fixed button combinations and a text message,
 * and reports which button was pressed through DialogResultEvent. ShowMessageBox finds the 2D or
 * 3D instance through the UIManager. It sets Buttons, which at once shows, hides and centers the
 * button objects, then sets the message and the single callback, and asks the manager to show the
 * view. Show applies the button layout again each time the view appears. Each click handler hides
 * the view and then raises the result with the matching DialogResult.
 */
using System.Collections.Generic;
using RalviTra.Library.UI;
using UnityEngine;

public class NGUIMessageBox : NGUIView
{
    public delegate void DialogResultEventHandler(NGUIMessageBox nguiMessageBox, DialogResultEventArgs dialogResultEventArgs);
    /// <summary>
    /// Field-like event; ShowMessageBox assigns it directly, so a new call replaces any earlier
    /// subscriber instead of adding to it.
    /// </summary>
    public event DialogResultEventHandler DialogResultEvent;

    /// <summary>
    /// Scene links for the seven buttons, switched on or off and laid out by
    /// UpdateButtonsVisibility; Awake logs an error if any of them is unset.
    /// </summary>
    public GameObject OkButton;
    public GameObject CancelButton;
    public GameObject YesButton;
    public GameObject NoButton;
    public GameObject AbortButton;
    public GameObject RetryButton;
    public GameObject IgnoreButton;
    public UILabel MessageLabel;

    /// <summary>
    /// Layout values for ShowButtons: visible buttons are placed ButtonWidth + ButtonSpacing apart
    /// on the local x axis, centered on zero.
    /// </summary>
    public float ButtonWidth = 100f;
    public float ButtonSpacing = 10f;

    private MessageBoxButtons _buttons;
    public MessageBoxButtons Buttons
    {
        get { return _buttons; }
        // Setting the combination lays out the buttons again at once, and Show does it again
        // whenever the view appears.
        set
        {
            _buttons = value;
            UpdateButtonsVisibility();
        }
    }

    /// <summary>
    /// Reads and writes the label text directly, so MessageLabel must be linked.
    /// </summary>
    public string Message
    {
        get { return MessageLabel.text; }
        set { MessageLabel.text = value; }
    }

    /// <summary>
    /// Copies the event to a local before the null check, so the delegate that is tested is the one
    /// that gets invoked.
    /// </summary>
    private void OnDialogResult(DialogResultEventArgs dialogResultEventArgs)
    {
        DialogResultEventHandler handler = DialogResultEvent;
        if (handler != null)
        {
            handler(this, dialogResultEventArgs);
        }
    }

    public override void Awake()
    {
        base.Awake();

        // Only reports missing links; execution continues.
        if (OkButton == null || CancelButton == null || YesButton == null || NoButton == null ||
            AbortButton == null || RetryButton == null || IgnoreButton == null)
        {
            Debug.LogError("One or more button links missing!");
        }

        if (MessageLabel == null)
        {
            Debug.LogError("Message label link missing!");
        }
    }

    public override void OnDestroy()
    {
        // Drops all subscribers so they are no longer referenced once the view is destroyed.
        DialogResultEvent = null;

        base.OnDestroy();
    }

    /// <summary>
    /// Helper method to display a message box.
    /// </summary>
    /// <param name="orthogonal">Show the 2D message box (NGUI) or the 3D message box?</param>
    /// <param name="buttons">The buttons to show.</param>
    /// <param name="message">The message to display.</param>
    /// <param name="dialogResultEventHandler">Da callback.</param>
    public static NGUIMessageBox ShowMessageBox(bool orthogonal, MessageBoxButtons buttons, string message, DialogResultEventHandler dialogResultEventHandler = null)
    {
        // Returns null without showing anything when the scene has no UIManager, or when the named
        // view isn't an NGUIMessageBox.
        var uiManager = FindObjectOfType(typeof(UIManager)) as UIManager;
        if (uiManager == null)
        {
            return null;
        }

        // The two instances are found by these fixed view names.
        var viewName = orthogonal ? "MessageBox (2D)" : "MessageBox (3D)";
        var messageBox = uiManager.GetUIView(viewName) as NGUIMessageBox;
        if (messageBox == null)
        {
            return null;
        }

        messageBox.Buttons = buttons;
        messageBox.Message = message;
        // Assignment, not +=, so a null argument clears any earlier callback and results are then
        // raised to nobody.
        messageBox.DialogResultEvent = dialogResultEventHandler;

        // The `as` cast gives null if ShowUIView returns null or an object of another type.
        return uiManager.ShowUIView(viewName) as NGUIMessageBox;
    }

    /// <summary>
    /// Every case shows its buttons first and then deactivates the rest, so each combination leaves
    /// exactly its own buttons active and centered. An unknown value only logs an error and leaves
    /// the buttons as they were.
    /// </summary>
    private void UpdateButtonsVisibility()
    {
        switch (Buttons)
        {
            case MessageBoxButtons.Ok:
                ShowButtons(new List<GameObject>
                {
                    OkButton
                });
                HideButtons(new List<GameObject>
                {
                    CancelButton, YesButton, NoButton, AbortButton, RetryButton, IgnoreButton
                });
                break;
            case MessageBoxButtons.OkCancel:
                ShowButtons(new List<GameObject>
                {
                    OkButton, CancelButton
                });
                HideButtons(new List<GameObject>
                {
                    YesButton, NoButton, AbortButton, RetryButton, IgnoreButton
                });
                break;
            case MessageBoxButtons.YesNo:
                ShowButtons(new List<GameObject>
                {
                    YesButton, NoButton
                });
                HideButtons(new List<GameObject>
                {
                    OkButton, CancelButton, AbortButton, RetryButton, IgnoreButton
                });
                break;
            case MessageBoxButtons.YesNoCancel:
                ShowButtons(new List<GameObject>
                {
                    YesButton, NoButton, CancelButton
                });
                HideButtons(new List<GameObject>
                {
                    OkButton, AbortButton, RetryButton, IgnoreButton
                });
                break;
            case MessageBoxButtons.RetryCancel:
                ShowButtons(new List<GameObject>
                {
                    RetryButton, CancelButton
                });
                HideButtons(new List<GameObject>
                {
                    OkButton, YesButton, NoButton, AbortButton, IgnoreButton
                });
                break;
            case MessageBoxButtons.AbortRetryIgnore:
                ShowButtons(new List<GameObject>
                {
                    AbortButton, RetryButton, IgnoreButton
                });
                HideButtons(new List<GameObject>
                {
                    OkButton, CancelButton, YesButton, NoButton
                });
                break;
            default:
                Debug.LogError("Unknown button combination.");
                break;
        }
    }

    /// <summary>
    /// Activates the given buttons and spreads them in list order along local x around zero.
    /// Example: a width of 100 and spacing of 10 give a step of 110; with three buttons xPos starts
    /// at -(110/2)*2 = -110, so the buttons land at -110, 0 and 110. Only x changes; y and z keep
    /// their values.
    /// </summary>
    private void ShowButtons(ICollection<GameObject> buttons)
    {
        int numButtons = buttons.Count;
        // Empty input returns early.
        if (numButtons == 0)
        {
            return;
        }

        var step = ButtonWidth + ButtonSpacing;
        float xPos = -(step / 2.0f) * (numButtons - 1);

        foreach (var button in buttons)
        {
            button.SetActive(true);

            var tmpPos = button.transform.localPosition;
            tmpPos.x = xPos;
            button.transform.localPosition = tmpPos;

            xPos += step;
        }
    }

    private static void HideButtons(IEnumerable<GameObject> buttons)
    {
        foreach (var button in buttons)
        {
            button.SetActive(false);
        }
    }

    /// <summary>
    /// The base show runs first, then the layout is applied again so the buttons match Buttons
    /// whenever the box appears.
    /// </summary>
    protected override void Show(UIViewVisibilityState previousVisibilityState)
    {
        base.Show(previousVisibilityState);

        UpdateButtonsVisibility();
    }

    /// <summary>
    /// Each handler requests the hide before raising the result, so the callback runs after the
    /// hide has been requested; the other six handlers follow the same pattern.
    /// </summary>
    public void OnOkButtonClicked()
    {
        UIManager.HideUIView(Name, true);
        OnDialogResult(new DialogResultEventArgs(DialogResult.Ok));
    }

    public void OnCancelButtonClicked()
    {
        UIManager.HideUIView(Name, true);
        OnDialogResult(new DialogResultEventArgs(DialogResult.Cancel));
    }

    public void OnYesButtonClicked()
    {
        UIManager.HideUIView(Name, true);
        OnDialogResult(new DialogResultEventArgs(DialogResult.Yes));
    }

    public void OnNoButtonClicked()
    {
        UIManager.HideUIView(Name, true);
        OnDialogResult(new DialogResultEventArgs(DialogResult.No));
    }

    public void OnAbortButtonClicked()
    {
        UIManager.HideUIView(Name, true);
        OnDialogResult(new DialogResultEventArgs(DialogResult.Abort));
    }

    public void OnRetryButtonClicked()
    {
        UIManager.HideUIView(Name, true);
        OnDialogResult(new DialogResultEventArgs(DialogResult.Retry));
    }

    public void OnIgnoreButtonClicked()
    {
        UIManager.HideUIView(Name, true);
        OnDialogResult(new DialogResultEventArgs(DialogResult.Ignore));
    }
}
