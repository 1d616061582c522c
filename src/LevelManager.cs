/*
 * Runs one level from load to finish. Awake binds the scene's player, power-ups, coins and rewind
 * recorder to the GameManager and decides whether a multiplayer ghost is still loading. Update
 * then moves the level from Initializing to Ready or Playing. SetState handles pausing, resuming
 * with a slow-motion ramp, and finishing, where end bonuses are applied and the run is uploaded as
 * a ghost. Trick, power-up and coin events update the score, active power-up and coin count, and
 * snapshots of score and power-up let a rewind restore them while charging the player's rewind
 * allowance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Globalization;
using RalviTra.Library.Audio;
using RalviTra.Library.Databases;
using RalviTra.Library.Localization;
using RalviTra.Library.Social.Facebook;
using FennoRo;
using FennoRo.GamePlay;
using FennoRo.Network;
using Object = UnityEngine.Object;

/// <summary>
/// The <see cref="LevelManager"/> manages all game logic that is specific to a certain level.
/// </summary>
public class LevelManager : MonoBehaviour, IRewindable
{
    public const int FreeRewinds = 3;

	public enum State
	{
		/// <summary>
		/// The level is awaiting the first frame update before sending the <see cref="Ready"/> event
		/// </summary>
		Initializing = 0,
		/// <summary>
		/// .... ready
		/// </summary>
		Ready,
		/// <summary>
		/// We are playing yo!
		/// </summary>
		Playing,
		/// <summary>
		/// Pause mode.
		/// </summary>
		Paused,
        /// <summary>
        /// Pause mode with a modal view (like the select bonus)
        /// </summary>
        PausedWithModalView,
		/// <summary>
		/// The player has completed the level (trigger another set of events now)
		/// </summary>
		Finished,
        /// <summary>
        /// The level has finished (all animations etc have finished)
        /// </summary>
        LevelEnded
	}
    
    /// <summary>
    /// Signature shared by LevelStateChangedEvent subscribers; the arguments carry the old and new
    /// state of a transition.
    /// </summary>
    public delegate void LevelStateChangedEventHandler(LevelManager levelManager, LevelStateChangedEventArgs eventArgs);

    /// <summary>
    /// Raised from the LevelState setter only when the state really changes; OnDestroy clears all
    /// subscribers.
    /// </summary>
    public event LevelStateChangedEventHandler LevelStateChangedEvent;

    public delegate void PowerUpChangedEventHandler(LevelManager lvlManager, PowerUpChangedEventArgs eventArgs);

    /// <summary>
    /// Raised every time ActivePowerUp is assigned, including rewinds that restore a snapshot, even
    /// if the value is unchanged.
    /// </summary>
    public event PowerUpChangedEventHandler PowerUpChangedEvent;

    #region Constants
    /// <summary>
    /// Slow-motion time constant in real seconds; Slowmotion's ramp from time scale 0 to 1 takes
    /// roughly this long.
    /// </summary>
    private const float SlowmotionDuration = 1.7f;
    #endregion

    #region Unity Interface Variables
    /// <summary>
    /// The GameCamera script that handles the camera.
    /// </summary>
    public GameCamera GameCamera;
    /// <summary>
    /// Is set to true if the game is played in grayscale instead of a color setting.
    /// </summary>
    public bool Grayscale;
    /// <summary>
    /// The score that needs to be reached in order to get 2 stars in a level.
    /// </summary>
    public int Score2StarsTreshold = 1000;
    /// <summary>
    /// The score that needs to be reached in order to get 3 stars in a level.
    /// </summary>
    public int Score3StarsTreshold = 2000;
    #endregion

    #region Private Fields
    private bool _drawDebugInfo;
    private State _levelState = State.Initializing;
    private PowerUp _activePowerUp;
    /// <summary>
    /// Count of rewinds in this level paid from the per-level free allowance rather than the
    /// inventory.
    /// </summary>
    private int _timesFreeRewinded;
    /// <summary>
    /// Lets Update skip Ready and go straight to Playing.
    /// </summary>
    private bool _sceneStartedFromEditor;
    /// <summary>
    /// Coin count taken once in Awake; HasAllCoins compares against it while _coins shrinks as
    /// coins are picked up.
    /// </summary>
    private int _totalCoins;
    private readonly List<PowerUp> _powerUps = new List<PowerUp>();
    private readonly List<Coin> _coins = new List<Coin>();
    /// <summary>
    /// Equipment snapshot taken in Start, so gear changed during the run does not alter the
    /// uploaded ghost.
    /// </summary>
    private ArrayList _equipmentStartOfLevel;
    #endregion

    #region Public Properties

    public Transform Transform { get; private set; }

    /// <summary>
    /// Every state change goes through the private setter, so listeners hear each transition
    /// exactly once, with the old value captured first.
    /// </summary>
    public State LevelState
    {
        get { return _levelState; }
        private set
        {
            // A repeated assignment returns here, so no event fires for a non-change.
            if (LevelState == value)
                return;
            State old = LevelState;
            _levelState = value;
            OnLevelChangedEvent(new LevelStateChangedEventArgs(old, value));
        }
    }

    /// <summary>
    /// The score that the player has earned during the level
    /// </summary>
    public int Score { get; private set; }
    /// <summary>
    /// The number of coins the player has collected during the level
    /// </summary>
    public int CollectedCoins { get; private set; }
    /// <summary>
    /// Has the player picked up all coins in the level?
    /// </summary>
    public bool HasAllCoins
    {
        get
        {
            // Once the double-coins bonus has been paid, CollectedCoins has been doubled, so the
            // flag answers instead, with or without item 10.
            if (ReceivedDoubleCoinsBonus)
                return true;

            // Item 10 is the same item that makes CoinPickedUpEvent add two coins per pickup.
            if (GameManager.Instance.Inventory.HasItemEquiped(10))
            {
                // With item 10 equipped each coin counts as 2, so collected coins are halved
                // before comparing with the level's coin count.
                return CollectedCoins / 2 == _totalCoins;
            }
            else
                return CollectedCoins == _totalCoins;
        }
    }

    /// <summary>
    /// Has the player gotten additional score for pickup up all coins in a level?
    /// </summary>
    public bool ReceivedDoubleScoreBonus { get; private set; }
    /// <summary>
    /// Has the player gotten double coins for additional coins at end of level
    /// </summary>
    public bool ReceivedDoubleCoinsBonus { get; private set; }
    /// <summary>
    /// Did the player achieve a highscore for this level
    /// </summary>
    public bool AchievedHighScore { get; private set; }
    /// <summary>
    /// The time in seconds difference with the fastest time ever recorded an this level
    /// </summary>
    public float BestTimeDifference { get; private set; }
    /// <summary>
    /// Returns the number of stars the player has earned
    /// </summary>
    public int Stars
    {
        // Thresholds are inclusive: with the defaults, 2000 points gives 3 stars, 1999 gives 2,
        // and any score below 1000, even 0, still gives 1.
        get
        {
            if (Score >= Score3StarsTreshold)
                return 3;
            if (Score >= Score2StarsTreshold)
                return 2;
            return 1;
        }
    }

    /// <summary>
    /// Returns the PowerUp that is currently affecting the player (<see cref="Yeti"/>). Or null if none affect
    /// the Yeti at the moment.
    /// </summary>
    public PowerUp ActivePowerUp
    {
        get
        {
            return _activePowerUp;
        }
        private set
        {
            // The event is raised before the field changes, so a handler reading ActivePowerUp
            // still sees the old power-up; the arguments carry both.
            OnPowerUpChangedEvent(new PowerUpChangedEventArgs(_activePowerUp, value));
            _activePowerUp = value;
        }
    }

    /// <summary>
    /// Returns the PowerUps that can be picked up in this level 
    /// </summary>
    public List<PowerUp> PowerUps { get { return _powerUps; } }

    /// <summary>
    /// The <see cref="RecordData"/> manages the state of all <see cref="IRewindable"/>s in the scene
    /// </summary>
    public RecordData PlayerDataRecorder { get; private set; }

    /// <summary>
    /// Gets the player for this level.
    /// </summary>
    public YetiPlayer YetiPlayer { get; private set; }

    public bool LoggingEnabled { get; protected set; }

    public bool WillRecordContinuously { get; private set; }

    /// <summary>
    /// Because this returns 0, GoldRewindsLeft is 0 and RewindStarted charges every rewind to the
    /// inventory unless rewinds are unlimited.
    /// </summary>
    public int MaxFreeRewindsPerLevel
    {
        get { return 0; }
    }

    /// <summary>
    /// True when rewinds are unlimited, or when inventory rewinds plus free rewinds left are above
    /// zero; with no inventory no rewind is allowed.
    /// </summary>
    public bool CanRewind
    {
        get
        {
            if (GameManager.Instance.Inventory == null)
                return false;

            if (GameManager.Instance.Inventory.UnlimitedRewinds)
                return true;

            return GameManager.Instance.Inventory.AvailableRewinds + GoldRewindsLeft > 0;
        }
    }

    public int GoldRewindsLeft
    {
        get { return MaxFreeRewindsPerLevel - _timesFreeRewinded; }
    }

    /// <summary>
    /// Counted in RewindStarted; any value above zero cancels the double-score bonus at the end of
    /// the level.
    /// </summary>
    public int TimesRewinded { get; private set; }
    
    public int TimesCrashed { get; private set; }
    
    /// <summary>
    /// Grows only while Playing, by scaled delta time, so paused time adds nothing and slow-motion
    /// frames add less than real time.
    /// </summary>
    public float PlayTime { get; private set; }

    public List<Achievement> UnlockedAchievements;

    /// <summary>
    /// Update waits for this flag before moving from Initializing to Ready.
    /// </summary>
    public bool GhostLoaded { get; set; }

    #endregion

    #region Unity Interface Methods
    private void OnLevelChangedEvent(LevelStateChangedEventArgs eventArgs)
    {
        // The delegate is copied to a local first, so a subscriber removed between the null check
        // and the call cannot cause a null invocation.
        LevelStateChangedEventHandler handler = LevelStateChangedEvent;
        if (handler != null) handler(this, eventArgs);
    }

    private void OnPowerUpChangedEvent(PowerUpChangedEventArgs eventArgs)
    {
        PowerUpChangedEventHandler handler = PowerUpChangedEvent;
        if (handler != null) handler(this, eventArgs);
    }

    /// <summary>
    /// Unsubscribes from every event hooked in Awake and Start; the static Coin.PickedUpEvent would
    /// otherwise keep calling this destroyed manager.
    /// </summary>
    public void OnDestroy()
    {
        foreach (PowerUp powerUp in _powerUps)
        {
            powerUp.PickedUpEvent -= PowerUpPickedUp;
        }
		
        Coin.PickedUpEvent -= CoinPickedUpEvent;

		if (YetiPlayer != null) 
		{
			YetiPlayer.TrickManager.TrickSequenceEndedEvent -= TrickSequenceEndedEvent;
            YetiPlayer.CrashEvent -= OnPlayerCrashed;
		}

        LevelStateChangedEvent = null;
        PowerUpChangedEvent = null;
        YetiPlayer = null;
		
        _powerUps.Clear();
        _coins.Clear();
		PlayerDataRecorder.Dispose();

        NativeListener.BackgroundSwitchEvent -= AppChangedState;
	}

    /// <summary>
    /// Order matters: the player must be found before the power-ups and coins are gathered and
    /// before the recorder is built around it, and GameManager.LevelManager must be set before
    /// Start reads the recorder through it.
    /// </summary>
    public virtual void Awake()
    {
        WillRecordContinuously = false;
        LoggingEnabled = false;

        Transform = transform;
    
        // Game audio stays paused until SetState(State.Ready) unpauses the group.
        AudioManager.Instance.PauseGroup("game");
        
        GameManager.Instance.LevelManager = this;
        LevelState = State.Initializing;

        UnlockedAchievements = new List<Achievement>();

        YetiPlayer = FindObjectOfType(typeof(YetiPlayer)) as YetiPlayer;

		if (YetiPlayer == null)
        {
            Debug.LogError("Error in LevelManager: could not find the YetiPlayer in the level.", gameObject);
            // Without a player the rest of setup, including the recorder, is skipped.
            return;
        }
        
		GetAllPowerUps();
        GetAllCoins();
		
        PlayerDataRecorder = new RecordData(YetiPlayer, false);

        if (GameManager.Instance.IncomingChallenge != null)
        {
            NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_ChallengeAccept", null);
        }

        // GhostLoaded starts false and each branch decides when it turns true. An outgoing
        // challenge or no network route marks it loaded at once. A preloaded ghost file spawns the
        // ghost prefab. Otherwise a best-match request starts under an 8-second timeout.
        if (GameManager.Instance.OutgoingChallenge == null)
        {
            GhostLoaded = false;
            if (GameManager.Instance.GhostFile != null)
            {
                Instantiate(Resources.Load("Prefabs/Yeti/YetiGhost"));
            }
            else if (YetiFacebook.StillConnected() != YetiFacebook.ConnectionType.LostConnection && GameManager.Instance.Settings.MultiplayerActivated)
            {
                // Started by name so CallbackBestMatchGhost can stop it with
                // StopCoroutine("GhostTimeOut").
                StartCoroutine("GhostTimeOut");

                LevelInfo levelInfo = GameManager.Instance.Statistics.GetLevelInfo(GameManager.Instance.CurrentLevelName);
                bool response = GameManager.Instance.DatabaseConnection.GetBestGhostMatch(FacebookTF.Instance.CurrentUserId, FacebookTF.Instance.FriendIdsWithApp, GameManager.Instance.CurrentLevelName, levelInfo.HighScore, levelInfo.BestTime, CallbackBestMatchGhost);
                // A false return means the request was not sent, so the level stops waiting for a
                // ghost.
                if (!response)
                {
                    GhostLoaded = true;
                }
            }
            else
            {
                GhostLoaded = true;
            }
        }
        else
        {
            GhostLoaded = true;
        }

		PreCacheObjects();
        NetworkManager.Instance.LeaderboardManager.UpdateLeaderboard(GameManager.Instance.CurrentLevelName);
        NativeListener.BackgroundSwitchEvent += AppChangedState;

        // Runs in the background until the level end view exists.
        StartCoroutine(UpdateLocalScore());
    }

    /// <summary>
    /// After 8 seconds of scaled time, reports failure so the level stops waiting for the ghost
    /// server.
    /// </summary>
    public IEnumerator GhostTimeOut()
    {
        yield return new WaitForSeconds(8f);
        CallbackBestMatchGhost(false, null);
    }

    /// <summary>
    /// Serves both the server reply and the timeout. The first call to arrive sets GhostLoaded or
    /// spawns the ghost. Any later call finds GhostLoaded true and returns.
    /// </summary>
    private void CallbackBestMatchGhost(bool success, object list, params object[] values)
    {
        StopCoroutine("GhostTimeOut");

        if (!success || GhostLoaded)
        {
            GhostLoaded = true;
            return;
        }

        // The reply is read as a Hashtable; a reply that does not parse into a ghost file ends the
        // wait without a ghost.
        GhostFile ghostFile = GhostFile.Create(list as Hashtable);
        
        if (ghostFile == null)
        {
            GhostLoaded = true;
            return;
        }

        GameManager.Instance.GhostFile = ghostFile;
        // This path leaves GhostLoaded false, so the Initializing state keeps waiting after the
        // ghost is spawned.
        Instantiate(Resources.Load("Prefabs/Yeti/YetiGhost"));
    }
    
    /// <summary>
    /// Registers the manager with the recorder so Score and ActivePowerUp are part of every
    /// snapshot, freezes the player until gameplay starts, and places it at the start checkpoint.
    /// </summary>
    public virtual void Start()
    {
        GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(this);
		
        YetiPlayer.StopPhysics();

        YetiPlayer.CrashEvent += OnPlayerCrashed;
        YetiPlayer.TrickManager.TrickSequenceEndedEvent += TrickSequenceEndedEvent;
		
        ProcessCheckpoints();
        NetworkManager.Instance.AchievementManager.AchievementUnlockedEvent += OnAchievementUnlocked;
        _equipmentStartOfLevel = GameManager.Instance.Inventory.GetEquipmentForGhost();
    }

    /// <summary>
    /// Start checkpoints reset the player to their position and rotation. End checkpoints are
    /// hooked so that reaching one finishes the level. A FreeRideManager instance skips both.
    /// </summary>
    private void ProcessCheckpoints()
    {
        if (this is FreeRideManager)
        {
            return;
        }

        var checkpoints = FindObjectsOfType(typeof(Checkpoint)) as Checkpoint[];

        if (checkpoints == null || checkpoints.Length == 0)
        {
            Debug.LogWarning("LevelManager: No start and end found in this level.", gameObject);
            return;
        }

        foreach (Checkpoint checkpoint in checkpoints)
        {
            switch (checkpoint.Type)
            {
                case Checkpoint.CheckpointType.End:
                    checkpoint.CheckPointTriggeredEvent += CheckpointTriggered;  
                    break;
                
                case Checkpoint.CheckpointType.Start:
                    YetiPlayer.Reset(checkpoint.transform.position, checkpoint.transform.rotation);
                    break;
            }
        }
    }

    private void GetAllCoins()
    {
        // Gathers the coins placed in the scene; a level without coins never subscribes to the
        // static pickup event and keeps _totalCoins at 0.
        var coins = FindObjectsOfType(typeof(Coin)) as Coin[];

        if (coins == null || coins.Length == 0)
        {
            return;
        }

        foreach (Coin coin in coins)
        {
            _coins.Add(coin);
        }

        Coin.PickedUpEvent += CoinPickedUpEvent;
        _totalCoins = _coins.Count;
    }

    /// <summary>
    /// Each power-up in the scene is kept in _powerUps and hooked to PowerUpPickedUp; OnDestroy
    /// unhooks the same list.
    /// </summary>
    private void GetAllPowerUps()
    {
        var powerups = FindObjectsOfType(typeof(PowerUp)) as PowerUp[];

        if (powerups == null || powerups.Length == 0)
            return;
        
        foreach (PowerUp powerup in powerups)
        {
            _powerUps.Add(powerup);
            powerup.PickedUpEvent += PowerUpPickedUp;
        }
    }

    private void PreCacheObjects()
    {
        foreach (PowerUp powerup in _powerUps)
        {
            powerup.PreCache();
        }
    }
        
    /// <summary>
    /// Polls once per frame until GameManager has a LevelEndView, because both leaderboard
    /// callbacks forward their results to it.
    /// </summary>
    private IEnumerator UpdateLocalScore()
    {
        while(GameManager.Instance.LevelEndView == null)
        {
            yield return null;
        }

        FacebookLeaderboards.GetFriendsLeaderboard(GameManager.Instance.CurrentLevelName, LeaderboardLoaded);
        FacebookLeaderboards.GetWorldLeaderboard(GameManager.Instance.CurrentLevelName, WorldLeaderboardLoaded);
    }

    private void WorldLeaderboardLoaded(bool success, ILeaderboard fbLeaderboard, params object[] values)
    {
        GameManager.Instance.LevelEndView.FacebookWorldLeaderboardReceivedCallback(success, fbLeaderboard);
    }

    /// <summary>
    /// Stores the best known high score and its stars in the level's statistics. Example:
    /// thresholds 1000 and 2000, a Facebook entry of 1500 and a local entry of 900 give a high
    /// score of 1500 and 2 stars. Unlike Stars, a high score of 0 gives 0 stars.
    /// </summary>
    private void LeaderboardLoaded(bool success, ILeaderboard fbLeaderboard, params object[] values)
    {
        GameManager.Instance.LevelEndView.FacebookFriendLeaderboardReceivedCallback(success, fbLeaderboard);

        string levelId = GameManager.Instance.CurrentLevelName;
        LevelInfo levelInfo = GameManager.Instance.Statistics.GetLevelInfo(levelId);
        // Returns only after the friend leaderboard has been forwarded to the end view.
        if (levelInfo == null)
        {
            return;
        }
        
        int localScore = 0;

        if (NetworkManager.Instance.SocialCenter.LocalUser != null)
        {
            ILeaderboard localLeaderboard = NetworkManager.Instance.LeaderboardManager.GetLeaderBoard(levelId);

            if (localLeaderboard != null)
            {
                // Finds the local player's own entry on the platform leaderboard for this level;
                // without a signed-in user, localScore stays 0.
                IScore entry = localLeaderboard.Scores.FirstOrDefault(s => s.User.UserId == NetworkManager.Instance.SocialCenter.LocalUser.UserId);

                if (entry != null)
                {
                    localScore = entry.ScoreValue;
                }
            }
        }

        int leaderboardHighScore = 0;

        if (success && fbLeaderboard != null)
        {
            // Matches on the Facebook user id converted to text with the invariant culture,
            // because leaderboard user ids are strings.
            IScore userScore = fbLeaderboard.Scores.FirstOrDefault(s => s.User.UserId == FacebookTF.Instance.CurrentUserId.ToString(CultureInfo.InvariantCulture));

            if (userScore != null)
            {
                leaderboardHighScore = userScore.ScoreValue;
            }
        }

        int highScore = Mathf.Max(leaderboardHighScore, localScore);
        
        int stars = 0;
        
        if (highScore >= Score3StarsTreshold)
        {
            stars = 3;
        }
        else if (highScore >= Score2StarsTreshold)
        {
            stars = 2;
        }
        else if (highScore > 0)
        {
            stars = 1;
        }

        levelInfo.SetHighscore(highScore, stars);
    }
	
    public void OnGUI()
    {
    }

    /// <summary>
    /// Normal play enables physics, controls and recording, resets PlayTime and may show the
    /// challenge popup. Ghost-preview mode instead points the camera at the ghost, moves the player
    /// 5000 units along z out of view, hides the coins and waits for a click. PreviewFadeDone calls
    /// this method again once the preview flag is cleared.
    /// </summary>
    public void StartGameplay()
    {
        // Time scale is reset here, so gameplay starts at full speed whatever state came before.
        Time.timeScale = 1f;

        if(!GameManager.Instance.ShowGhostPreview)
        {
            YetiPlayer.EnablePhysics();
		    YetiPlayer.YetiInput.EnableControllInput();
		    PlayerDataRecorder.StartRecordData();
            PlayTime = 0;

            StartCoroutine(ChallengePopUp());
        }
        else
        {
            GameCamera.Target = FindObjectOfType<YetiGhost>().Transform;
            GameCamera.EnableRewindEffect();
            GameCamera.SetStatic(new Vector3(0, 0, 7));
            YetiPlayer.TrickManager.IsEnabled = false;
            YetiPlayer.YetiInput.IsEnabled = false;
            YetiPlayer.YetiInput.DisableControllInput();
            YetiPlayer.Transform.Translate(0, 0, 5000);

            foreach (Coin coin in _coins)
            {
                coin.gameObject.SetActive(false);
            }
            
            StartCoroutine(PreviewCheck());
        }
    }

    /// <summary>
    /// Waits until the end of the frame, then, if the player sent a challenge, shows the time or
    /// score challenge popup with the target's first name. Input is frozen and the level enters
    /// PausedWithModalView, which stops time.
    /// </summary>
    private IEnumerator ChallengePopUp()
    {
        yield return new WaitForEndOfFrame();

        IChallenge challenge = GameManager.Instance.OutgoingChallenge;

        if(challenge != null)
        {
            string challengedName = FacebookTF.Instance.GetUser(challenge.ChallengeTargetId).FirstName;

            if(challenge is TimeChallenge)
            {
                GameManager.Instance.TutorialPopupView.SetText(Localization.Instance.GetLocalizedString("challenge_set_time", challengedName));
                GameManager.Instance.TutorialPopupView.SetImage(Resources.Load<Texture2D>("UI/TimeAttack"));
            }
            else if(challenge is ScoreChallenge)
            {
                GameManager.Instance.TutorialPopupView.SetText(Localization.Instance.GetLocalizedString("challenge_set_score", challengedName));
                GameManager.Instance.TutorialPopupView.SetImage(Resources.Load<Texture2D>("UI/BeatTheScore"));
            }

            GameManager.Instance.LevelManager.YetiPlayer.YetiInput.FreezeControllerSystem();
            GameManager.Instance.QueueModalDialog("TutorialPopup");
            SetState(State.PausedWithModalView);
        }
    }

    /// <summary>
    /// The first one-second wait keeps the click that started the level from ending the preview at
    /// once. After that, each mouse release while the preview flag is set starts a transition.
    /// </summary>
    private IEnumerator PreviewCheck()
    {
        yield return new WaitForSeconds(1f);
		
        while(GameManager.Instance.ShowGhostPreview)
        {
            if(Input.GetMouseButtonUp(0))
            {
                GameManager.Instance.TransitionManager.StartTransition(PreviewFadeDone);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Runs only when the transition reports finished as false. It clears the preview flag and
    /// undoes every step of the preview branch of StartGameplay, moving the player back by the same
    /// 5000 units. It then calls StartGameplay, which now takes the normal-play branch.
    /// </summary>
    public void PreviewFadeDone(bool finished, params object[] values)
    {
        if(!finished) {
            GameManager.Instance.ShowGhostPreview = false;
            YetiPlayer.Transform.Translate(0, 0, -5000);
            GameCamera.Target = YetiPlayer.Transform;
            GameCamera.DisableRewindEffect();
            GameCamera.DisableStatic();
            YetiPlayer.TrickManager.IsEnabled = true;
            YetiPlayer.YetiInput.IsEnabled = true;
            FindObjectOfType<YetiGhost>().ResetRecorder();
            GameManager.Instance.TransitionManager.ContinueTransition();
			
            foreach (Coin coin in _coins)
            {
                coin.gameObject.SetActive(true);
            }
            
            StartGameplay();
            GameManager.Instance.ForceUIUpdate();
        }
    }

	/// <summary>
	/// Immediately stops the level handling
	/// </summary>
	/// <param name="startNextLevel"></param>
	public void EndLevel(bool startNextLevel = true)
	{
        AudioManager.Instance.StopGroup("game");
        AudioManager.Instance.StopGroup("game_end");
        // Detaches the menu camera from its parent, so it is not taken down with objects of this
        // level.
        GameManager.Instance.MainMenuCamera.Transform.parent = null;
        SetState(State.LevelEnded);
        // With false, only audio, camera and state change; recording continues and no scene loads.
        if(startNextLevel)
	    {
            PlayerDataRecorder.StopRecordData();
            GameManager.Instance.CurrentGameState = GameManager.GameState.StoryMode;
            
            if (GameManager.Instance.IsLastLevel)
            {
                // After the last level, story mode goes to cutscene 3 rather than loading another
                // level.
                GameManager.Instance.TransitionToCutscene(3);
            }
            else
            {
                GameManager.Instance.LoadNextLevel();
            }
	    }
	}

	public virtual void Update()
	{
        // Pause logic
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            SetState(State.Paused);
        }
		
        switch (LevelState)
        {
            case State.Initializing:
                // Initializing does not end until the scene was started from the editor or the
                // ghost search is resolved.
                if(_sceneStartedFromEditor)
                {
                    SetState(State.Playing);
                }
                else if(GhostLoaded)
                {
                    SetState(State.Ready);
                }	
                break;
            case State.Playing:
                if(!GameManager.Instance.ShowGhostPreview)
                {
                    PlayTime += Time.deltaTime;
                }
                break;
        }

        // The recorder is not updated during the ghost preview, so nothing is recorded or replayed
        // while the player is moved away.
        if(!GameManager.Instance.ShowGhostPreview)
        {
            PlayerDataRecorder.Update();
        }
	}
    
    private void CheckDebugKeys()
    {
        // Debug Toggle Info Display
        if(Input.GetKeyDown(KeyCode.D))
		{
			_drawDebugInfo = !_drawDebugInfo;
		}
    }

    /// <summary>
    /// Returns false only when a pause is requested outside Playing; every other request, including
    /// a repeat of the current state, returns true.
    /// </summary>
    public bool SetState(State newState)
    {
        if (newState == LevelState)
            return true;

        // Time scale goes back to 1 when leaving either pause state for anything but Paused, or
        // when finishing; later cases may set it again.
        if (((LevelState == State.Paused || LevelState == State.PausedWithModalView) && newState != State.Paused) || newState == State.Finished)
        {
            Time.timeScale = 1f;
        }

        switch (newState)
        {
            case State.Paused:
                if (LevelState != State.Playing)
                    return false;
                LevelState = State.Paused;
                AudioManager.Instance.PauseGroup("game");
                Time.timeScale = 0;
                YetiPlayer.YetiInput.DisableControllInput();
                return true;
            // Unlike Paused, this is accepted from any state, since the challenge popup can open
            // before play begins.
            case State.PausedWithModalView:
                LevelState = State.PausedWithModalView;
                AudioManager.Instance.PauseGroup("game");
                Time.timeScale = 0;
                YetiPlayer.YetiInput.DisableControllInput();
                return true;
            case State.Ready:    
   		  LevelState = State.Ready;
                AudioManager.Instance.UnpauseGroup("game");
                return true;
            case State.Playing:
                // Starting from Ready or Initializing begins a fresh run with a new Everyplay
                // recording, stopping one still running, and calls StartGameplay. The code then
                // falls through to the assignment below.
                if (LevelState == State.Ready || LevelState == State.Initializing)
                {
                    LevelState = State.Playing;
                    if (Everyplay.IsRecording())
                    {
                        Debug.LogWarning("WARNING: Everyplay was already recording. Stopping the previous recording and starting a new one.");
                        EveryplayOverlay.StopRecording();
                    }
                    EveryplayOverlay.StartRecording();
                    StartGameplay();
                }
                else if(LevelState == State.Paused || LevelState == State.PausedWithModalView)
                {
                    LevelState = State.Playing;
                    AudioManager.Instance.UnpauseGroup("game");
                    // Slowmotion(true) sets the time scale back to 0 and ramps it up, leaving the
                    // music pitch untouched.
                    StartCoroutine(Slowmotion(true));
                    // A player who is crashing keeps controls disabled after the pause ends.
                    if(!YetiPlayer.IsCrashing) YetiPlayer.YetiInput.EnableControllInput();
                    return true;
                }
                LevelState = newState;
                return true;
            case State.Finished:
                AudioManager.Instance.PauseGroup("game");
                YetiPlayer.StopSnowboardSounds();
                YetiPlayer.TrickManager.EndSequence(true);
                YetiPlayer.YetiInput.DisableControllInput();
                // Bonuses are applied before the state changes, so Finished listeners already see
                // the doubled score and coins.
                CheckLevelEndBonuses();
                LevelState = State.Finished;
                StartCoroutine(EndProcedure());
                return true;
            default:
                LevelState = newState;
                return true;
        }
    }

    /// <summary>
    /// Adds the collected coins to the inventory. Collecting every coin pays them a second time and
    /// doubles CollectedCoins. Example: 20 coins with item 10 equipped gives CollectedCoins 40, so
    /// the inventory gains 40 twice and CollectedCoins becomes 80. A run without rewinds doubles
    /// the score.
    /// </summary>
    private void CheckLevelEndBonuses()
    {
        GameManager.Instance.Inventory.AvailableCoins += CollectedCoins;

        if (HasAllCoins)
        {
            GameManager.Instance.Inventory.AvailableCoins += CollectedCoins;
            CollectedCoins *= 2;
            ReceivedDoubleCoinsBonus = true;
        }

        if (TimesRewinded == 0)
        {
            Score *= 2;
            ReceivedDoubleScoreBonus = true;
        }
        LevelInfo info = GameManager.Instance.Statistics.GetLevelInfo(GameManager.Instance.CurrentLevelName);
        // Uses the already doubled score, and gives no high-score flag while the stored high score
        // is 0, as on a first completion.
        AchievedHighScore = Score > info.HighScore && info.HighScore != 0;
        // Negative when faster than the record: a 52.3-second run against a 55-second best gives
        // -2.7.
        BestTimeDifference = PlayTime - info.BestTime;
    }

    private void CheckpointTriggered(Checkpoint checkpoint, CheckpointTriggeredEventArgs eventArgs)
    {
        if (checkpoint.Type != Checkpoint.CheckpointType.End)
            return;

        // Unhooked first, so crossing the end line again cannot finish the level a second time.
        checkpoint.CheckPointTriggeredEvent -= CheckpointTriggered;
        AudioManager.Instance.Play2DSoundFx("game_end", "victory", false, true);
        SetState(State.Finished);
        GameCamera.MoveTowardsEndPoint(checkpoint.transform.position);
    }

    #region EventHandlers

    private void TrickSequenceEndedEvent(TrickManager trickManager, TrickInfoEventArgs trickInfoEventArgs)
    {
        if (!trickInfoEventArgs.Success)
            return;

        // The snapshot is taken before the points are added, so rewinding past this trick restores
        // the score it had before.
        PlayerDataRecorder.TakeSnapshot(this);
        Score += trickManager.SequenceScore;
        LoggingEnabled = true;
    }
	
    private void PowerUpPickedUp(PowerUp powerUp, PickedUpEventArgs eventArgs)
    {
        // The snapshot taken before the assignment keeps the previous power-up, so a rewind drops
        // the one picked up here.
        PlayerDataRecorder.TakeSnapshot(this);
        ActivePowerUp = powerUp;
        LoggingEnabled = true;
    }

    private void CoinPickedUpEvent(Coin coin, PickedUpEventArgs eventArgs)
    {
        // A coin not in _coins is ignored, so a second pickup event for the same coin counts once.
        if (!_coins.Remove(coin))
            return;

        int coinsGained = 1;
        if(GameManager.Instance.Inventory.HasItemEquiped(10))
        {
            coinsGained++;
        }
        CollectedCoins += coinsGained;
    }

    private void OnPlayerCrashed(Yeti yeti, CrashEventArgs eventArgs)
    {
        ++TimesCrashed;
        YetiPlayer.YetiInput.DisableControllInput();
    }

    private void OnAchievementUnlocked(AchievementManager achievementManager, AchievementArgs args)
    {
        UnlockedAchievements.Add(args.Achievement as Achievement);
    }

    #endregion

    /// <summary>
    /// Ramps Time.timeScale from 0 back to 1 using real time, since scaled time does not advance at
    /// scale 0. After a rewind (afterPause false) the music restarts at pitch 0 and reaches full
    /// pitch when the time scale is halfway. A rewind during the ramp restores full speed at once.
    /// </summary>
    private IEnumerator Slowmotion(bool afterPause)
    {
        Time.timeScale = 0f;
        AudioSource audioSource = GameManager.Instance.CurrentGameMusicAudioSource;
        if(!afterPause && audioSource != null)
        {
            audioSource.Play();
            audioSource.pitch = 0f;
        }

        float time = Time.realtimeSinceStartup;
        float timeScale = 0f;
        while (timeScale < 1f)
        {
            float delta = Time.realtimeSinceStartup - time;
            // un-decelerate time every frame
            timeScale += 1f - Mathf.Exp(delta * -1f / SlowmotionDuration);
            if (timeScale > 1f)
            {
                timeScale = 1f;
            }

            // The time scale is only written while Playing, so a pause during the ramp keeps its 0
            // while the loop keeps counting.
            if (LevelState == State.Playing)
            {
                if (PlayerDataRecorder.State == RecordData.RecordState.Rewinding)
                {
                    Time.timeScale = 1f;
                    if(!afterPause && audioSource != null)
                    {
                        audioSource.pitch = 1f;
                    }
                    yield break;
                }
                Time.timeScale = timeScale;
            }
            if(!afterPause && audioSource != null)
            {
                audioSource.pitch = Mathf.Min(timeScale*2, 1f);
            }
            time = Time.realtimeSinceStartup;
            yield return null;
        }
    }

    /// <summary>
    /// Waits 1.5 scaled seconds for the finish to play out, then stops physics and recording. The
    /// run is uploaded as a multiplayer ghost only when multiplayer is on and the player is logged
    /// into Facebook.
    /// </summary>
    private IEnumerator EndProcedure()
    {
        yield return new WaitForSeconds(1.5f);

        YetiPlayer.StopPhysics();

		PlayerDataRecorder.StopRecordData();
		
        if(!GameManager.Instance.Settings.MultiplayerActivated)
            yield break;
        if (!YetiFacebook.IsLoggedIn)
            yield break;

        // The upload coroutine is started on CoroutineStarter.Instance rather than on this
        // component.
        CoroutineStarter.Instance.StartCoroutine(GameManager.Instance.DatabaseConnection.UpdateMultiplayerGhost(FacebookTF.Instance.CurrentUserId, GameManager.Instance.CurrentLevelName, Score, PlayTime, GetGhostData(), null));
    }

    #endregion

    #region IRewindable methods

    /// <summary>
    /// Called by the recorder. Score must stay at index 0 and ActivePowerUp at index 1, as
    /// SetSnapshot reads them. LoggingEnabled stays false until the next trick or power-up event
    /// sets it.
    /// </summary>
    public virtual ObjectSnapshot TakeSnapshot()
    {
        LoggingEnabled = false;
        return new ObjectSnapshot(2) { Extra = { Score, ActivePowerUp } };
    }

    public virtual void SetSnapshot(ObjectSnapshot snapshot)
    {
        if (snapshot.Extra != null)
        {
            // Restoring the power-up goes through the ActivePowerUp setter, so PowerUpChangedEvent
            // fires on every restore.
            Score = (int) snapshot.Extra[0];
            ActivePowerUp = snapshot.Extra[1] as PowerUp;
        }
    }

    /// <summary>
    /// Pauses the music and counts the rewind, which cancels the double-score bonus. Unless rewinds
    /// are unlimited, the rewind is paid from the free allowance while any is left, and otherwise
    /// from the inventory's AvailableRewinds.
    /// </summary>
    public void RewindStarted()
    {
        if(GameManager.Instance.CurrentGameMusicAudioSource != null)
        {
            GameManager.Instance.CurrentGameMusicAudioSource.Pause();
        }

        TimesRewinded++;

        if (GameManager.Instance.Inventory.UnlimitedRewinds)
            return;
		
        if(_timesFreeRewinded < MaxFreeRewindsPerLevel)
        {
            _timesFreeRewinded++;
        }
        else
        {
			GameManager.Instance.Inventory.AvailableRewinds--;
        }
    }

    public void RewindEnded()
    {
        NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_Rewind", null);
        // Slowmotion(false) also restarts the paused music and ramps its pitch with the time
        // scale.
        StartCoroutine(Slowmotion(false));
    }

    #endregion

    /// <summary>
    /// Pairs the equipment captured in Start with the recorder's ghost data under the keys
    /// "equipment" and "ghost_data".
    /// </summary>
    public Hashtable GetGhostData()
    {
        return new Hashtable
                {
                    { "equipment", _equipmentStartOfLevel },
                    { "ghost_data", PlayerDataRecorder.SaveGhostData() }
                };
    }

    /// <summary>
    /// When the app goes to the background during active play, the level pauses. It does not pause
    /// while the player is crashing, and it does nothing when the app returns to the front.
    /// </summary>
    void AppChangedState(BackgroundSwitchArgs eventArgs)
    {
        if (eventArgs.Front)
            return;

        if (LevelState != State.Playing)
        {
            return;
        }

        if (YetiPlayer.IsCrashing)
            return;
		
        SetState(State.Paused);
    }
}
