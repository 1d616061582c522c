/*
 * Selectable friend entry in a scrolling list. It shows the user's name, toggles a selection
 * marker on click and raises SelectedEvent with the new state. Each frame, Update adds the card's
 * vertical position to the parent panel's offset. Inside the band between LowerBounds and
 * UpperBounds it shows the thumbnail object and, if there is no texture yet, starts one download
 * through Downloader. Outside the band it hides the thumbnail object. ReleaseThumbnail lets the
 * owner free the texture, and Update fetches it again when the card returns to the band.
 */
using UnityEngine;
using FacebookUser = RalviTra.Library.Social.Facebook.FacebookUser;

public class FacebookFriendCard : MonoBehaviour
{
    public delegate void SelectedDelegate(FacebookFriendCard sender, SelectedArgs eventArgs);
    public event SelectedDelegate SelectedEvent;

    public UILabel NameLabel;
    public UITexture Thumbnail;
    public GameObject SelectionObject;
    public UIDragPanelContents DragablePanelContents;
    public Texture2D ThumbnailMask;

    /// <summary>
    /// Vertical band in panel-local units; a position counts as visible only when it lies strictly
    /// between these two values.
    /// </summary>
    private const float UpperBounds = 640f;
    private const float LowerBounds = -1280f;

    private FacebookUser _user;

    public FacebookUser User
    {
        get
        {
            return _user;
        }
        set
        {
            _user = value;
            // Reads back through the User getter, so the assigned value must not be null.
            NameLabel.text = string.Format("{0} {1}", User.FirstName, User.LastName);
        }
    }

    private void ThumbnailDownloaded(bool success, string fullFileName, WWW www, params object[] values)
    {
        // Cleared on both success and failure, so a failed download is attempted again on the next
        // Update while the card is inside the band.
        _downloadingThumbnail = false;

        if (!success)
        {            
            return;
        }
        Thumbnail.mainTexture = www.texture;
        // The mask texture is set on the material's "_MaskTex" slot alongside the downloaded
        // picture.
        Thumbnail.material.SetTexture("_MaskTex", ThumbnailMask);
    }

    public FileDownloader Downloader { get; set; }

    public Transform ParentPanel { get; set; }

    private void OnSelectedEvent(SelectedArgs eventArgs)
    {
        // The handler is copied to a local before the null check, so the check and the call use
        // the same delegate.
        SelectedDelegate handler = SelectedEvent;

        if (handler != null)
        {
            handler(this, eventArgs);
        }
    }

    public void Awake()
    {
        if (NameLabel == null)
        {
            Debug.LogError("Error in FacebookFriend: NameLabel not set in the inspector.", gameObject);
        }

        if (Thumbnail == null)
        {
            Debug.LogError("Error in FacebookFriend: Thumbnail not set in the inspector.", gameObject);
        }
        else
        {
            _thumbnailObject = Thumbnail.gameObject;
        }

        if (SelectionObject == null)
        {
            Debug.LogError("Error in FacebookFriend: SelectionObject not set in the inspector.", gameObject);
        }

        if (DragablePanelContents == null)
        {
            Debug.LogError("Error in FacebookFriend: DragablePanelContents not set in the inspector.", gameObject);
        }

        // Cached here because Update reads the transform every frame.
        _transform = transform;
    }

    public void Update()
    {
        // Until the owner assigns ParentPanel, the card neither shows nor downloads its thumbnail.
        if (ParentPanel == null)
        {
            return;
        }

        // Example: a panel at 200 and a card at -900 give -700, which is inside (-1280, 640), so
        // the thumbnail is shown.
        float absolutePosition = ParentPanel.localPosition.y + _transform.localPosition.y;

        if (absolutePosition < UpperBounds && absolutePosition > LowerBounds)
        {
            _thumbnailObject.SetActive(true);

            // The flag stops later frames from starting duplicate downloads while one is still
            // pending.
            if (Thumbnail.mainTexture == null && !_downloadingThumbnail)
            {
                _downloadingThumbnail = true;
                // The scheme prefix is dropped because the protocol is passed as a
                // separate argument.
                Downloader.Download(RalviTra.Library.Net.Protocol.Http, User.ThumbnailUrl.Substring(User.ThumbnailUrl.IndexOf("://") + 3), ThumbnailDownloaded);
            }
        }
        else
        {
            _thumbnailObject.SetActive(false);
        }
    }

    public void Clicked()
    {
        // Toggles based on the marker's current state, so each click flips the selection.
        Select(!SelectionObject.activeSelf);
    }

    public void Select(bool select)
    {
        SelectionObject.SetActive(select);
        NameLabel.color = select ? Color.white : Color.black;
        // The event fires on every Select call, even when the selection state does not change.
        OnSelectedEvent(new SelectedArgs(select));
    }

    /// <summary>
    /// When visible is true, the texture is destroyed unconditionally. When it is false, the
    /// texture is destroyed only if the last Update hid the thumbnail object. Either way, Update
    /// downloads the texture again once the card is back in the band.
    /// </summary>
    public void ReleaseThumbnail(bool visible)
    {
        if (visible)
        {
            Destroy(Thumbnail.mainTexture);
            Thumbnail.mainTexture = null;
        }
        else if (!_thumbnailObject.activeSelf)
        {
            Destroy(Thumbnail.mainTexture);
            Thumbnail.mainTexture = null;
        }
    }

    private Transform _transform;
    private GameObject _thumbnailObject;
    private bool _downloadingThumbnail;
}

/// <summary>
/// Carries the selection state that Select just applied.
/// </summary>
public class SelectedArgs
{
    public SelectedArgs(bool selected)
    {
        Selected = selected;
    }

    public bool Selected { get; private set; }
}
