/*
 * A detail panel for one user-made level. Assigning UserLevelInfo fills the name, download and
 * rating labels, blanks the score labels, and shows the edit button only when the user owns the
 * level. Escape and BackPressed return to the "UserLevels" view, while the play, share and edit
 * handlers play a click sound and write a log line.
 */
using System;
using System.Globalization;
using RalviTra.Library.Audio;
using RalviTra.Library.Localization;
using UnityEngine;
using FennoRo;

public class UserLevelInfoView : NGUIView
{
    public UILabel LevelNameLabel;
    public UILabel DownloadsLabel;
    public UILabel RatingLabel;
    public UILabel BestScoreLabel;
    public UILabel BestTrickLabel;
    public GameObject EditButton;

    private UserLevelInfo _userLevelInfo;

    public UserLevelInfo UserLevelInfo
    {
        get { return _userLevelInfo; }
        set
        {
            // Assigning the same reference again skips the redraw, so changes made inside the same
            // object appear only after a different object is set.
            if (_userLevelInfo == value)
            {
                return;
            }
            _userLevelInfo = value;
            UpdateLabels();
        }
    }

    public override void Awake()
    {
        base.Awake();

        if (LevelNameLabel == null)
        {
            Debug.LogError("Error in UserLevelInfoView: Level name label not set in the inspector.", gameObject);
        }

        if (DownloadsLabel == null)
        {
            Debug.LogError("Error in UserLevelInfoView: Downloads label not set in the inspector.", gameObject);
        }

        if (RatingLabel == null)
        {
            Debug.LogError("Error in UserLevelInfoView: Rating label not set in the inspector.", gameObject);
        }

        if (BestScoreLabel == null)
        {
            Debug.LogError("Error in UserLevelInfoView: Best score label not set in the inspector.", gameObject);
        }

        if (BestTrickLabel == null)
        {
            Debug.LogError("Error in UserLevelInfoView: Best trick label not set in the inspector.", gameObject);
        }

        if (EditButton == null)
        {
            Debug.LogError("Error in UserLevelInfoView: Edit button not set in the inspector.", gameObject);
        }
    }

    public override void Update()
    {
        base.Update();

        // GetKey is true on every frame Escape is held, so BackPressed can run on several frames
        // until the view is no longer Visible.
        if (VisibilityState == UIViewVisibilityState.Visible && Input.GetKey(KeyCode.Escape))
        {
            BackPressed();
        }
    }

    #region Button callbacks
    public void BackPressed()
    {
        AudioManager.Instance.Play2DSoundFx("menu", "button");

        // The click sound plays even without a UIManager; only the navigation is skipped.
        if (UIManager == null)
        {
            return;
        }

        // The list view is shown before this view is hidden.
        UIManager.ShowUIView("UserLevels");
        UIManager.HideUIView(Name);
    }

    public void PlayPressed()
    {
        AudioManager.Instance.Play2DSoundFx("menu", "button");
        Debug.Log("Play button pressed: to be implemented.");
    }

    public void SharePressed()
    {
        AudioManager.Instance.Play2DSoundFx("menu", "button");
        Debug.Log("Share button pressed: to be implemented.");
    }

    public void EditPressed()
    {
        AudioManager.Instance.Play2DSoundFx("menu", "button");
        Debug.Log("Edit button pressed: to be implemented.");
    }
    #endregion

    private void UpdateLabels()
    {
        LevelNameLabel.text = UserLevelInfo.Name;
        DownloadsLabel.text = UserLevelInfo.Downloads.ToString(CultureInfo.InvariantCulture);
        // Best score and best trick are always shown as a dash.
        BestScoreLabel.text = "-";
        BestTrickLabel.text = "-";

        RatingLabel.text = String.Empty;
        // The rating becomes one star per point, so 3 gives "***", and zero or a negative value
        // leaves the label empty.
        for (int i = 0; i < UserLevelInfo.Rating; i++)
        {
            RatingLabel.text += "*";
        }

        // The edit button appears only when the current user owns the level.
        EditButton.SetActive(UserLevelInfo.IsOwner);
    }
}
