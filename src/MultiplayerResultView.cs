using System;
using System.Collections;
using UnityEngine;
using FennoRo;
using FennoRo.GamePlay;
using FennoRo.Network;
using RalviTra.Library.Localization;
using RalviTra.Library.Social.Facebook;
using System.Collections.Generic;

/// <summary>
/// Result screen shown after a race against a friend's recorded ghost run. It fills the share post
/// and lets the player send a challenge back.
/// </summary>
public class MultiplayerResultView : NGUIView {
    public Renderer WinnerThumbnail;
    public UILabel DescriptionLabel;
    public ShareButton ShareButton;
    public UILabel CoinsLabel;
    public UIButton ChallengeButton;
    public GameObject ChallengeLoading;
    public GameObject ChallengeDone;
    public GameObject ChallengeFailed;
    
    /// <summary>
    /// Unhooks the share button login handler so a destroyed view is not called back.
    /// </summary>
    public override void OnDestroy() {
        base.OnDestroy();
        ShareButton.FacebookLoginEvent -= ShareButtonLogin;
    }
    
    public override void Awake() {
        base.Awake();
        
        if (WinnerThumbnail == null) {
            Debug.LogError("Error in MultiplayerResultView: WinnerThumbnail not set in the inspector.", gameObject);
        }
        
        if (DescriptionLabel == null) {
            Debug.LogError("Error in MultiplayerResultView: DescriptionLabel not set in the inspector.", gameObject);
        }

        if (ShareButton == null) {
            Debug.LogError("Error in MultiplayerResultView: ShareButton not set in the inspector.", gameObject);
        } else {
            ShareButton.FacebookLoginEvent += ShareButtonLogin;
        }
        
        if (ChallengeButton == null) {
            Debug.LogError("Error in MultiplayerResultView: ChallengeButton not set in the inspector.", gameObject);
        }
        
        if (ChallengeLoading == null) {
            Debug.LogError("Error in MultiplayerResultView: ChallengeLoading not set in the inspector.", gameObject);
        }
        
        if (ChallengeDone == null) {
            Debug.LogError("Error in MultiplayerResultView: ChallengeDone not set in the inspector.", gameObject);
        }
        
        if (ChallengeFailed == null) {
            Debug.LogError("Error in MultiplayerResultView: ChallengeFailed not set in the inspector.", gameObject);
        }
    }

    /// <summary>
    /// True when the player beat the ghost on score or on time. Beating either one is enough, and
    /// equal values do not count.
    /// </summary>
    public static bool NeedsToShow(GhostFile ghostFile, int score, float time) {
        bool greaterScore = score > ghostFile.Score;
        bool smallerTime = time < ghostFile.Time;
        return greaterScore || smallerTime;
    }

    protected override void Show(UIViewVisibilityState previousVisibilityState) {
        base.Show(previousVisibilityState);
        UpdateLayout();
    }

    private void UpdateLayout() {
        ChallengeLoading.SetActive(false);
        ChallengeDone.SetActive(false);
        ChallengeFailed.SetActive(false);
        // The challenge button is only shown to players logged in to Facebook, because a challenge
        // needs the opponent's user id.
        ChallengeButton.gameObject.SetActive(YetiFacebook.IsLoggedIn);
        ShareButton.ResetLayout();
        
        GhostFile ghostFile = GameManager.Instance.GhostFile;
        // The opponent is looked up only when a ghost file exists. If the file or the user is
        // missing, the share fields keep whatever they held before.
        FacebookUser gameUser = ghostFile != null ? FacebookTF.Instance.GetUser(ghostFile.FacebookUser) : null;
        
        if (ghostFile != null && gameUser != null) {
            string firstUserName = gameUser.FirstName;
            ShareButton.Title = Localization.Instance.GetLocalizedString("multiplayer_fb_title", firstUserName);
            ShareButton.Description = GetText(true);
            ShareButton.ImageUrl = "http://game-assets.example/images/WallPost.png";
            ShareButton.CoinReward = 100;
        }
        // The on-screen text is built after the share text. Both calls set the winner thumbnail,
        // and only this call sets the coin label.
        DescriptionLabel.text = GetText(false);
    }

    public void OnContinueButtonClicked() {
        UIManager.HideUIView(Name, true);
        // Without completed missions the flow skips the mission popup and goes straight to the
        // slot machine.
        if (MissionManager.Instance.CompletedMissions.Count == 0) {
            UIManager.ShowUIView("SlotMachine");
        } else {
            UIManager.ShowUIView("MissionPopup");
        }
    }

    /// <summary>
    /// Builds either the share post text or the on-screen text. Returns empty when there is no
    /// ghost, no opponent data, or nothing was beaten.
    /// </summary>
    private string GetText(bool facebook) {
        GhostFile ghostFile = GameManager.Instance.GhostFile;
        if (ghostFile == null) {
            Debug.LogError("GhostFile is null, can't update MultiplayerResultView layout.");
            return string.Empty;
        }
        
        FacebookUser gameUser = FacebookTF.Instance.GetUser(ghostFile.FacebookUser);
        if (gameUser == null) {
            Debug.LogError("Couldn't get Facebook data for multiplayer opponent.");
            return string.Empty;
        }
        
        // The thumbnail shows the current player, not the opponent, because this screen presents
        // the player as the winner.
        WinnerThumbnail.material.mainTexture = GameManager.Instance.FacebookThumbnailCache.GetThumbnailTexture(FacebookTF.Instance.CurrentUserData);
        LevelManager levelManager = GameManager.Instance.LevelManager;
        
        bool greaterScore = levelManager.Score > ghostFile.Score;
        bool smallerTime = levelManager.PlayTime < ghostFile.Time;
        string suffix;
        
        string firstUserName = gameUser.FirstName;
        string gender = gameUser.Gender == Gender.Female ? Localization.Instance.GetLocalizedString("multiplayer_gender_female") : Localization.Instance.GetLocalizedString("multiplayer_gender_male");
        

        if (facebook) {
            // Splits PlayTime the way the share text expects it. For 125.37 this gives minutes 2,
            // seconds 5 and hundredths 37, so the text reads "2:05:37".
            int minutes = (int)GameManager.Instance.LevelManager.PlayTime / 60;
            int seconds = (int)GameManager.Instance.LevelManager.PlayTime - minutes * 60;
            int hundredths = (int)(GameManager.Instance.LevelManager.PlayTime % 1 * 100);
            string playTime = string.Format("{0}:{1:00}:{2:00}", minutes, seconds, hundredths);
            // The invariant culture keeps the number format the same whatever the device locale.
            string score = GameManager.Instance.LevelManager.Score.ToString(System.Globalization.CultureInfo.InvariantCulture);
            
            if (smallerTime && greaterScore) {
                return Localization.Instance.GetLocalizedString("multiplayer_faster_higher_fb", firstUserName, score, playTime);
            } else if (smallerTime) {
                return Localization.Instance.GetLocalizedString("multiplayer_faster_fb", firstUserName, playTime);
            } else if (greaterScore) {
                return Localization.Instance.GetLocalizedString("multiplayer_higher_fb", firstUserName, score);
            } else {
                return string.Empty;
            }
        }

        // The on-screen text uses the opponent's name in upper case. The share post keeps the
        // original casing.
        firstUserName = firstUserName.ToUpperInvariant();
        
        // Beating both score and time pays +200. Beating only one pays +100.
        if (smallerTime && greaterScore) {
            suffix = "multiplayer_faster_higher";
            CoinsLabel.text = "+200";
        } else if (smallerTime) {
            suffix = "multiplayer_faster";
            CoinsLabel.text = "+100";
        } else if (greaterScore) {
            suffix = "multiplayer_higher";
            CoinsLabel.text = "+100";
        } else {
            return string.Empty;
        }
        
        return Localization.Instance.GetLocalizedString(suffix, firstUserName, gender);
    }

    /// <summary>
    /// Routes a login request from the share button through the Facebook options view. That view is
    /// told to come back here afterwards.
    /// </summary>
    private void ShareButtonLogin(ShareButton sender, FacebookLoginArgs eventArgs) {
        FacebookOptionsGameView facebookOptionsGameView = UIManager.GetUIView("FacebookOptions") as FacebookOptionsGameView;
        if (facebookOptionsGameView == null) {
            return;
        }
        facebookOptionsGameView.TransitToView = Name;
        UIManager.HideUIView(Name, true);
        UIManager.ShowUIView(facebookOptionsGameView.Name);
    }

    /// <summary>
    /// The button is disabled at once so repeated taps cannot send duplicate challenges. If nothing
    /// was beaten, the method returns early and the button stays disabled with the loading
    /// indicator showing.
    /// </summary>
    public void OnChallengeButtonClicked() {
        ChallengeButton.isEnabled = false;
        ChallengeLoading.SetActive(true);
        
        GhostFile ghostFile = GameManager.Instance.GhostFile;
        FacebookUser gameUser = FacebookTF.Instance.GetUser(ghostFile.FacebookUser);
        if (gameUser == null) {
            Debug.LogError("Couldn't get Facebook data for multiplayer opponent.");
            ChallengeLoading.SetActive(false);
            ChallengeFailed.SetActive(true);
            ChallengeButton.isEnabled = true;
            return;
        }
        LevelManager levelManager = GameManager.Instance.LevelManager;
        
        bool greaterScore = levelManager.Score > ghostFile.Score;
        bool smallerTime = levelManager.PlayTime < ghostFile.Time;

        Challenge challenge = null;
        
        // Score takes priority. A time challenge is sent only when the score was not beaten.
        if (greaterScore) {
            challenge = ScoreChallenge.CreateScoreChallenge(GameManager.Instance.CurrentLevelName, levelManager.Score, gameUser.UserId);
        } else if (smallerTime) {
            challenge = TimeChallenge.CreateTimeChallenge(GameManager.Instance.CurrentLevelName, levelManager.PlayTime, gameUser.UserId);
        } else {
            return;
        }
        
        // The player's own ghost data goes with the challenge so the friend can race against it.
        NetworkManager.Instance.ChallengeManager.CreateChallengeWithRequest(challenge, new List<Hashtable>() {levelManager.GetGhostData()}, ChallengeSendCallback);
    }
    
    private void ChallengeSendCallback(Error error, params object[] objects) {
        ChallengeLoading.SetActive(false);
        
        if (error != Error.None) {
            ChallengeFailed.SetActive(true);
            return;
        }
        
        // A successfully sent challenge rewards one rewind.
        GameManager.Instance.Inventory.AvailableRewinds++;
        ChallengeDone.SetActive(true);
    }
}
