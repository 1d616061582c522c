/*
 * Displays one challenge as a card in the challenges list and lets the user play or delete it.
 * Assigning Challenge resolves the starter and target to Facebook user data, then lays out names,
 * thumbnails, the type icon and the controls that fit the challenge status. Thumbnails that arrive
 * later are filled in through the cache's download event. A horizontal swipe, reported by
 * ChallengeSwipe through OnSwipeStart and OnSwipeEnd and tracked each frame in Update, widens the
 * clip of DeletePanel to reveal the delete button, and a later tap elsewhere hides it again.
 * Deleting asks the challenge manager to delete, then slides the card off, collapses it and
 * destroys it.
 */
using System.Collections.Generic;
using System.Linq;
using RalviTra.Library.Social.Facebook;
using UnityEngine;
using FennoRo.GamePlay;
using FennoRo.Network;

public class ChallengeCard : MonoBehaviour
{
    /// <summary>
    /// Swipe distances are compared against UICamera.lastHit.point, so they are in world units of
    /// the hit point, not pixels.
    /// </summary>
    private const float MinSwipeDistance = 0.35f;
    private const float MinStartSwipeDistance = 0.1f;
    /// <summary>
    /// Vertical movement beyond this cancels the swipe, so dragging the list up or down does not
    /// open the delete button.
    /// </summary>
    private const float VerticalSwipeTreshhold = 0.5f;
    private const float DeleteScaleTweenDuration = 0.1f;
    private const float DeleteMoveTweenDuration = 0.2f;
    /// <summary>
    /// Clip width of DeletePanel when the delete button is fully shown; partial swipes interpolate
    /// toward it.
    /// </summary>
    private const float MaxDeletePanelClip = 300f;

    public UILabel ChallengerNameLabel;
    public UILabel ChallengeeNameLabel;
    public Renderer ChallengerThumbnail;
    public Renderer ChallengeeThumbnail;
    public UILabel ChallengeTypeLabel;
    public UISprite ChallengeTypeIcon;
    public UILabel ChallengeDescriptionLabel;

    public Transform ResultControlsRoot;
    public UISprite ResultIcon;
    public UILabel ResultWinnerNameLabel;

    public Transform WaitingControlsRoot;

    public UIButton PlayButton;
    public UIButton DeleteButton;
    public UIPanel DeletePanel;

    /// <summary>
    /// User data is resolved before the layout because UpdateLayout reads the resolved names and
    /// thumbnails.
    /// </summary>
    public IChallenge Challenge
    {
        get { return _challenge; }
        set
        {
            _challenge = value;
            UpdateUserData();
            UpdateLayout();
        }
    }

    private IChallenge _challenge;
    private FacebookUser _challengerUserData;
    private FacebookUser _challengeeUserData;
    /// <summary>
    /// Set when the current user started the challenge; for unaccepted challenges it decides
    /// between the waiting controls and the play button.
    /// </summary>
    private bool _challengeStartedByUser = false;
    /// <summary>
    /// True while a press is being tracked as a possible swipe from _startSwipe.
    /// </summary>
    private bool _hasSwiped = false;
    private bool _deleteButtonVisible = false;
    private Vector3 _startSwipe;
    /// <summary>
    /// Armed when a swipe ends with the delete button open; Update then hides the button on the
    /// next tap that misses it.
    /// </summary>
    private bool _checkToHideDelete = false;

    /// <summary>
    /// Unsubscribes so the shared thumbnail cache does not call back into a destroyed card.
    /// </summary>
    public void OnDestroy()
    {
        GameManager.Instance.FacebookThumbnailCache.OnThumbnailDownloaded -= OnFacebookThumbnailDownloaded;
    }

    /// <summary>
    /// Logs each unassigned inspector reference, hides the delete button by collapsing the clip,
    /// and subscribes to thumbnail downloads.
    /// </summary>
    public void Awake()
    {
        if (ChallengerNameLabel == null)
        {
            Debug.LogError("Error in ChallengeCard: ChallengerNameLabel not set in the inspector.", gameObject);
        }
        if (ChallengeeNameLabel == null)
        {
            Debug.LogError("Error in ChallengeCard: ChallengeeNameLabel not set in the inspector.", gameObject);
        }
        if (ChallengerThumbnail == null)
        {
            Debug.LogError("Error in ChallengeCard: ChallengerThumbnail not set in the inspector.", gameObject);
        }
        if (ChallengeeThumbnail == null)
        {
            Debug.LogError("Error in ChallengeCard: ChallengeeThumbnail not set in the inspector.", gameObject);
        }
        if (ChallengeTypeLabel == null)
        {
            Debug.LogError("Error in ChallengeCard: ChallengeTypeLabel not set in the inspector.", gameObject);
        }
        if (ChallengeTypeIcon == null)
        {
            Debug.LogError("Error in ChallengeCard: ChallengeTypeIcon not set in the inspector.", gameObject);
        }
        if (ChallengeDescriptionLabel == null)
        {
            Debug.LogError("Error in ChallengeCard: ChallengeDescriptionLabel not set in the inspector.", gameObject);
        }
        if (ResultControlsRoot == null)
        {
            Debug.LogError("Error in ChallengeCard: ResultControlsRoot not set in the inspector.", gameObject);
        }
        if (ResultIcon == null)
        {
            Debug.LogError("Error in ChallengeCard: ResultIcon not set in the inspector.", gameObject);
        }
        if (ResultWinnerNameLabel == null)
        {
            Debug.LogError("Error in ChallengeCard: ResultWinnerNameLabel not set in the inspector.", gameObject);
        }
        if (PlayButton == null)
        {
            Debug.LogError("Error in ChallengeCard: Play Button not set in the inspector.", gameObject);
        }
        if (DeleteButton == null)
        {
            Debug.LogError("Error in ChallengeCard: DeleteButton not set in the inspector.", gameObject);
        }
        if (DeletePanel == null)
        {
            Debug.LogError("Error in ChallengeCard: DeletePanel not set in the inspector.", gameObject);
        }
        else
        {
            // Only the clip width (z) is changed, shrunk to nearly nothing so the delete button
            // stays out of view until a swipe widens it.
            Vector4 clipRange = DeletePanel.clipRange;
            clipRange.z = 0.000001f;
            DeletePanel.clipRange = clipRange;
        }
        GameManager.Instance.FacebookThumbnailCache.OnThumbnailDownloaded += OnFacebookThumbnailDownloaded;
    }

    /// <summary>
    /// For each side it uses the current user's own data when the id matches, otherwise the first
    /// friend with that id, or null when none matches. When not logged in it returns without
    /// changing either field.
    /// </summary>
    private void UpdateUserData()
    {
        if (!FacebookTF.Instance.LoggedIn)
        {
            Debug.LogError("Couldn't get challenge user data, not logged in to Facebook.");
            return;
        }

        if (_challenge.ChallengeStarterId == FacebookTF.Instance.CurrentUserId)
        {
            _challengerUserData = FacebookTF.Instance.CurrentUserData;
            _challengeStartedByUser = true;
        }
        else
        {
            _challengerUserData = FacebookTF.Instance.FriendsData.FirstOrDefault((FacebookUser friend) => friend.UserId == _challenge.ChallengeStarterId);
        }

        if (_challenge.ChallengeTargetId == FacebookTF.Instance.CurrentUserId)
        {
            _challengeeUserData = FacebookTF.Instance.CurrentUserData;
        }
        else
        {
            _challengeeUserData = FacebookTF.Instance.FriendsData.FirstOrDefault((FacebookUser friend) => friend.UserId == _challenge.ChallengeTargetId);
        }
    }

    /// <summary>
    /// Fires for every downloaded thumbnail; only a matching starter or target id updates this
    /// card, with the starter checked first.
    /// </summary>
    private void OnFacebookThumbnailDownloaded(bool success, long userId, Texture2D texture)
    {
        if (_challengerUserData != null && userId == _challengerUserData.UserId)
        {
            ChallengerThumbnail.material.mainTexture = texture;
        }
        else if (_challengeeUserData != null && userId == _challengeeUserData.UserId)
        {
            ChallengeeThumbnail.material.mainTexture = texture;
        }
    }

    /// <summary>
    /// Either user field may be null (unknown friend or not logged in), so names fall back to "?";
    /// the thumbnail cache is handed the possibly null user as is.
    /// </summary>
    private void UpdateLayout()
    {
        ChallengeTypeLabel.text = _challenge.ChallengeType.TypeString();
        ChallengeDescriptionLabel.text = _challenge.GetDescriptionString();

        ChallengerNameLabel.text = _challengerUserData != null ? _challengerUserData.FirstName : "?";
        ChallengeeNameLabel.text = _challengeeUserData != null ? _challengeeUserData.FirstName : "?";

        ChallengerThumbnail.material.mainTexture = GameManager.Instance.FacebookThumbnailCache.GetThumbnailTexture(_challengerUserData);
        ChallengeeThumbnail.material.mainTexture = GameManager.Instance.FacebookThumbnailCache.GetThumbnailTexture(_challengeeUserData);

        // Types outside these four keep the previous sprite name.
        switch (_challenge.ChallengeType)
        {
            case ChallengeType.BeatTheScore:
                ChallengeTypeIcon.spriteName = "BeatTheScore";
                break;
            case ChallengeType.TimeAttack:
                ChallengeTypeIcon.spriteName = "TimeAttack";
                break;
            case ChallengeType.SuperTimeAttack:
                ChallengeTypeIcon.spriteName = "SuperTimeAttack";
                break;
            case ChallengeType.Yeti:
                ChallengeTypeIcon.spriteName = "GameOfYeti";
                break;
        }

        // MakePixelPerfect sets the scale to the sprite's pixel size, which is then rescaled to 64
        // wide keeping the aspect ratio: a 128 by 32 sprite gives ratio 4 and a scale of 64 by 16.
        // The two-argument Vector3 sets z to 0.
        ChallengeTypeIcon.MakePixelPerfect();
        float ratio = ChallengeTypeIcon.transform.localScale.x / ChallengeTypeIcon.transform.localScale.y;
        ChallengeTypeIcon.transform.localScale = new Vector3(64, 64 / ratio);

        // Completed shows the result and winner; Unaccepted shows the waiting controls to the
        // starter and the play button to the target; any other status hides all three control
        // groups.
        switch (_challenge.Status)
        {
            case ChallengeStatus.Completed:
                ResultControlsRoot.gameObject.SetActive(true);
                PlayButton.gameObject.SetActive(false);
                // Any winner value other than Starter names the target.
                FacebookUser winnerUserData = _challenge.Winner == ChallengeWinner.Starter ? _challengerUserData : _challengeeUserData;
                ResultWinnerNameLabel.text = winnerUserData != null ? winnerUserData.FirstName : "?";
                break;   
            case ChallengeStatus.Unaccepted:
                if (_challengeStartedByUser)
                {
                    ResultControlsRoot.gameObject.SetActive(false);
                    PlayButton.gameObject.SetActive(false);
                    WaitingControlsRoot.gameObject.SetActive(true);
                }
                else
                {
                    ResultControlsRoot.gameObject.SetActive(false);
                    WaitingControlsRoot.gameObject.SetActive(false);
                    PlayButton.gameObject.SetActive(true);
                }
                break;
            default:
                ResultControlsRoot.gameObject.SetActive(false);
                PlayButton.gameObject.SetActive(false);
                WaitingControlsRoot.gameObject.SetActive(false);
                break;
        }
    }

    public void OnPlayButtonPressed()
    {
        GameManager.Instance.PlayChallenge(_challenge);
    }

    /// <summary>
    /// The animation starts straight after the delete call; no result is checked.
    /// </summary>
    public void OnDeleteButtonPressed()
    {
        NetworkManager.Instance.ChallengeManager.DeleteChallenge(Challenge.ChallengeId);
        DeleteAnimation();
    }

    /// <summary>
    /// Begin is given the current position as its target, then the target is moved 1024 units
    /// right, so the card slides off to the right over DeleteMoveTweenDuration.
    /// </summary>
    private void DeleteAnimation()
    {
        Vector3 localPosition = transform.localPosition;
        TweenPosition moveTween = TweenPosition.Begin(gameObject, DeleteMoveTweenDuration, localPosition);
        localPosition.x += 1024;
        moveTween.to = localPosition;
        moveTween.onFinished = DeleteMoveAnimationDone;
    }

    /// <summary>
    /// After the slide it hides every child widget and both thumbnail renderers, then squashes the
    /// card's height to zero; updateTable lets the parent table reposition while the card shrinks,
    /// closing the gap before DeleteScaleAnimationDone destroys it.
    /// </summary>
    private void DeleteMoveAnimationDone(UITweener tween)
    {
        UIWidget[] widgets = GetComponentsInChildren<UIWidget>();
        foreach( UIWidget widget in widgets)
        {
            widget.enabled = false;
        }
        ChallengerThumbnail.enabled = false;
        ChallengeeThumbnail.enabled = false;

        TweenScale scaleTween = TweenScale.Begin(gameObject, DeleteScaleTweenDuration, transform.localScale);
        scaleTween.to = new Vector3(1, 0, 1);
        scaleTween.updateTable = true;
        scaleTween.onFinished = DeleteScaleAnimationDone;
    }

    private void DeleteScaleAnimationDone(UITweener tween)
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Opens the clip fully and hides the result, play and waiting controls so only the delete
    /// button is offered.
    /// </summary>
    private void ShowDeleteButton()
    {
        _deleteButtonVisible = true;
        Vector4 clipRange = DeletePanel.clipRange;
        clipRange.z = MaxDeletePanelClip;
        DeletePanel.clipRange = clipRange;

        ResultControlsRoot.gameObject.SetActive(false);
        PlayButton.gameObject.SetActive(false);
        WaitingControlsRoot.gameObject.SetActive(false);
    }

    /// <summary>
    /// Collapses the clip and calls UpdateLayout to bring back the controls that match the
    /// challenge status.
    /// </summary>
    private void HideDeleteButton()
    {
        _deleteButtonVisible = false;
        Vector4 clipRange = DeletePanel.clipRange;
        clipRange.z = 0.0000001f;
        DeletePanel.clipRange = clipRange;
        UpdateLayout();
    }

    /// <summary>
    /// Two independent checks run each frame: following an ongoing swipe, and watching for a tap
    /// outside an open delete button.
    /// </summary>
    public void Update()
    {
        if (_hasSwiped)
        {
            // Vertical drift past the threshold cancels the swipe before any horizontal test.
            if (Mathf.Abs(_startSwipe.y - UICamera.lastHit.point.y) > VerticalSwipeTreshhold)
            {
                _hasSwiped = false;
                HideDeleteButton();
                return;
            }

            // Past MinSwipeDistance the button opens fully and tracking stops. Between the two
            // distances the clip grows with the drag: a 0.175 drag gives t = 0.175 / 0.35 = 0.5
            // and a width of about 150. Below MinStartSwipeDistance nothing changes.
            if (Mathf.Abs(_startSwipe.x - UICamera.lastHit.point.x) > MinSwipeDistance)
            {
                _hasSwiped = false;
                ShowDeleteButton();
            }
            else if (Mathf.Abs(_startSwipe.x - UICamera.lastHit.point.x) > MinStartSwipeDistance)
            {
                Vector4 clipRange = DeletePanel.clipRange;
                clipRange.z = Mathf.Lerp(0.000001f, MaxDeletePanelClip, Mathf.Abs(_startSwipe.x - UICamera.lastHit.point.x) / MinSwipeDistance);
                DeletePanel.clipRange = clipRange;
            }
        }
        if (_checkToHideDelete)
        {
            // Only touches that began this frame count as new taps; with none, the check stays
            // armed for later frames.
            List<Ray> rays = new List<Ray>();
            foreach (Touch touch in Input.touches)
            {
                if(touch.phase != TouchPhase.Began)
                {
                    continue;
                }
                rays.Add(UICamera.currentCamera.ScreenPointToRay(touch.position));
            }
            Collider deleteCollider = DeleteButton.collider;
            if (rays.Count == 0)
            {
                return;
            }
            // If any new tap's ray hits the delete button's collider the button stays open;
            // otherwise it is hidden and the check is disarmed.
            foreach (Ray ray in rays)
            {
                RaycastHit[] hitInfos = Physics.RaycastAll(ray);
                foreach (RaycastHit hitInfo in hitInfos)
                {
                    if(hitInfo.collider == deleteCollider)
                    {
                        return;
                    }
                }
            }
            _checkToHideDelete = false;
            HideDeleteButton();
        }
    }

    /// <summary>
    /// Called by ChallengeSwipe on press. A press while the delete button is open closes it instead
    /// of starting a swipe; otherwise the press point becomes the swipe origin.
    /// </summary>
    public void OnSwipeStart()
    {
        if (_deleteButtonVisible)
        {
            _checkToHideDelete = false;
            _hasSwiped = false;
            HideDeleteButton();
        }
        else
        {
            _hasSwiped = true;
            _startSwipe = UICamera.lastHit.point;
        }
    }

    /// <summary>
    /// Called on release. With the button still closed, any partial reveal is reset; with it open,
    /// the card waits for the next tap to decide whether to hide it.
    /// </summary>
    public void OnSwipeEnd()
    {
        if(_deleteButtonVisible == false)
        {
            _hasSwiped = false;
            HideDeleteButton();
        }
        else
        {
            _checkToHideDelete = true;
        }
    }
}
