/*
 * Shows the outcome of a received Facebook challenge after the level and prepares a share post
 * about it. Show waits one frame in a coroutine, then rebuilds the layout from the game manager's
 * incoming challenge, the logged-in user and the challenge starter's profile. This fills both
 * player panels, the won or lost sprite and label, and the share button's text, image and coin
 * reward. A login request from the share button is routed to the Facebook options view. The
 * continue handler clears the challenge and ghost state and returns to the challenges menu.
 */
using System.Collections;
using System.Collections.Generic;
using RalviTra.Library.Extensions;
using RalviTra.Library.Localization;
using RalviTra.Library.Social.Facebook;
using UnityEngine;
using FennoRo.GamePlay;
using FennoRo.Network;

public class ChallengeResultView : NGUIView
{  
    public UILabel WonLostLabel;
    public UISprite WonSprite;
    public UISprite LostSprite;
    public ShareButton ShareButton;
    public ChallengePlayer Player;
    public ChallengePlayer Challenged;

    public override void Awake()
    {
        base.Awake();

        if (WonLostLabel == null)
        {
            Debug.LogError("Error in ChallengeResultView: WonLostLabel not set in the inspector.", gameObject);
        }
        if (WonSprite == null)
        {
            Debug.LogError("Error in ChallengeResultView: WonSprite not set in the inspector.", gameObject);
        }
        if (LostSprite == null)
        {
            Debug.LogError("Error in ChallengeResultView: LostSprite not set in the inspector.", gameObject);
        }
        if (ShareButton == null)
        {
            Debug.LogError("Error in ChallengeResultView: ShareButton not set in the inspector.", gameObject);
        }
        else
        {
            // The handler is subscribed only when the button is assigned, so a missing button just
            // logs an error instead of throwing here.
            ShareButton.FacebookLoginEvent += ShareButtonLogin;
        }
        if (Player == null)
        {
            Debug.LogError("Error in ChallengeResultView: Player not set in the inspector.", gameObject);
        }
        if (Challenged == null)
        {
            Debug.LogError("Error in ChallengeResultView: Challenged not set in the inspector.", gameObject);
        }
    }

    protected override void Show(UIViewVisibilityState previousVisibilityState)
    {
        base.Show(previousVisibilityState);
        StartCoroutine(WaitForScreenUpdate());
    }

    /// <summary>
    /// Yield return null resumes on the next frame, so UpdateLayout runs one frame after base.Show
    /// has completed.
    /// </summary>
    private IEnumerator WaitForScreenUpdate()
    {
        yield return null;
        UpdateLayout();
    }

    private void UpdateLayout()
    {
        IChallenge incomingChallenge = GameManager.Instance.IncomingChallenge;
        // Each guard logs and returns before anything is written, so the view keeps whatever it
        // showed last.
        if (incomingChallenge == null)
        {
            Debug.LogError("Incoming challenge is null, can't update ChallengeResultView layout.");
            return;
        }
        if (!YetiFacebook.IsLoggedIn)
        { 
            Debug.LogError("Not logged in to Facebook, can't update ChallengeResultView layout.");
            return;
        }
        
        // The winner flag belongs to the current user, and the opponent panel gets its negation,
        // so exactly one side is marked as the winner.
        bool isWinner = incomingChallenge.IsWinner(FacebookTF.Instance.CurrentUserId);
        FacebookUser opponent = FacebookTF.Instance.GetUser(incomingChallenge.ChallengeStarterId);
        if (opponent == null)
        {
            Debug.LogError("Couldn't get Facebook data for challenge opponent.");
            return;
        }

        //set up player scores
        string playerScore = string.Empty;
        string opponentScore = string.Empty;
        // Scores are chosen by the challenge's concrete class. A challenge that is neither a
        // TimeChallenge nor a ScoreChallenge leaves both score strings empty.
        if (incomingChallenge is TimeChallenge)
        {
            playerScore = GameManager.Instance.LevelManager.PlayTime.TimeString();
            opponentScore = ((TimeChallenge)incomingChallenge).Time.TimeString();
        }
        else if (incomingChallenge is ScoreChallenge)
        {
            // A score is joined to a localized suffix with a space, for example 1500 becomes "1500
            // " followed by the end_score_b text.
            playerScore = GameManager.Instance.LevelManager.Score + " " + RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("end_score_b");
            opponentScore = ((ScoreChallenge)incomingChallenge).Score + " " + RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("end_score_b");
        }

        //set up player profiles
        Texture2D texture = GameManager.Instance.FacebookThumbnailCache.GetThumbnailTexture(RalviTra.Library.Social.Facebook.FacebookTF.Instance.CurrentUserData);
        Player.SetData(playerScore, isWinner, texture);
        texture = GameManager.Instance.FacebookThumbnailCache.GetThumbnailTexture(opponent);
        Challenged.SetData(opponentScore, !isWinner, texture);
        
        //sprite
        WonSprite.gameObject.SetActive(isWinner);
        LostSprite.gameObject.SetActive(!isWinner);

        //label
        WonLostLabel.text = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString(isWinner ? "challenge_won" : "challenge_lost");

        //share

        string resultString;
        string opponentFirstName = opponent.FirstName;
        // The share text is chosen by ChallengeType rather than by class. Only BeatTheScore and
        // TimeAttack have result posts; every other type gets the not-implemented text.
        switch (incomingChallenge.ChallengeType)
        {
            case ChallengeType.BeatTheScore:
                // Formatted with the invariant culture, so the number inserted into the post does
                // not depend on the device locale.
                string scoreString = GameManager.Instance.LevelManager.Score.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (isWinner)
                {
                    resultString = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("challenge_won_result_score_post", opponentFirstName, scoreString);
                }
                else
                {
                    // A lost post names only the opponent; the player's own score or time appears
                    // only in a won post.
                    resultString = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("challenge_lost_result_score_post", opponentFirstName);
                }
                break;
            case ChallengeType.TimeAttack:
                string timeString = GameManager.Instance.LevelManager.PlayTime.TimeString();
                if (isWinner)
                {
                    resultString = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("challenge_won_result_time_post", opponentFirstName, timeString);
                }
                else
                {
                    resultString = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("challenge_lost_result_time_post", opponentFirstName);
                }
                break;
            default:
                resultString = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("challenge_result_not_implemented");
                break;
        }

        // The button is reset first, and only then are the title, description, image and a fixed
        // reward of 100 coins assigned.
        ShareButton.ResetLayout();
        ShareButton.Title = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString(isWinner ? "challenge_won_post" : "challenge_lost_post");
        ShareButton.Description = resultString;
        ShareButton.ImageUrl = "http://game-site.example/images/YSG_FacebookWallPost.png";
        ShareButton.CoinReward = 100;
    }

    public void OnContinueButtonClicked()
    {
        // All views are hidden before the menu transition. Then every piece of incoming, outgoing
        // and ghost challenge state is cleared from the game manager.
        UIManager.HideAllUIViews();
        GameManager.Instance.TransitionToMenu("Challenges");
        GameManager.Instance.IncomingChallenge = null;
        GameManager.Instance.GhostFile = null;
        GameManager.Instance.OutgoingChallenge = null;
        GameManager.Instance.ExtraChallengeValue = 0f;
        GameManager.Instance.GhostData.Clear();
    }

    private void ShareButtonLogin(ShareButton sender, FacebookLoginArgs eventArgs)
    {
        // If no view named FacebookOptions of that type exists, the login request is ignored.
        FacebookOptionsGameView facebookOptions = this.UIManager.GetUIView("FacebookOptions") as FacebookOptionsGameView;
        if (facebookOptions == null)
        {
            return;
        }

        // Stores this view's name on the options view before hiding this view and showing the
        // options view.
        facebookOptions.TransitToView = Name;
        UIManager.HideUIView(Name);
        UIManager.ShowUIView(facebookOptions.Name);
    }
}
