using System.Collections;
using RalviTra.Library.Localization;
using UnityEngine;
using FennoRo.GamePlay;

public class TutorialTrigger : MonoBehaviour
{
    /// <summary>
    /// Selects which input type must be active for the popup to show; Always shows it for every
    /// input.
    /// </summary>
    public enum DisplayContext
    {
        Always = 0, GyroscopeInput = 1, WheelInput = 2
    }

    // The image to show in the tutorial popup - can be assigned in the inspector.
    public Texture2D Image;

    // The text to show in the tutorial popup - can be assigned in the inspector.
    public string Text;

    public DisplayContext Context;

    public void Start()
    {
        if (string.IsNullOrEmpty(Text))
        {
            Debug.LogWarning("Warning: Text property of TutorialTrigger not set.", gameObject);
        }
    }

    /// <summary>
    /// Only fires for the player during play and not while crashing; the input context must match
    /// Context.
    /// </summary>
    public void OnTriggerEnter(Collider other)
    {
        if (!enabled)
            return;

        if (GameManager.Instance.LevelManager.LevelState != LevelManager.State.Playing)
            return;

        if (!other.tag.Equals("Player"))
            return;

        if (GameManager.Instance.LevelManager.YetiPlayer.IsCrashing)
            return;

        if (Context == DisplayContext.GyroscopeInput && GameManager.Instance.Settings.InputType != FennoRo.GamePlay.Settings.InputControllers.GyroController)
            return;

        if (Context == DisplayContext.WheelInput && GameManager.Instance.Settings.InputType != FennoRo.GamePlay.Settings.InputControllers.WheelController)
            return;

        // To make sure that this trigger zone does not trigger repeatedly.
        collider.enabled = false;

        // To make sure the actual text in there is correct. For some reason Unity doesn't translate the text unless clicked.
        GameManager.Instance.TutorialPopupView.SetText(Localization.Instance.GetLocalizedString(Text));

        // Set the image on the tutorial popup view.
        GameManager.Instance.TutorialPopupView.SetImage(Image);

        // Animations in the tutorial popup view will not work after they have been paused, so we wait for the end of frame.
        StartCoroutine(ShowNoticeAtEndOfFrame());
    }

    /// <summary>
    /// Input is frozen before the dialog is queued and the level paused, so the rider cannot be
    /// steered behind the modal view.
    /// </summary>
    private IEnumerator ShowNoticeAtEndOfFrame()
    {
        yield return new WaitForEndOfFrame();

        // Don't allow controlling yeti while paused.
        GameManager.Instance.LevelManager.YetiPlayer.YetiInput.FreezeControllerSystem();

        // Queue the tutorial popup.
        GameManager.Instance.QueueModalDialog("TutorialPopup");

        // Pause the game.
        GameManager.Instance.LevelManager.SetState(LevelManager.State.PausedWithModalView);
   }
}
