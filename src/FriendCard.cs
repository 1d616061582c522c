/*
 * Row in a friend challenge list. Assigning User fills in the name and picks challenge mode or
 * invite mode, depending on whether the friend has the app installed. In challenge mode it also
 * asks the database for the friend's rank, and it shows whatever thumbnail the shared cache
 * returns. ButtonPressed raises ChallengedEvent or InvitedEvent according to the same mode. The
 * card listens to the cache's download event between Awake and OnDestroy and only takes textures
 * for its own user. InviteSent disables the button and grants a rewind when the statistics record
 * a newly invited friend.
 */
using System.Globalization;
using RalviTra.Library.Databases;
using RalviTra.Library.Localization;
using RalviTra.Library.Social.Facebook;
using FennoRo.GamePlay;
using UnityEngine;

public class FriendCard : MonoBehaviour
{
    public UILabel NameLabel;
    public UILabel RankLabel;
    public UILabel ButtonLabel;
    public UITexture ThumbnailTexture;
    public UIButton InviteButton;
    public GameObject InviteNoExtraContainer;
    public GameObject InviteExtraContainer;
    /// <summary>
    /// Set in Awake, so these are null until Awake has run.
    /// </summary>
    public GameObject GameObject { get; private set; }
    public Transform Transform { get; private set; }
    public delegate void ChallengedDelegate(FriendCard sender, FriendEventArgs eventArgs);
    public event ChallengedDelegate ChallengedEvent;
    public delegate void InvitedDelegate(FriendCard sender, FriendEventArgs eventArgs);
    public event InvitedDelegate InvitedEvent;

    private FacebookUser _user;

    public FacebookUser User
    {
        get
        {
            return _user;
        }
        set
        {
            // Assigning a user with the same id does nothing, which avoids a second rank request.
            // Assigning null clears the user but leaves the old labels and thumbnail on screen.
            if (_user != null && value != null && _user.UserId == value.UserId)
            {
                return;
            }

            _user = value;

            if (_user == null)
            {
                return;
            }

            NameLabel.text = _user.FirstName + " " + _user.LastName;

            if (_user.HasAppInstalled)
            {
                ButtonLabel.text = Localization.Instance.GetLocalizedString("challenge_challenge");
                // The rank arrives later through DatabaseCallback.
                GameManager.Instance.DatabaseConnection.GetRank(_user.UserId, DatabaseCallback);
                InviteExtraContainer.SetActive(false);
                InviteNoExtraContainer.SetActive(true);
            }
            else
            {
                ButtonLabel.text = Localization.Instance.GetLocalizedString("challenge_invite");
                RankLabel.text = "-";

                // Friends already on the invited list get the no-extra container; friends not yet
                // invited get the extra container.
                if (GameManager.Instance.Statistics.InvitedFriends.Contains(_user.UserId))
                {
                    InviteExtraContainer.SetActive(false);
                    InviteNoExtraContainer.SetActive(true);
                }
                else
                {
                    InviteExtraContainer.SetActive(true);
                    InviteNoExtraContainer.SetActive(false);
                }
            }

            // Shows what the cache returns now; a later download for this user replaces it through
            // FacebookThumbnailDownloaded.
            ThumbnailTexture.mainTexture = GameManager.Instance.FacebookThumbnailCache.GetThumbnailTexture(_user);
            // Re-enabled for each new user, undoing the disable from an earlier InviteSent.
            InviteButton.isEnabled = true;
        }
    }

    private void OnChallenged(FriendEventArgs eventArgs)
    {
        ChallengedDelegate handler = ChallengedEvent;

        if (handler != null)
        {
            handler(this, eventArgs);
        }
    }

    private void OnInvited(FriendEventArgs eventArgs)
    {
        InvitedDelegate handler = InvitedEvent;

        if (handler != null)
        {
            handler(this, eventArgs);
        }
    }

    public void OnDestroy()
    {
        // Clearing the events drops every subscriber.
        ChallengedEvent = null;
        InvitedEvent = null;
        // Matches the subscription made in Awake, so the cache stops calling into a destroyed
        // card.
        GameManager.Instance.FacebookThumbnailCache.OnThumbnailDownloaded -= FacebookThumbnailDownloaded;
    }

    public void Awake()
    {
        GameObject = gameObject;
        Transform = transform;

        if (NameLabel == null)
        {
            Debug.LogError("Error in FriendCard: NameLabel not set in the inspector.", gameObject);
        }

        if (RankLabel == null)
        {
            Debug.LogError("Error in FriendCard: RankLabel not set in the inspector.", gameObject);
        }
        else
        {
            // The rank stays blank until DatabaseCallback fills it in.
            RankLabel.text = string.Empty;
        }

        if (ButtonLabel == null)
        {
            Debug.LogError("Error in FriendCard: ButtonLabel not set in the inspector.", gameObject);
        }

        if (ThumbnailTexture == null)
        {
            Debug.LogError("Error in FriendCard: ThumbnailTexture not set in the inspector.", gameObject);
        }

        if (InviteButton == null)
        {
            Debug.LogError("Error in FriendCard: InviteButton not set in the inspector.", gameObject);
        }

        if (InviteNoExtraContainer == null)
        {
            Debug.LogError("Error in FriendCard: InviteNoExtraContainer not set in the inspector.", gameObject);
        }

        // Every card receives every thumbnail download; FacebookThumbnailDownloaded filters by
        // user id.
        GameManager.Instance.FacebookThumbnailCache.OnThumbnailDownloaded += FacebookThumbnailDownloaded;
    }

    public void ButtonPressed()
    {
        // Presses before a user is assigned are ignored.
        if (_user == null)
        {
            return;
        }

        if (_user.HasAppInstalled)
        {
            OnChallenged(new FriendEventArgs(_user));
        }
        else
        {
            OnInvited(new FriendEventArgs(_user));
        }
    }

    private void FacebookThumbnailDownloaded(bool success, long userId, Texture2D texture)
    {
        if (!success)
        {
            return;
        }

        if (_user == null)
        {
            return;
        }

        // Ignores downloads for other users, since all cards share one event.
        if (_user.UserId != userId)
        {
            return;
        }

        ThumbnailTexture.mainTexture = texture;
    }

    /// <summary>
    /// The star total arrives as an object and is parsed from its ToString text. A database failure
    /// or text that is not an integer leaves the rank label blank. Example: "45" parses to 45, and
    /// RankManager maps that total to a rank.
    /// </summary>
    private void DatabaseCallback(bool success, object stars, params object[] values)
    {
        if (!success)
        {
            RankLabel.text = string.Empty;
            return;
        }

        int totalStars;

        if (int.TryParse(stars.ToString(), out totalStars) == false)
        {
            RankLabel.text = string.Empty;
            return;
        }

        int rank = RankManager.GetRankForTotalStars(totalStars);

        // Invariant culture keeps the digits independent of the device locale.
        RankLabel.text = rank.ToString(CultureInfo.InvariantCulture);
    }

    public void InviteSent()
    {
        InviteButton.isEnabled = false;

        InviteExtraContainer.SetActive(false);
        InviteNoExtraContainer.SetActive(true);

        // A rewind is added only when AddInvitedFriend returns true.
        if (GameManager.Instance.Statistics.AddInvitedFriend(_user.UserId))
        {
            GameManager.Instance.Inventory.AvailableRewinds++;
        }
    }
}

/// <summary>
/// Carries the friend that a challenge or invite refers to.
/// </summary>
public class FriendEventArgs
{
    public FriendEventArgs(FacebookUser user)
    {
        User = user;
    }

    public FacebookUser User { get; private set; }
}
