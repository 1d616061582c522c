/*
 * Shows a friend's name and score. The data comes either from a Facebook user, which gives the
 * first name and a cached thumbnail, or from a plain User, which gives only the user name. When
 * both are set, the Facebook user takes precedence. Each setter redraws the card. The card hides
 * itself in Awake, so the owner must activate it. While it exists, it listens to the shared
 * thumbnail cache and takes textures that match its Facebook user id.
 */
using RalviTra.Library.Social.Facebook;
using FennoRo.GamePlay;
using UnityEngine;

public class FriendScoreCard : MonoBehaviour
{
    public UILabel FriendNameLabel;
    public UILabel FriendScoreLabel;
    public UITexture FriendThumbnail;

    private FacebookUser _facebookUserInfo;
    private User _userInfo;
    private int _score;

    public void OnDestroy()
    {
        GameManager.Instance.FacebookThumbnailCache.OnThumbnailDownloaded -= FacebookThumbnailLoaded;
    }

    public FacebookUser FacebookUserInfo
    {
        set
        {
            _facebookUserInfo = value;
            UpdateContents();
        }
    }

    public User UserInfo
    {
        set
        {
            _userInfo = value;
            UpdateContents();
        }
    }

    public int Score
    {
        set
        {
            // An unchanged score skips the redraw; because the field starts at 0, assigning 0
            // first does not redraw.
            if (_score == value)
            {
                return;
            }

            _score = value;
            UpdateContents();
        }
    }

    public void Awake()
    {
        // Matched by the removal in OnDestroy.
        GameManager.Instance.FacebookThumbnailCache.OnThumbnailDownloaded += FacebookThumbnailLoaded;

        if (FriendNameLabel == null)
        {
            Debug.LogError("Error in FriendScoreCard: FriendNameLabel not set in the inspector.", gameObject);
        }

        if (FriendScoreLabel == null)
        {
            Debug.LogError("Error in FriendScoreCard: FriendScoreLabel not set in the inspector.", gameObject);
        }

        if (FriendThumbnail == null)
        {
            Debug.LogError("Error in FriendScoreCard: FriendThumbnail not set in the inspector.", gameObject);
        }

        // The card starts hidden until its owner activates it.
        gameObject.SetActive(false);
    }

    private void UpdateContents()
    {
        // When both sources are set, only the Facebook user is shown.
        if (_facebookUserInfo != null)
        {
            FriendNameLabel.text = _facebookUserInfo.FirstName;
            // Example: a score of 1234 is shown as "1234".
            FriendScoreLabel.text = string.Format("{0:0}", _score);
            // This check comes after the labels are set, so the name and score still appear when
            // no thumbnail widget is assigned.
            if (FriendThumbnail == null)
            {
                return;
            }
            FriendThumbnail.mainTexture = GameManager.Instance.FacebookThumbnailCache.GetThumbnailTexture(_facebookUserInfo);
        }
        else if (_userInfo != null)
        {
            FriendNameLabel.text = _userInfo.UserName;
            FriendScoreLabel.text = string.Format("{0:0}", _score);
        }
    }

    private void FacebookThumbnailLoaded(bool success, long userId, Texture2D texture)
    {
        if (!success)
        {
            return;
        }

        if (_facebookUserInfo == null)
        {
            return;
        }

        // Every card hears every download, so only the texture for this card's user is applied.
        if (userId != _facebookUserInfo.UserId)
        {
            return;
        }

        FriendThumbnail.mainTexture = texture;
    }
}
