/*
 * Drives the main menu. Awake instantiates the scrolling background level from resources, resets
 * the menu camera and subscribes to challenge-load and Facebook logout events, which OnDestroy
 * releases along with the background instance. Show refreshes purchase status, plays the enter
 * sound only when coming from hidden, recomputes the challenge badge when logged in, and shows the
 * daily bonus once the logo view stops blocking. Most button handlers disable input, hide this
 * view and usually the companion Statistics and Missions views, then show their target;
 * SettingsView shows those three again on the way back.
 */
using System;
using System.Globalization;
using System.Linq;
using RalviTra.Library.Audio;
using RalviTra.Library.Social;
using RalviTra.Library.Social.Facebook;
using RalviTra.Library.Utilities;
using UnityEngine;
using FennoRo.GamePlay;
using FennoRo.Network;

public class StartMenuView : NGUIView
{
    public GameObject ChallengeNotificationDot;
    public UILabel ChallegeNotificationLabel;

    /// <summary>
    /// Holds the instance created in Awake, which OnDestroy destroys.
    /// </summary>
    private GameObject _scrollingLevelPrefab;

    public override void Awake()
    {
        base.Awake();

        var prefab = Resources.Load("Prefabs/Yeti/MenuBackgroundLevel");
        if (prefab == null)
        {
            Debug.LogError("Error in StartMenuView: could not load ScrollingLevel from resources.", gameObject);
            // The early return also skips the camera reset and both event subscriptions.
            return;
        }

        this._scrollingLevelPrefab = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;

        GameManager.Instance.MainMenuCamera.Reset();

        NetworkManager.Instance.ChallengeManager.ChallengesLoadedEvent += this.OnChallengesLoaded;
        YetiFacebook.LoggedOutEvent += this.OnLoggedOutOfFacebook;
    }

    public override void Start()
    {
        base.Start();
        // Restores normal time speed, so a slowed or paused time scale from earlier play does not
        // carry into the menu.
        Time.timeScale = 1.0f;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        
        NetworkManager.Instance.ChallengeManager.ChallengesLoadedEvent -= this.OnChallengesLoaded;
        YetiFacebook.LoggedOutEvent -= this.OnLoggedOutOfFacebook;

        Destroy(_scrollingLevelPrefab);
    }

    protected override void Show(UIViewVisibilityState previousVisibilityState)
    {
        base.Show(previousVisibilityState);
        GameManager.Instance.NativeBridge.UpdateIAPStatus();

        // The enter sound plays only on a transition from fully hidden.
        if (previousVisibilityState == UIViewVisibilityState.Hidden)
        {
            AudioManager.Instance.Play2DSoundFx("menu", "main_menu_enter");
        }

        if (YetiFacebook.IsLoggedIn)
        {
            // Recomputes the badge from challenges the manager already holds by calling the
            // handler directly with a success argument; this starts no new load.
            OnChallengesLoaded(NetworkManager.Instance.ChallengeManager, new ChallengesLoaded(true));
        }

        UIManager.HideUIView("FadeLayer", true);
        this.EnableInputControls();

        // If the logo still blocks the menu, the check waits for its BlockingChangedEvent;
        // otherwise it runs at once with null arguments, which the handler never reads.
        var logoView = UIManager.GetUIView("Logo") as LogoView;
        if (logoView != null)
        {
            if (logoView.IsBlockingMenu)
            {
                logoView.BlockingChangedEvent += LogoViewBlockingChanged;
            }
            else
            {
                LogoViewBlockingChanged(logoView, null);
            }
        }
    }

    public override void Update()
    {
        base.Update();

        if (VisibilityState != UIViewVisibilityState.Visible)
        {
            return;
        }

        // GetKeyDown fires only on the frame Escape is pressed, so holding the key opens the quit
        // view once.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            this.UIManager.ShowUIView("Quit");
        }
    }

    private void LogoViewBlockingChanged(LogoView sender, LogoView.BlockingChangedArgs eventArgs)
    {
        // Unsubscribes itself first, so each subscription made in Show triggers the daily bonus
        // check only once.
        sender.BlockingChangedEvent -= LogoViewBlockingChanged;

        if (!DailyRewardManager.RewardClaimed)
        {
            UIManager.ShowUIView("DailyBonus");
        }
    }

    public void OnStoryButtonClicked()
    {
        if (this.UIManager == null)
        {
            return;
        }
        // Input is disabled before the transition so that further taps are ignored while the level
        // loads; the camera load starts after the views are switched.
        this.DisableInputControls();
        this.UIManager.ShowUIView("LevelLoad");        
        this.UIManager.HideUIView(this.Name, true);
        this.UIManager.HideUIView("Statistics", true);
        this.UIManager.HideUIView("Missions", true);
        GameManager.Instance.MainMenuCamera.LoadLevel(false);
    }

    public void OnChallengeButtonClicked()
    {
        if (this.UIManager == null)
        {
            return;
        }
        this.DisableInputControls();
        this.UIManager.HideUIView(this.Name, true);
        this.UIManager.HideUIView("Statistics", true);
        this.UIManager.HideUIView("Missions", true);
        // A logged-in player goes to the friends list with the fade layer; otherwise the Facebook
        // options view is shown instead.
        if (YetiFacebook.IsLoggedIn)
        {
            this.UIManager.ShowUIView("Friends");
            this.UIManager.ShowUIView("FadeLayer");
        }
        else
        {            
            this.UIManager.ShowUIView("FacebookOptions");
        }
    }

    public void OnFreeRideButtonClicked()
    {
        // Needs no UI manager check, because the game manager handles the whole transition.
        this.DisableInputControls();
        GameManager.Instance.TransitionToFreeRide();
    }

    public void OnStoreButtonClicked()
    {
        if (this.UIManager == null)
        {
            return;
        }
        this.DisableInputControls();
        GameManager.Instance.CurrentGameState = GameManager.GameState.Store;
        this.UIManager.ShowUIView("Store");
        this.UIManager.HideUIView(this.Name, true);
        this.UIManager.HideUIView("Missions", true);
    }

    public void OnAchievementsButtonClicked()
    {
        if (this.UIManager == null)
        {
            return;
        }
        this.DisableInputControls();
        GameManager.Instance.CurrentGameState = GameManager.GameState.Achievements;
        this.UIManager.ShowUIView("Leaderboards");
        this.UIManager.HideUIView(this.Name, true);
        this.UIManager.HideUIView("Statistics", true);
        this.UIManager.HideUIView("Missions", true);
        this.UIManager.ShowUIView("FadeLayer");
    }

    public void SettingsPressed()
    {
        this.DisableInputControls();
        if (this.UIManager == null)
        {
            return;
        }
        this.UIManager.ShowUIView("Settings");
        this.UIManager.HideUIView(this.Name, true);
        this.UIManager.HideUIView("Statistics", true);
        this.UIManager.HideUIView("Missions", true);
    }

    public void OnFacebookButtonClicked()
    {
        this.DisableInputControls();

        if (this.UIManager == null)
        {
            return;
        }
        this.UIManager.ShowUIView("FacebookOptions");
        this.UIManager.HideUIView(this.Name, true);
        this.UIManager.HideUIView("Statistics", true);
        this.UIManager.HideUIView("Missions", true);
    }

    public void OnTwitterButtonClicked()
    {
        Application.OpenURL("http://www.twitter.com/fennorogame");
        // Analytics values are captured at click time, right after the external page is requested.
        var eventParams = new System.Collections.Generic.Dictionary<string, object>
        {
            {"rank", RankManager.CurrentRank},
            {"furtest_level", GameManager.Instance.Statistics.GetLevelNameOfFurtestCompletedLevel()},
            {"coins", GameManager.Instance.Inventory.AvailableCoins},
            {"rewinds", GameManager.Instance.Inventory.AvailableRewinds},
            {"gold_rewinds", GameManager.Instance.Inventory.TotalGoldRewinds}
        };
        Analytics.LogEvent("Twitter_Open", eventParams);
    }

    public void OnChallengesLoaded(ChallengeManager manager, ChallengesLoaded eventArgs)
    {
        if (eventArgs.Success)
        {
            // Counts only uncompleted challenges whose target is the current user; for example 3
            // such challenges show the dot labelled "3", and 0 hides it.
            int challengeCount = manager.UncompletedChallenges.Count(c => c.ChallengeTargetId == FacebookTF.Instance.CurrentUserId);
            if (challengeCount > 0)
            {
                this.ChallengeNotificationDot.SetActive(true);
                // Invariant culture keeps the count in plain digits whatever the device locale.
                this.ChallegeNotificationLabel.text = challengeCount.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                this.ChallengeNotificationDot.SetActive(false);
            }
        }
        else
        {
            // A failed load hides the badge rather than keeping an older count.
            this.ChallengeNotificationDot.SetActive(false);
        }
    }

    private void OnLoggedOutOfFacebook(FacebookTF facebook)
    {
        // Logging out hides the badge; it comes back only when a later challenge load reports
        // uncompleted challenges.
        this.ChallengeNotificationDot.SetActive(false);
    }
}
