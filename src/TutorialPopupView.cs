using UnityEngine;
using FennoRo.GamePlay;

/// <summary>
/// Modal popup in the level that shows a tutorial hint or a challenge goal: a text and an image.
/// Whoever fills it queues it as a modal dialog and pauses the level; the continue button resumes
/// play, after which the level UI hides the popup again.
/// </summary>
public class TutorialPopupView : NGUIView
{
    public UILabel TextLabel;
    public UITexture Image;

    public void SetText(string text)
    {
        TextLabel.text = text;
    }

    public void SetImage(Texture2D image)
    {
        Image.mainTexture = image;
    }

    public void OnContinueButtonClicked()
    {
        UIManager.HideUIView(Name);
        GameManager.Instance.LevelManager.SetState(LevelManager.State.Playing);
    }
}
