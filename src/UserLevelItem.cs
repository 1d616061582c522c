/*
 * A row in a list of user levels that shows the level's number, name, downloads and a star rating,
 * and raises LevelPressedEvent when pressed. Assigning a different LevelInfo redraws the labels,
 * and LevelWasPressed passes the press to subscribers with empty arguments.
 */
using System;
using System.Globalization;
using UnityEngine;
using FennoRo;

public class UserLevelItem : MonoBehaviour
{
    public UILabel NrLabel;
    public UILabel NameLabel;
    public UILabel DownloadsLabel;
    public UILabel RatingLabel;

    private UserLevelInfo _levelInfo;

    public UserLevelInfo LevelInfo
    {
        get { return _levelInfo; }
        set
        {
            // Setting the same reference again does not redraw.
            if (_levelInfo == value)
            {
                return;
            }

            _levelInfo = value;
            UpdateLabels();
        }
    }

    public event LevelPressed LevelPressedEvent;

    private void OnLevelPressedEvent(LevelPressedEventArgs eventargs)
    {
        // The delegate is copied to a local, so a subscriber removed between the null check and
        // the call cannot cause a null invocation.
        LevelPressed handler = LevelPressedEvent;
        if (handler != null)
        {
            handler(this, eventargs);
        }
    }

    public delegate void LevelPressed(UserLevelItem sender, LevelPressedEventArgs eventArgs);

    #region MonoBehaviour methods

    public void Awake()
    {
        if (NrLabel == null)
        {
            Debug.LogError("Error in UserLevelItem: Number label not set in the inspector.", gameObject);
        }

        if (DownloadsLabel == null)
        {
            Debug.LogError("Error in UserLevelItem: Downloads label not set in the inspector.", gameObject);
        }

        if (NameLabel == null)
        {
            Debug.LogError("Error in UserLevelItem: Name label not set in the inspector.", gameObject);
        }

        if (RatingLabel == null)
        {
            Debug.LogError("Error in UserLevelItem: Rating label not set in the inspector.", gameObject);
        }
    }
    #endregion

    private void UpdateLabels()
    {
        // Number and downloads are formatted with the invariant culture, so the text does not
        // depend on the device locale.
        NrLabel.text = LevelInfo.Number.ToString(CultureInfo.InvariantCulture);
        NameLabel.text = LevelInfo.Name;
        DownloadsLabel.text = LevelInfo.Downloads.ToString(CultureInfo.InvariantCulture);

        RatingLabel.text = String.Empty;
        // One star per rating point, so 4 gives "****"; zero or a negative rating leaves the label
        // empty.
        for(int i = 0; i < LevelInfo.Rating; i++)
        {
            RatingLabel.text += "*";
        }
    }

    public void LevelWasPressed()
    {
        // Subscribers receive this row as the sender and fresh, empty arguments.
        OnLevelPressedEvent(new LevelPressedEventArgs());
    }
}
