/*
 * Presents an incoming Facebook challenge before play starts, showing both players' first names
 * and thumbnails and the challenge type. Each Show rebuilds the layout from the game manager's
 * incoming challenge. When the view was appearing, Show also pauses the level with the modal-view
 * pause state. The go handler hides the view and sets the level back to Playing.
 */
using RalviTra.Library.Localization;
using RalviTra.Library.Social.Facebook;
using FennoRo.GamePlay;
using FennoRo.Network;

public class ChallengeStartView : NGUIView
{
    public UnityEngine.Renderer PlayerThumbnail;
    public UnityEngine.Renderer OpponentThumbnail;
    public UILabel PlayerNameLabel;
    public UILabel OpponentNameLabel;
    public UILabel InstructionsLabel;
    public UISprite ChallengeTypeIcon;
    public UILabel ChallengeTypeLabel;

  
    protected override void Show(UIViewVisibilityState previousVisibilityState)
    {
        base.Show(previousVisibilityState);
        UpdateLayout();
        // Only a show coming from the Appearing state pauses the level; a show from any other
        // state only refreshes the layout.
        if (previousVisibilityState == UIViewVisibilityState.Appearing)
        {
            GameManager.Instance.LevelManager.SetState(LevelManager.State.PausedWithModalView);
        }
    }

    private void UpdateLayout()
    {
        IChallenge challenge = GameManager.Instance.IncomingChallenge;
        // Each guard logs and returns before any label or thumbnail is changed.
        if (challenge == null)
        {
            UnityEngine.Debug.LogError("Incoming challenge is null, can't update ChallengeResultView layout.");
            return;
        }
        if (!FennoRo.Network.YetiFacebook.IsLoggedIn)
        {
            UnityEngine.Debug.LogError("Not logged in to Facebook, can't update ChallengeResultView layout.");
            return;
        }

        FacebookUser opponent = FacebookTF.Instance.GetUser(challenge.ChallengeStarterId);
        if (opponent == null)
        {
            UnityEngine.Debug.LogError("Couldn't get Facebook data for challenge opponent.");
            return;
        }

        //set up player profiles
        this.PlayerNameLabel.text = RalviTra.Library.Social.Facebook.FacebookTF.Instance.CurrentUserData.FirstName;
        this.PlayerThumbnail.material.mainTexture = GameManager.Instance.FacebookThumbnailCache.GetThumbnailTexture(RalviTra.Library.Social.Facebook.FacebookTF.Instance.CurrentUserData);

        this.OpponentNameLabel.text = opponent.FirstName;
        this.OpponentThumbnail.material.mainTexture = GameManager.Instance.FacebookThumbnailCache.GetThumbnailTexture(opponent);
        
        // A type not listed here leaves the type label with its previous text. The icon and the
        // instructions label are not set by this method.
        switch (challenge.ChallengeType)
        {
            case ChallengeType.BeatTheScore:
                ChallengeTypeLabel.text = "BEAT THE SCORE";
                break;
            case ChallengeType.TimeAttack:
                ChallengeTypeLabel.text = "TIME ATTACK";
                break;
            case ChallengeType.SuperTimeAttack:
                ChallengeTypeLabel.text = "SUPER TIME ATTACK";
                break;
            case ChallengeType.Yeti:
                ChallengeTypeLabel.text = "GAME OF Y.E.T.I.";
                break;
        }
    }

    /// <summary>
    /// Hides the view first, then resumes the level from the modal pause set in Show.
    /// </summary>
    private void OnGoButtonClicked()
    {
        UIManager.HideUIView(Name);
        GameManager.Instance.LevelManager.SetState(LevelManager.State.Playing);
    }
}
