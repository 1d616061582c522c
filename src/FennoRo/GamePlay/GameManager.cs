/*
 * Runs the game's top-level flow as one shared instance: start-up, the main menu, story levels,
 * chapter cutscenes, free ride and friend challenges. Initialize sets up services, the scene agent
 * and the camera, then finishes loading in a coroutine. Each change of screen calls
 * TransitionManager.StartTransition with a callback, and that callback does its work only when
 * called with finished set to false. Levels and cutscenes load as additive scenes. When their
 * LevelManager or CutsceneManager is assigned here, state-change handlers take over: they build
 * the level UI, record results, run challenge logic and refresh which UI views are visible.
 * CurrentChapter, CurrentLevel, the challenge fields and GhostData are shared by all these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using RalviTra.Library.Audio;
using RalviTra.Library.Databases;
using RalviTra.Library.Localization;
using RalviTra.Library.Net;
using RalviTra.Library.Utilities;
using UnityEngine;
using FennoRo.Network;
using Object = UnityEngine.Object;

namespace FennoRo.GamePlay
{
    /// <summary>
    /// This set the level types you can load
    /// Based on this information the corresponding manager for this state will be loaded.
    /// </summary>

    public sealed class GameManager
    {
        /// <summary>
        /// Values of CurrentGameState. Changing it ends the analytics timed event of the old state
        /// and starts one for the new state. FreeRide and Missions have no timed event of their
        /// own.
        /// </summary>
        public enum GameState
        {
            MainMenu,
            StoryMode,
            FreeRide,
            Challenge,
            Store,
            Achievements,
            Missions,
        };

        /// <summary>
        /// Every handler type passes this GameManager as the sender. LoadedEvent is raised just
        /// before the matching level-specific or cutscene-specific event.
        /// </summary>
        public delegate void CutsceneLoadedEventHandler(GameManager gameManager, CutsceneLoadedEventArgs eventArgs);

        public delegate void LevelLoadedEventHandler(GameManager gameManager, LevelLoadedEventArgs eventArgs);

        public delegate void LoadedEventHandler(GameManager gameManager, LoadedEventArgs eventArgs);

        public delegate void NotificationReceivedDelegate(GameManager sender, NotificationReceivedArgs eventArgs);

        /// <summary>
        /// Width cap in pixels that LoadContent applies to screens wider than this.
        /// </summary>
        private const int MaxAndroidResolution = 1280;

        /// <summary>
        /// Entry i is the level count of chapter i + 1. Chapters and levels are numbered from 1, so
        /// lookups use chapterIndex - 1. For example, chapter 2 has LevelsPerChapter[1] = 10
        /// levels, numbered 1 to 10. The array length, 3, is the number of chapters.
        /// </summary>
        public static readonly int[] LevelsPerChapter = new[]
                                                        {
                                                            15, // Chapter 1
                                                            10, // Chapter 2
                                                            1 // Chapter 3
                                                        };

        /// <summary>
        /// Created eagerly, and the constructor is private, so this is the only instance.
        /// TransitionManager stays null until Initialize runs, so Update, OnGUI and every
        /// transition need Initialize first.
        /// </summary>
        public static readonly GameManager Instance = new GameManager();

        /// <summary>
        /// Starts at MainMenu, the enum's zero value. Because of this, the first assignment of
        /// MainMenu through CurrentGameState is a no-op and sends no analytics.
        /// </summary>
        private GameState _currentGameState;
        /// <summary>
        /// Found in the scene or created in SetupSceneAgent. Its GameObject carries the
        /// localization loader, memory manager, thumbnail cache and native listener components.
        /// </summary>
        private GameManagerAgent _sceneAgent;

        private FacebookThumbnailCache _facebookThumbnailCache;

        private LevelManager _levelManager;
        private CutsceneManager _cutsceneManager;

        /// <summary>
        /// Each UI manager comes from a prefab and is null while its UI is absent.
        /// IsLoadingScreenActive tests _loadingUI for null.
        /// </summary>
        private UIManager _menuUI;
        private UIManager _levelUI;
        private UIManager _loadingUI;

        /// <summary>
        /// False until ShowLogoAtEndOfFrame runs, so the first ShowStartMenu shows the logo instead
        /// of the requested view.
        /// </summary>
        private bool _logoShown;

        private AudioSource _menuMusic;
        /// <summary>
        /// Cleared when LoadMainMenu creates a new menu UI and set by ShowStartMenu, so menu music
        /// is started only once per menu UI.
        /// </summary>
        private bool _musicPlaying;

        /// <summary>
        /// Filled by CreateLevelUI from the level UI prefab and set back to null by DestroyLevelUI.
        /// CreateLevelUI fills only three of these four fields.
        /// </summary>
        public WheelControllerView WheelControllerView;
        public TutorialPopupView TutorialPopupView;
        public StoreItemsView StoreItemsView;
        public LevelEndView LevelEndView;
        /// <summary>
        /// Set by QueueModalDialog and read once at the end of UpdateLevelUIVisibility, which
        /// clears it. A run that exits early leaves it in place for the next run.
        /// </summary>
        private string _queuedModalDialogName;

        /// <summary>
        /// Only sets the minimal state here. GhostData exists from the start so that challenge code
        /// can add to it or clear it without a null check. Everything else is created in
        /// Initialize.
        /// </summary>
        private GameManager()
        {
            IsInitialized = false;

            _levelManager = null;
            TransitionManager = null;

            GhostData = new List<Hashtable>();
        }

        /// <summary>
        /// Raised from coroutines at the end of the frame in which the level or cutscene manager
        /// reports Ready.
        /// </summary>
        public event LevelLoadedEventHandler LevelLoadedEvent;
        public event CutsceneLoadedEventHandler CutsceneLoadedEvent;
        public event LoadedEventHandler LoadedEvent;
        public event NotificationReceivedDelegate NotificationReceivedEvent;

        public GameObject SplashUI { get; set; }

        /// <summary>
        /// Assigning the current value does nothing, so analytics events are not duplicated. Any
        /// other value starts SendFlurryGameStateEvents through CoroutineStarter with the old and
        /// new states.
        /// </summary>
        public GameState CurrentGameState
        {
            get { return _currentGameState; }
            set
            {
                if (value == _currentGameState) return;
                var oldState = _currentGameState;
                _currentGameState = value;
                CoroutineStarter.Instance.StartCoroutine(SendFlurryGameStateEvents(oldState, _currentGameState));
            }
        }

        /// <summary>
        /// Ends the timed analytics event of the state being left, waits, then starts the event of
        /// the new state with a snapshot of player progress. Each state change runs its own copy of
        /// this coroutine, so two changes within the wait overlap. States without a case are
        /// skipped on both sides.
        /// </summary>
        private IEnumerator SendFlurryGameStateEvents(GameState previousGameState, GameState currentGameState)
        {
            //Flurry stopping events for previous states
            Dictionary<string, object> args = new Dictionary<string, object>();
            switch (previousGameState)
            {
                case GameState.StoryMode:
                    Analytics.EndTimedEvent("Story_Mode", args);
                    break;
                case GameState.Challenge:
                    Analytics.EndTimedEvent("Friends", args);
                    break;
                case GameState.Store:
                    // The purchase flags are reported and then reset, so each Store event covers
                    // only purchases made during that visit.
                    args.Add("made_purchase", HasBoughtItem);
                    args.Add("made_iap", HasBoughtIAP);
                    Analytics.EndTimedEvent("Store", args);
                    HasBoughtItem = false;
                    HasBoughtIAP = false;
                    break;
                case GameState.Achievements:
                    Analytics.EndTimedEvent("Achievements", args);
                    break;
                case GameState.MainMenu:
                    Analytics.EndTimedEvent("Main_Menu", args);
                    break;
            }

            //Give a delay in between end event and new event. Used to properly track time
            yield return new WaitForSeconds(1.2f);

            // Built after the delay, so rank, coins and rewinds are read when the new event starts
            // rather than when the state changed.
            args = new Dictionary<string, object>
                   {
                       {"rank", RankManager.CurrentRank},
                       {"furtest_level", Statistics.GetLevelNameOfFurtestCompletedLevel()},
                       {"coins", Inventory.AvailableCoins},
                       {"rewinds", Inventory.AvailableRewinds},
                       {"gold_rewinds", Inventory.TotalGoldRewinds}
                   };

            switch (currentGameState)
            {
                case GameState.StoryMode:
                    Analytics.StartTimedEvent("Story_Mode", args);
                    break;
                case GameState.Challenge:
                    Analytics.StartTimedEvent("Friends", args);
                    break;
                case GameState.Store:
                    Analytics.StartTimedEvent("Store", args);
                    break;
                case GameState.Achievements:
                    Analytics.StartTimedEvent("Achievements", args);
                    break;
                case GameState.MainMenu:
                    Analytics.StartTimedEvent("Main_Menu", args);
                    break;
            }
        }

        /// <summary>
        /// Set at the start of Initialize, so a second call to Initialize returns at once.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Swapping managers moves the state-change subscription. The old manager is unsubscribed
        /// and unloaded through UnloadLevel, which ends it, destroys its GameObject and clears
        /// _levelManager, before the new one is stored and subscribed. Assigning the same reference
        /// does nothing; assigning null only unloads.
        /// </summary>
        public LevelManager LevelManager
        {
            get { return _levelManager; }
            set
            {
                if (LevelManager == value) return;

                if (LevelManager != null)
                {
                    _levelManager.LevelStateChangedEvent -= OnLevelStateChanged;
                    UnloadLevel();
                }

                _levelManager = value;

                if (value != null)
                {
                    _levelManager.LevelStateChangedEvent += OnLevelStateChanged;
                }
            }
        }

        /// <summary>
        /// Works the same way as LevelManager. UnloadCutscene also resets CurrentChapter to 0 as it
        /// removes the old cutscene.
        /// </summary>
        public CutsceneManager CutsceneManager
        {
            get { return _cutsceneManager; }
            set
            {
                if (CutsceneManager == value) return;

                if (CutsceneManager != null)
                {
                    _cutsceneManager.CutsceneStateChangedEvent -= OnCutsceneStateChanged;
                    UnloadCutscene();
                }

                _cutsceneManager = value;

                if (value != null)
                {
                    _cutsceneManager.CutsceneStateChangedEvent += OnCutsceneStateChanged;
                }
            }
        }

        public TransitionManager TransitionManager { get; private set; }

        public FacebookThumbnailCache FacebookThumbnailCache
        {
            get { return _facebookThumbnailCache; }
        }

        public Settings Settings { get; private set; }
        public Inventory Inventory { get; private set; }
        public Statistics Statistics { get; private set; }

        /// <summary>
        /// Both are numbered from 1 while a level is loaded. Initialize, LoadContent and
        /// UnloadCutscene set CurrentChapter to 0, and LoadCutscene sets CurrentLevel to 0.
        /// </summary>
        public int CurrentChapter { get; private set; }
        public int CurrentLevel { get; private set; }
        public string CurrentLevelName { get; private set; }

        /// <summary>
        /// Counts retries of an unfinished level. It is reset when a level finishes, when a
        /// finished level is retried, and in LoadMainMenu.
        /// </summary>
        public int TimesRestarted { get; private set; }

        public string CurrentCutsceneName { get; private set; }

        /// <summary>
        /// Chosen by TransitionToFreeRide and reused by ReloadCurrentLevel, so a retried free ride
        /// gets the same two values.
        /// </summary>
        public int StartSeed { get; private set; }
        public int SeedChanger { get; private set; }

        /// <summary>
        /// Set by PlayChallenge. While it is non-null, finishing a level does not unlock the next
        /// one, and the end screen shows the challenge result.
        /// </summary>
        public IChallenge IncomingChallenge { get; set; }
        public GhostFile GhostFile { get; set; }
        public bool ShowGhostPreview { get; set; }

        /// <summary>
        /// Running total of play time over a chapter's levels for an incoming super time challenge.
        /// StartChallenge and OutgoingChallengeCreated reset it to 0.
        /// </summary>
        public float ExtraChallengeValue { get; set; }
        /// <summary>
        /// Ghost recordings collected level by level for super time challenges and sent together
        /// once the chapter ends.
        /// </summary>
        public List<Hashtable> GhostData { get; private set; }

        public Challenge OutgoingChallenge { get; set; }

        public MainMenuCamera MainMenuCamera { get; private set; }
        public NativeBridge NativeBridge { get; private set; }

        /// <summary>
        /// True whenever no LevelManager is assigned, including during a cutscene and while a level
        /// scene is still loading.
        /// </summary>
        public bool InMenu
        {
            get
            {
                return LevelManager == null;
            }
        }

        /// <summary>
        /// The source returned by the last PlayGameMusic call.
        /// </summary>
        public AudioSource CurrentGameMusicAudioSource { get; private set; }

        public bool IsLoadingScreenActive
        {
            get { return _loadingUI != null; }
        }

        public DatabaseBehindPhp DatabaseConnection { get; private set; }

        /// <summary>
        /// With the current table this is true only for CurrentChapter 2 and CurrentLevel
        /// LevelsPerChapter[1] = 10.
        /// </summary>
        public bool IsLastLevel
        {
            get { return CurrentChapter == LevelsPerChapter.Length - 1 && CurrentLevel == LevelsPerChapter[LevelsPerChapter.Length - 2]; }
        }

        public bool HasBoughtItem { get; set; }
        public bool HasBoughtIAP { get; set; }

        //Network
        public DatabaseVariable DatabaseVariable { get; private set; }

        /// <summary>
        /// Waits for the end of the frame, raises LoadedEvent and then LevelLoadedEvent. The
        /// transition continues from here only when no loading screen is up.
        /// </summary>
        private IEnumerator OnLevelLoadedEvent(LevelLoadedEventArgs eventArgs)
        {
            yield return new WaitForEndOfFrame();

            OnLoadedEvent(new LoadedEventArgs());

            if (LevelLoadedEvent != null)
            {
                LevelLoadedEvent(this, eventArgs);
            }

            if (!IsLoadingScreenActive)
            {
                TransitionManager.ContinueTransition();
            }
        }

        /// <summary>
        /// Unlike the level version, this does not continue the transition, because
        /// OnCutsceneStateChanged already did so.
        /// </summary>
        private IEnumerator OnCutsceneLoadedEvent(CutsceneLoadedEventArgs eventArgs)
        {
            yield return new WaitForEndOfFrame();

            OnLoadedEvent(new LoadedEventArgs());

            if (CutsceneLoadedEvent != null)
            {
                CutsceneLoadedEvent(this, eventArgs);
            }
        }

        private void OnLoadedEvent(LoadedEventArgs eventArgs)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            var handler = LoadedEvent;
            if (handler != null) handler(this, eventArgs);
        }

        private void OnNotificationReceived(NotificationReceivedArgs eventArgs)
        {
            var handler = NotificationReceivedEvent;
            if (handler != null) handler(this, eventArgs);
        }

        /// <summary>
        /// The order matters. Settings must exist before InitializeNetworkServices, which reads
        /// Settings.FacebookConnected. The scene agent and camera are set up before LoadContent
        /// runs in a coroutine on a later frame. Inventory and Statistics are not created until
        /// that coroutine runs.
        /// </summary>
        public void Initialize()
        {
            if (IsInitialized) return;

            NativeBridge = new AndroidBridge();

            #region Sub-Initialization
            IsInitialized = true;

            TransitionManager = new TransitionManager();
            #endregion

            #region Scene setup

            SetupSceneAgent();

            #endregion

            Settings = new Settings();

            CurrentChapter = 0;
            CurrentLevel = 0;
            TimesRestarted = 0;

            // Debug builds use the development server through the two-argument constructor.
            // Release builds use HTTPS with arguments passed in the query string.
            if (Debug.isDebugBuild)
            {
                DatabaseConnection = new DatabaseBehindPhp("api-dev.skigame.example", true);
            }
            else
            {
                DatabaseConnection = new DatabaseBehindPhp(Protocol.Https, "api.skigame.example", GetArgsEncoding.Query, true);
            }

            InitializeNetworkServices();

            // An existing MainMenuCamera in the scene is reused. Otherwise one is instantiated
            // from a prefab, and only an error is logged if that fails.
            MainMenuCamera = Object.FindObjectOfType(typeof(MainMenuCamera)) as MainMenuCamera;

            if (MainMenuCamera == null)
            {
                var gameObject = Object.Instantiate(Resources.Load("Prefabs/Camera/MainMenuCamera")) as GameObject;
                if (gameObject != null)
                {
                    MainMenuCamera = gameObject.GetComponent<MainMenuCamera>();
                }

                if (MainMenuCamera == null)
                {
                    Debug.LogError("Error in GameManager: error instantiating main menu camera, the main menu will throw null references.");
                }
            }

            // Starts the ad SDK and fetches an incentivized ad for the "default" placement ahead
            // of time.
            HeyzapAds.start("YOUR_HEYZAP_PUBLISHER_ID", HeyzapAds.FLAG_NO_OPTIONS); //Initialize the SDK.
            HZIncentivizedAd.fetch("default"); //Preload an incentivized ad.
            // When the app goes to the background, AppDidChangeState saves the inventory and
            // statistics.
            NativeListener.BackgroundSwitchEvent += AppDidChangeState;

            CoroutineStarter.Instance.StartCoroutine(LoadContent());
        }

        /// <summary>
        /// Reuses a GameManagerAgent already in the scene or creates one, then adds whichever
        /// helper components its GameObject lacks. If there is no LanguagesLoader, English and
        /// Dutch are loaded from Resources and English is made active. The thumbnail cache's
        /// default texture is set on every call, whether the cache was found or added.
        /// </summary>
        private void SetupSceneAgent()
        {
            _sceneAgent = Object.FindObjectOfType(typeof(GameManagerAgent)) as GameManagerAgent;
            GameObject gameObject;

            if (_sceneAgent != null)
            {
                gameObject = _sceneAgent.gameObject;
            }
            else
            {
                gameObject = new GameObject("GameManagerAgent");
                _sceneAgent = gameObject.AddComponent<GameManagerAgent>();
            }

            LanguagesLoader languagesLoader = gameObject.GetComponent<LanguagesLoader>();

            if (languagesLoader == null)
            {
                Localization.Instance.LoadLanguage("en", Resources.Load("Data/Localization/en") as TextAsset);
                Localization.Instance.LoadLanguage("nl", Resources.Load("Data/Localization/nl") as TextAsset);
                Localization.Instance.SetLanguageActive("en");
            }

            MemoryManager memoryManager = gameObject.GetComponent<MemoryManager>();
            if (memoryManager == null)
            {
                gameObject.AddComponent<MemoryManager>();
            }

            _facebookThumbnailCache = gameObject.GetComponent<FacebookThumbnailCache>();
            if (_facebookThumbnailCache == null)
            {
                _facebookThumbnailCache = gameObject.AddComponent<FacebookThumbnailCache>();
            }

            _facebookThumbnailCache.DefaultTexture = Resources.Load("UI/NoProfilePicture") as Texture2D;

            NativeListener nativeListener = gameObject.GetComponent<NativeListener>();
            if (nativeListener == null)
            {
                gameObject.AddComponent<NativeListener>();
            }
        }

        /// <summary>
        /// Waits one frame after Initialize, then loads audio, settings, screen limits, item and
        /// mission data, and finally creates Inventory and Statistics.
        /// </summary>
        private IEnumerator LoadContent()
        {
            yield return new WaitForEndOfFrame();

            InitAudio();

            Settings = new Settings();

            CurrentChapter = 0;
            CurrentLevel = 0;
            CurrentLevelName = string.Empty;

            // Caps the frame rate at 30.
            Application.targetFrameRate = 30;

            // Wide screens are scaled down to 1280 pixels wide, keeping the aspect ratio. For
            // example, 1920x1080 gives scale = 1280/1920 ≈ 0.667 and a new height of 720. Screens
            // 1280 or narrower are left untouched.
            if (Screen.width > MaxAndroidResolution)
            {
                float scale = MaxAndroidResolution / (float)Screen.width;
                Screen.SetResolution(MaxAndroidResolution, (int)(Screen.height * scale), true);
            }

            // Items and missions are loaded before Inventory and Statistics are created.
            ItemManager.Instance.LoadAllItems();
            MissionManager.Instance.LoadAllMissions();

            Inventory = new Inventory();
            Statistics = new Statistics();

            // Initialize runs only once, so this increments the session count once per run of the
            // app.
            Settings.SessionCount++;

            yield return new WaitForFixedUpdate();
        }

        /// <summary>
        /// Setup comes from whatever the AudioLoader prefab does once instantiated. No reference to
        /// the instance is kept.
        /// </summary>
        private static void InitAudio()
        {
            /*************************
             * Setting up the audio. *
             *************************/

            Object.Instantiate(Resources.Load("Prefabs/AudioLoader"));
        }

        /// <summary>
        /// GameManager is a plain class and receives no Unity messages, so per-frame Update and
        /// OnGUI work reaches TransitionManager only through these forwarding methods.
        /// </summary>
        public void Update()
        {
            TransitionManager.Update();
        }

        public void OnGUI()
        {
            TransitionManager.OnGUI();
        }

        /// <summary>
        /// Only the switch to the background saves. Returning to the front does nothing.
        /// </summary>
        private void AppDidChangeState(BackgroundSwitchArgs eventArgs)
        {
            if (eventArgs.Front)
            {
                return;
            }
            Inventory.SaveInventory();
            Statistics.SaveStatistics();
        }

        #region CHAPTERS AND LEVELS

        /// <summary>
        /// Chapter and level are both numbered from 1. With the current table, (1,15) is valid,
        /// while (1,16), (0,1) and (4,1) fail and log which part was out of range.
        /// </summary>
        private static bool LevelExists(int chapterIndex, int levelIndex)
        {
            // Check if the chapter exists
            if (chapterIndex <= 0 || chapterIndex - 1 >= LevelsPerChapter.Length)
            {
                Debug.LogError("Chapter");
                return false;
            }

            // Check if the level exists in the given chapter
            if (levelIndex <= 0 || levelIndex > LevelsPerChapter[chapterIndex - 1])
            {
                Debug.LogError("Level: " + LevelsPerChapter[chapterIndex - 1]);
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Checks the indices before starting, so an invalid level returns false and no transition
        /// begins. The three extra arguments reach TransitionLevelCallback as values[0..2] in the
        /// same order.
        /// </summary>
        public bool TransitionToLevel(int chapterIndex, int levelIndex, bool showLoadingScreen)
        {
            if (!LevelExists(chapterIndex, levelIndex))
            {
                Debug.LogError(string.Format("Couldn't load requested level; level {0} of chapter {1} doesn't exist.", levelIndex, chapterIndex));
                return false;
            }

            TransitionManager.StartTransition(TransitionLevelCallback, chapterIndex, levelIndex, showLoadingScreen);
            return true;
        }

        /// <summary>
        /// Casts the values back in the order TransitionToLevel passed them. With a loading screen,
        /// the scene load waits 0.5 seconds after the screen appears. The menu camera is turned off
        /// in both cases.
        /// </summary>
        private void TransitionLevelCallback(bool finished, params object[] values)
        {
            if (finished) return;
            var chapterIndex = (int)values[0];
            var levelIndex = (int)values[1];
            bool showLoadingScreen = (bool)values[2];
            if (showLoadingScreen)
            {
                ShowLoadingScreen();
                LoadLevel(chapterIndex, levelIndex, 0.5f);
            }
            else
            {
                LoadLevel(chapterIndex, levelIndex);
            }

            MainMenuCamera.SetCameraEnabled(false);

        }

        /// <summary>
        /// Checks again, since it can be reached other ways than TransitionToLevel. Game music
        /// starts only when coming from the menu, so restarting a level keeps the current track.
        /// For example, chapter 1, level 3 becomes the scene name "C01L03".
        /// </summary>
        private void LoadLevel(int chapterIndex, int levelIndex, float delay = 0)
        {
            if (!LevelExists(chapterIndex, levelIndex))
            {
                Debug.LogError(string.Format("Couldn't load requested level; level {0} of chapter {1} doesn't exist.", levelIndex, chapterIndex));
                return;
            }

            // Removes the menu UI and frees memory before the level scene is added.
            UnloadMenuUI();

            // Play game music when leaving the menu.
            if (InMenu)
            {
                AudioManager.Instance.StopGroup("menu");
                PlayGameMusic();
            }

            if (LevelManager != null)
            {
                UnloadLevel();
            }

            if (CutsceneManager != null)
            {
                UnloadCutscene();
            }

            // Set only after UnloadCutscene, which would reset CurrentChapter to 0.
            // OnLevelStateChanged reads these values once the scene reports Ready.
            CurrentLevel = levelIndex;
            CurrentChapter = chapterIndex;
            CurrentLevelName = "C" + chapterIndex.ToString("D2") + "L" + levelIndex.ToString("D2");

            CoroutineStarter.Instance.StartCoroutine(LoadLevelAsync(CurrentLevelName, delay));
        }

        /// <summary>
        /// A positive delay waits before starting. The scene loads additively, so objects already
        /// loaded, such as the agent and the camera, stay in place.
        /// </summary>
        private IEnumerator LoadLevelAsync(string sceneName, float delay)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            AsyncOperation async = Application.LoadLevelAdditiveAsync(sceneName);
            yield return async;
        }

        /// <summary>
        /// Only two transitions trigger work here: Initializing to Ready, and Playing to Finished.
        /// Every state change, including others, then schedules a refresh of the level UI views.
        /// </summary>
        private void OnLevelStateChanged(LevelManager levelManager, LevelStateChangedEventArgs eventArgs)
        {
            if (eventArgs.OldState == LevelManager.State.Initializing && eventArgs.NewState == LevelManager.State.Ready)
            {
                if (_levelUI == null)
                {
                    CreateLevelUI();
                }

                // These subscriptions refresh the UI on crashes and rewinds while the level is
                // played. They are removed when the level finishes.
                LevelManager.YetiPlayer.CrashEvent += OnYetiPlayerCrash;

                LevelManager.PlayerDataRecorder.RewindStarted += OnRewindStarted;
                LevelManager.PlayerDataRecorder.RewindEnded += OnRewindEnded;

                CoroutineStarter.Instance.StartCoroutine(OnLevelLoadedEvent(new LevelLoadedEventArgs(levelManager)));
            }
            else if (eventArgs.OldState == LevelManager.State.Playing && eventArgs.NewState == LevelManager.State.Finished)
            {
                LevelManager.YetiPlayer.CrashEvent -= OnYetiPlayerCrash;

                LevelManager.PlayerDataRecorder.RewindStarted -= OnRewindStarted;
                LevelManager.PlayerDataRecorder.RewindEnded -= OnRewindEnded;

                // Runs before the statistics updates and CheckChallenge. CheckChallenge relies on
                // ExtraChallengeValue already including this level's time.
                FinishChallenge();

                // The analytics arguments are built before the LevelInfo is updated below, so
                // first_completion reflects the record from before this run.
                LevelInfo level = Statistics.GetLevelInfo(CurrentLevelName);
                if (CurrentGameState == GameState.StoryMode)
                {
                    var args = new Dictionary<string, object>();
                    args.Add("rank", RankManager.CurrentRank);
                    args.Add("level", CurrentLevelName);
                    args.Add("first_completion", !level.HasBeenCompleted);
                    args.Add("restart_count", TimesRestarted);
                    args.Add("rewind_count", LevelManager.TimesRewinded);
                    args.Add("crash_count", LevelManager.TimesCrashed);
                    args.Add("score", LevelManager.Score);
                    args.Add("stars", LevelManager.Stars);
                    args.Add("time", LevelManager.PlayTime.ToString(CultureInfo.InvariantCulture));
                    args.Add("coins_collected", LevelManager.CollectedCoins);
                    Analytics.LogEvent("Level_Finished", args);
                }

                // Passes this run's score, time, rewinds, crashes, coins and stars to the stored
                // LevelInfo, then posts the score to two leaderboards under the level name.
                level.AddScore(LevelManager.Score);
                level.AddTime(LevelManager.PlayTime);
                level.BestRewind(LevelManager.TimesRewinded);
                level.BestCrash(LevelManager.TimesCrashed);
                level.AddCoins(LevelManager.CollectedCoins);
                level.SetStars(LevelManager.Stars);

                FacebookLeaderboards.PostScore(CurrentLevelName, LevelManager.Score);
                NetworkManager.Instance.LeaderboardManager.PostScore(CurrentLevelName, LevelManager.Score);

                CheckChallenge();
                CheckEndLevelAchievements();

                // Levels played as part of an incoming challenge never unlock story progress.
                if (IncomingChallenge == null)
                {
                    UnlockNextLevel(CurrentChapter, CurrentLevel);
                }

                TimesRestarted = 0;
            }

            CoroutineStarter.Instance.StartCoroutine(UpdateLevelUIVisibility());
        }

        /// <summary>
        /// Ends the level, deactivates it and destroys it at once, so its objects are gone within
        /// this frame before a new scene is added. An outgoing challenge survives only in the
        /// Challenge state. The level UI is hidden, not destroyed. Memory is freed even when no
        /// level was loaded.
        /// </summary>
        private void UnloadLevel()
        {
            if (_levelManager != null)
            {
                _levelManager.EndLevel(false);
                LevelManager.gameObject.SetActive(false);
                UnityEngine.Object.DestroyImmediate(LevelManager.gameObject);
                _levelManager = null;

                if (CurrentGameState != GameState.Challenge) OutgoingChallenge = null;
                AudioManager.Instance.StopGroup("game");
                AudioManager.Instance.StopGroup("game_end");

                if (_levelUI != null)
                {
                    _levelUI.HideAllUIViews(false);
                }
            }

            MemoryManager.FreeMemory(MemoryManager.MemoryCleanType.CleanShallow);
        }

        /// <summary>
        /// Needs CurrentChapter to be at least 1. For example, chapter 1, level 15 gives 16, which
        /// is more than 15, so the chapter 2 cutscene loads. Chapter 3, level 1 gives chapter 4,
        /// which is past the table, so the menu opens. Otherwise the next level loads with a
        /// loading screen, and the main menu loads if that level does not exist.
        /// </summary>
        public void LoadNextLevel()
        {
            int nextChapter = CurrentChapter;
            int nextLevel = CurrentLevel + 1;

            if (nextLevel > LevelsPerChapter[nextChapter - 1])
            {
                // Go to next chapter
                nextChapter++;
                if (nextChapter - 1 >= LevelsPerChapter.Length)
                {
                    TransitionToMenu();
                }
                else
                {
                    TransitionToCutscene(nextChapter);
                }
            }
            else if (!TransitionToLevel(nextChapter, nextLevel, true))
            {
                LoadMainMenu();
            }
        }

        /// <summary>
        /// Does nothing without a level. It drops any ghost, stops screen recording, and updates
        /// the restart count. Free ride reuses the stored seeds, although a stored seed of 0 would
        /// make TransitionToFreeRide draw a new random one.
        /// </summary>
        public void ReloadCurrentLevel()
        {
            if (LevelManager == null)
            {
                return;
            }

            GhostFile = null;

            if (Everyplay.IsRecording())
            {
                EveryplayOverlay.StopRecording();
            }

            if (LevelManager.LevelState != LevelManager.State.Finished) //If we died and hit retry.
            {
                TimesRestarted++;
            }
            else //We reached the end and hit retry.
            {
                TimesRestarted = 0;
            }

            if (LevelManager is FreeRideManager)
            {
                TransitionToFreeRide(StartSeed, SeedChanger);
            }
            else
            {
                TransitionToLevel(CurrentChapter, CurrentLevel, true);
            }
        }

        /// <summary>
        /// Waits for the end of the frame so that state changes made this frame are included, then
        /// works out which level views to show. Ghost preview mode shows only the ghost UI. Each
        /// flagged view is shown and each unflagged view is hidden, except the end-of-level views,
        /// which are only ever shown here.
        /// </summary>
        private IEnumerator UpdateLevelUIVisibility()
        {
            yield return new WaitForEndOfFrame();

            if (_levelManager == null || _levelUI == null || _levelManager.YetiPlayer == null)
            {
                yield break;
            }

            bool showStats = false;
            bool showTrickInfo = false;
            bool showLandingInfo = false;
            bool showActionButtons = false;
            bool showRewindInstructions = false;
            bool showStoreInstructions = false;
            bool showInGameMenu = false;
            bool showWheelController = false;
            bool showTutorialPopup = false;
            bool showRewindClock = false;
            bool showSettingsDialog = false;
            bool showChallengeResult = false;
            bool showGiftMultiplayer = false;
            bool showSlotMachine = false;
            bool showGhostUI = false;

            if (!ShowGhostPreview)
            {

                // Any state other than Paused, Finished or Playing leaves every flag false, so all
                // the views below are hidden.
                switch (_levelManager.LevelState)
                {
                    case LevelManager.State.Paused:
                        showStoreInstructions = true;
                        showActionButtons = true;
                        showInGameMenu = true;
                        break;
                    // Only one end screen is chosen: the incoming challenge result first, then the
                    // ghost opponent's gift if NeedsToShow agrees, and otherwise the slot machine.
                    case LevelManager.State.Finished:
                        if (IncomingChallenge != null)
                        {
                            showChallengeResult = true;
                        }
                        else if (GhostFile != null && MultiplayerResultView.NeedsToShow(GhostFile, LevelManager.Score, LevelManager.PlayTime))
                        {
                            //Gift the player with GhostFiles result
                            showGiftMultiplayer = true;
                        }
                        else
                        {
                            showSlotMachine = true;
                        }
                        break;
                    // Rewinding shows the trick info and the rewind clock. Crashing offers a
                    // rewind when one is available, or the store otherwise, together with the
                    // menu. Normal riding shows the HUD, and also the wheel only when it is the
                    // chosen input and input is enabled.
                    case LevelManager.State.Playing:
                        RecordData.RecordState recordState = _levelManager.PlayerDataRecorder.State;

                        if (recordState == RecordData.RecordState.Rewinding)
                        {
                            showTrickInfo = true;
                            showRewindClock = true;
                        }
                        else if (_levelManager.YetiPlayer.IsCrashing)
                        {
                            if (LevelManager.CanRewind)
                            {
                                showRewindInstructions = true;
                            }
                            else
                            {
                                showStoreInstructions = true;
                            }
                            showInGameMenu = true;
                        }
                        else
                        {
                            showStats = true;
                            showTrickInfo = true;
                            showActionButtons = true;
                            showLandingInfo = true;

                            if (Settings.InputType == Settings.InputControllers.WheelController && _levelManager.YetiPlayer.YetiInput.IsEnabled)
                            {
                                showWheelController = true;
                            }
                        }
                        break;
                }
            }
            else
            {
                showGhostUI = true;
            }

            if (showRewindInstructions)
            {
                _levelUI.ShowUIView("RewindInstructions");
            }
            else
            {
                _levelUI.HideUIView("RewindInstructions");
            }

            if (showStoreInstructions)
            {
                _levelUI.ShowUIView("StoreInstructions");
            }
            else
            {
                _levelUI.HideUIView("StoreInstructions");
            }

            if (showRewindClock)
            {
                _levelUI.ShowUIView("RewindClock");
            }
            else
            {
                _levelUI.HideUIView("RewindClock");
            }

            if (showInGameMenu)
            {
                _levelUI.ShowUIView("InGameMenu");
            }
            else
            {
                _levelUI.HideUIView("InGameMenu", true);
            }

            if (showActionButtons)
            {
                _levelUI.ShowUIView("ActionButtons");
            }
            else
            {
                _levelUI.HideUIView("ActionButtons", true);
            }

            if (showStats)
            {
                _levelUI.ShowUIView("Stats");
            }
            else
            {
                _levelUI.HideUIView("Stats", true);
            }

            if (showTrickInfo)
            {
                _levelUI.ShowUIView("TrickInfo");
            }
            else
            {
                _levelUI.HideUIView("TrickInfo", true);
            }

            if (showLandingInfo)
            {
                _levelUI.ShowUIView("LandingInfo");
            }
            else
            {
                _levelUI.HideUIView("LandingInfo", true);
            }

            if (showWheelController)
            {
                _levelUI.ShowUIView("WheelController");
            }
            else
            {
                _levelUI.HideUIView("WheelController", true);
            }

            // The flags above are exclusive, so at most one of these three blocks runs. Each fades
            // in the dark layer and waits half a second before showing its view.
            if (showChallengeResult)
            {
                _levelUI.ShowUIView("DarkFadeLayer");
                yield return new WaitForSeconds(0.5f);
                _levelUI.ShowUIView("ChallengeResult");
            }
            if (showGiftMultiplayer)
            {
                _levelUI.ShowUIView("DarkFadeLayer");
                yield return new WaitForSeconds(0.5f);
                _levelUI.ShowUIView("MultiplayerGift");
            }
            if (showSlotMachine)
            {
                _levelUI.ShowUIView("DarkFadeLayer");
                yield return new WaitForSeconds(0.5f);
                // Completed missions take the place of the slot machine with the mission popup.
                if (MissionManager.Instance.CompletedMissions.Count == 0)
                {
                    _levelUI.ShowUIView("SlotMachine");
                }
                else
                {
                    _levelUI.ShowUIView("MissionPopup");
                }
            }

            // Only "Settings" and "TutorialPopup" are recognised. Any other queued name is cleared
            // without showing anything.
            if (_queuedModalDialogName == "Settings")
            {
                showSettingsDialog = true;
            }

            if (_queuedModalDialogName == "TutorialPopup")
            {
                showTutorialPopup = true;
            }
            _queuedModalDialogName = string.Empty;

            if (showTutorialPopup)
            {
                _levelUI.ShowUIView("TutorialPopup");
            }
            else
            {
                _levelUI.HideUIView("TutorialPopup", true);
            }

            if (showSettingsDialog)
            {
                _levelUI.ShowUIView("Settings");
            }
            else
            {
                _levelUI.HideUIView("Settings", true);
            }

            if (showGhostUI)
            {
                _levelUI.ShowUIView("GhostPreview");
            }
            else
            {
                _levelUI.HideUIView("GhostPreview", true);
            }
        }

        /// <summary>
        /// The chapter achievements need the chapter's last level, for example level 15 of chapter
        /// 1. The score thresholds add up, so a score of 12000 unlocks both the 5000 and 10000
        /// ones. These checks run on every finish.
        /// </summary>
        private void CheckEndLevelAchievements()
        {
            if (CurrentChapter == 1 && CurrentLevel == LevelsPerChapter[0])
            {
                NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_FinishChapter1");
            }
            if (CurrentChapter == 2 && CurrentLevel == LevelsPerChapter[1])
            {
                NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_FinishChapter2");
            }

            if (LevelManager.Score >= 5000)
            {
                NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_Score1");
            }
            if (LevelManager.Score >= 10000)
            {
                NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_Score2");
            }
            if (LevelManager.Score >= 15000)
            {
                NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_Score3");
            }

            if (LevelManager.HasAllCoins)
            {
                NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_CoinsAll");
            }

            if (LevelManager.TimesRewinded == 0)
            {
                NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_RewindNo");
            }
        }

        /// <summary>
        /// For example, (1,4) unlocks "C01L05" and (1,15) unlocks "C02L01". (3,1) is the last level
        /// of the last chapter, so nothing is unlocked. Statistics are saved straight away.
        /// </summary>
        private void UnlockNextLevel(int finishedLevelChapterIndex, int finishedLevelIndex)
        {
            int nextChapter = finishedLevelChapterIndex;
            int nextLevel = finishedLevelIndex + 1;

            if (finishedLevelIndex >= LevelsPerChapter[finishedLevelChapterIndex - 1])
            {
                // Last level of chapter, and last chapter was finished, so no more levels to unlock
                if (nextChapter == LevelsPerChapter.Length)
                {
                    return;
                }

                // Next chapter
                nextChapter++;
                nextLevel = 1;
            }

            string nextLevelName = string.Format("C{0:00}L{1:00}", nextChapter, nextLevel);
            LevelInfo nextLevelInfo = Statistics.GetLevelInfo(nextLevelName);
            nextLevelInfo.Unlock();
            Statistics.SaveStatistics();
        }

        /// <summary>
        /// Builds the result string for the incoming challenge and reports it complete. A super
        /// time challenge completes only after the chapter's last level, using the summed time. A
        /// Yeti challenge may instead go on for another round on the server and return without
        /// completing.
        /// </summary>
        private void CheckChallenge()
        {
            if (IncomingChallenge == null) return;

            string valueString;

            switch (IncomingChallenge.ChallengeType)
            {
                case ChallengeType.BeatTheScore:
                    valueString = ScoreChallenge.BuildValueString(CurrentLevelName, LevelManager.Score);
                    break;

                case ChallengeType.TimeAttack:

                    valueString = TimeChallenge.BuildValueString(CurrentLevelName, LevelManager.PlayTime);
                    break;

                case ChallengeType.SuperTimeAttack:
                    if (CurrentLevel >= LevelsPerChapter[CurrentChapter - 1]) //the last level: the chapter's total time
                    {
                        valueString = TimeChallenge.BuildValueString(CurrentLevelName, ExtraChallengeValue);
                    }
                    else
                    {
                        return;
                    }
                    break;
                case ChallengeType.Yeti:
                    // A LevelName shorter than 6 characters is handled as a chapter prefix such as
                    // "C01". After Update, LevelName holds either the level just played or is cut
                    // back to its first three characters.
                    var yetiChallenge = IncomingChallenge as YetiChallenge;
                    if (yetiChallenge == null) return;

                    bool levelWon;
                    if (yetiChallenge.LevelName.Length < 6)
                    {
                        levelWon = yetiChallenge.Update(LevelManager.Score, CurrentLevelName);
                        yetiChallenge.LevelName = CurrentLevelName;
                    }
                    else
                    {
                        levelWon = yetiChallenge.Update(LevelManager.Score);
                        yetiChallenge.LevelName = yetiChallenge.LevelName.Substring(0, 3);
                        yetiChallenge.GhostFile = string.Empty; //Clear the ghost only after we know the new level is not a final.Otherwise we don't know what was the last levels ghost
                    }

                    // The challenge is over once either player's status reaches the number of
                    // YetiLetters. Only then is it completed below.
                    if (yetiChallenge.StatusPlayer1 >= (ChallengeExtensions.YetiLetters.Length) ||
                        yetiChallenge.StatusPlayer2 >= (ChallengeExtensions.YetiLetters.Length))
                    {
                        valueString = yetiChallenge.ValueString();
                    }
                    else
                    {
                        if (levelWon)
                        {
                            //Load next level
                            var chapter = int.Parse(yetiChallenge.LevelName.Substring(1, 2));
                            // Range with int arguments excludes its maximum, so adding 1 gives
                            // levels 1 to LevelsPerChapter. For example, "C02" picks from 1 to 10.
                            var level = UnityEngine.Random.Range(1, LevelsPerChapter[chapter - 1] + 1);
                            LoadChallengeLevel(string.Format("C{0:D2}L{1:D2}", chapter, level));
                        }
                        else
                        {
                            yetiChallenge.SwitchPlayers();
                        }

                        //Setup the ghost
                        if (string.IsNullOrEmpty(yetiChallenge.GhostFile))
                        {
                            // Sends the updated round, with this level's ghost only when the
                            // challenge still names a ghost file, then returns without completing
                            // the challenge.
                            NetworkManager.Instance.ChallengeManager.UpdateChallenge(yetiChallenge);
                        }
                        else
                        {
                            NetworkManager.Instance.ChallengeManager.UpdateChallengeWithGhost(yetiChallenge, new List<Hashtable> { LevelManager.GetGhostData() });
                        }
                        return;
                    }

                    break;
                default:
                    return;
            }

            NetworkManager.Instance.ChallengeManager.CompleteChallenge(IncomingChallenge.ChallengeId, valueString);
        }

        //Call this to force the UI to update. We usually do this after e.g. buying something in the Store.
        public void ForceUIUpdate()
        {
            CoroutineStarter.Instance.StartCoroutine(UpdateLevelUIVisibility());
        }

        /// <summary>
        /// The crash and rewind handlers ignore their arguments and only schedule a UI refresh.
        /// </summary>
        private void OnYetiPlayerCrash(Yeti yeti, CrashEventArgs crashingFinishedEventArgs)
        {
            CoroutineStarter.Instance.StartCoroutine(UpdateLevelUIVisibility());
        }

        private void OnRewindStarted(RecordData sender, RewindEventArgs args)
        {
            CoroutineStarter.Instance.StartCoroutine(UpdateLevelUIVisibility());
        }

        private void OnRewindEnded(RecordData sender, RewindEventArgs args)
        {
            CoroutineStarter.Instance.StartCoroutine(UpdateLevelUIVisibility());
        }

        /// <summary>
        /// Ignored while a transition is running. A seed of 0 means pick a random one. Range with
        /// int arguments never returns int.MaxValue. Unlike levels, free ride needs no check that
        /// it exists.
        /// </summary>
        public void TransitionToFreeRide(int seed = 0, int seedChanger = 0)
        {
            if (TransitionManager.TransitionInProgress)
            {
                return;
            }

            StartSeed = seed == 0 ? UnityEngine.Random.Range(int.MinValue, int.MaxValue) : seed;
            SeedChanger = seedChanger == 0 ? UnityEngine.Random.Range(int.MinValue, int.MaxValue) : seedChanger;

            TransitionManager.StartTransition(TransitionFreeRideCallback);
        }

        /// <summary>
        /// Free ride always goes through the loading screen, with a 0.5 second delay before the
        /// scene load.
        /// </summary>
        private void TransitionFreeRideCallback(bool finished, params object[] values)
        {
            if (finished)
            {
                return;
            }

            ShowLoadingScreen();
            LoadFreeRideMode(0.5f);
        }

        /// <summary>
        /// Unlike LoadLevel, this always restarts the game music and sets the FreeRide state
        /// itself. CurrentChapter and CurrentLevel keep their earlier values.
        /// </summary>
        private void LoadFreeRideMode(float delay = 0)
        {
            UnloadMenuUI();

            AudioManager.Instance.StopGroup("menu");
            AudioManager.Instance.StopGroup("game_music");
            PlayGameMusic();

            if (LevelManager != null)
            {
                UnloadLevel();
            }

            if (CutsceneManager != null)
            {
                UnloadCutscene();
            }

            CurrentGameState = GameState.FreeRide;
            CurrentLevelName = "FreeRide";

            CoroutineStarter.Instance.StartCoroutine(LoadLevelAsync(CurrentLevelName, delay));

        }

        #region CUTSCENES

        /// <summary>
        /// True for chapters 1 through LevelsPerChapter.Length, which is 3 at present.
        /// </summary>
        private bool CutsceneExists(int chapterIndex)
        {
            // Check if the chapter exists
            return chapterIndex > 0 && chapterIndex <= LevelsPerChapter.Length;
        }

        #endregion

        public bool TransitionToCutscene(int chapterIndex)
        {
            if (!CutsceneExists(chapterIndex))
            {
                Debug.LogError(string.Format("Couldn't load requested cutscene; cutscene of chapter {0} doesn't exist.", chapterIndex));
                return false;
            }

            TransitionManager.StartTransition(TransitionCutsceneCallback, chapterIndex);
            return true;
        }

        private void TransitionCutsceneCallback(bool finished, params object[] values)
        {
            if (finished) return;
            var chapterIndex = (int)values[0];
            LoadCutscene(chapterIndex);
        }

        /// <summary>
        /// Stops menu and game music without starting any, and loads the scene with no delay. The
        /// chapter is set only after UnloadCutscene, which resets it. For example, chapter 2 loads
        /// "C02Cutscene".
        /// </summary>
        private void LoadCutscene(int chapterIndex)
        {
            if (!CutsceneExists(chapterIndex))
            {
                Debug.LogError(string.Format("Couldn't load requested cutscene; cutscene of chapter {0} doesn't exist.", chapterIndex));
                return;
            }

            UnloadMenuUI();

            AudioManager.Instance.StopGroup("menu");
            AudioManager.Instance.StopGroup("game_music");

            if (LevelManager != null)
            {
                UnloadLevel();
            }

            if (CutsceneManager != null)
            {
                UnloadCutscene();
            }

            CurrentLevel = 0;
            CurrentChapter = chapterIndex;
            CurrentCutsceneName = "C" + chapterIndex.ToString("D2") + "Cutscene";

            CoroutineStarter.Instance.StartCoroutine(LoadLevelAsync(CurrentCutsceneName, 0));
        }

        /// <summary>
        /// On Ready, the loaded events are scheduled for the end of the frame, the transition
        /// continues and the cutscene starts playing. Other state changes are ignored.
        /// </summary>
        private void OnCutsceneStateChanged(CutsceneManager cutsceneManager, CutsceneStateChangedEventArgs eventArgs)
        {
            if (eventArgs.OldState == CutsceneManager.State.Initializing && eventArgs.NewState == CutsceneManager.State.Ready)
            {
                CoroutineStarter.Instance.StartCoroutine(OnCutsceneLoadedEvent(new CutsceneLoadedEventArgs(cutsceneManager)));

                TransitionManager.ContinueTransition();

                CutsceneManager.SetState(CutsceneManager.State.Playing);
            }
        }

        private void UnloadCutscene()
        {
            if (_cutsceneManager != null)
            {
                CutsceneManager.gameObject.SetActive(false);
                UnityEngine.Object.DestroyImmediate(CutsceneManager.gameObject);
                _cutsceneManager = null;

                // Reset current chapter so the cutscene won't be loaded another time
                CurrentChapter = 0;
            }
            // Runs even when there was no cutscene to remove.
            MemoryManager.FreeMemory(MemoryManager.MemoryCleanType.CleanShallow);
        }

        /// <summary>
        /// Calling it again while a loading screen is up does nothing. It removes the level and
        /// menu UIs first. If the prefab fails to load, _loadingUI stays null and
        /// IsLoadingScreenActive stays false.
        /// </summary>
        public void ShowLoadingScreen()
        {
            if (_loadingUI != null)
            {
                return;
            }

            DestroyLevelUI();
            UnloadMenuUI();

            GameObject gameObject = Object.Instantiate(Resources.Load("Prefabs/UI/LoadingUI")) as GameObject;
            if (gameObject == null)
            {
                Debug.LogError("Loading screen UI manager not found.");
                return;
            }

            _loadingUI = gameObject.GetComponent<UIManager>();
        }

        /// <summary>
        /// Does nothing without a loading screen. When the player dismissed it by clicking, the
        /// level starts playing, which requires a LevelManager to be assigned.
        /// </summary>
        public void DestroyLoadingUI(bool clicked)
        {
            if (_loadingUI != null)
            {
                UnityEngine.Object.Destroy(_loadingUI.gameObject);
                _loadingUI = null;

                if (clicked)
                {
                    LevelManager.SetState(LevelManager.State.Playing);
                }
            }
        }

        /// <summary>
        /// Builds the opponent's ghost from the challenge's file name and starter ID, and turns on
        /// ghost preview, which makes UpdateLevelUIVisibility show only the GhostPreview view.
        /// </summary>
        public void PlayChallenge(IChallenge challenge)
        {
            IncomingChallenge = challenge;
            GhostFile = new GhostFile { FileName = IncomingChallenge.GhostFile, FileType = GhostFile.GhostType.Challenge, FacebookUser = IncomingChallenge.ChallengeStarterId };
            ShowGhostPreview = true;
            StartChallenge(challenge);
        }

        /// <summary>
        /// Does nothing when no outgoing challenge has been prepared.
        /// </summary>
        public void StartOutgoingChallenge()
        {
            if (OutgoingChallenge == null)
            {
                return;
            }

            StartChallenge(OutgoingChallenge);
        }

        /// <summary>
        /// Starts a transition to the challenge's level. If the challenge object does not match its
        /// declared type, the method returns before the state changes. A super time challenge
        /// starts at level 1 of its chapter and clears the totals. A Yeti challenge without a full
        /// level name gets a random level from its chapter.
        /// </summary>
        private void StartChallenge(IChallenge challenge)
        {
            switch (challenge.ChallengeType)
            {
                case ChallengeType.BeatTheScore:
                    var beatTheScoreChallenge = challenge as ScoreChallenge;
                    if (beatTheScoreChallenge == null) return;
                    LoadChallengeLevel(beatTheScoreChallenge.LevelName);
                    break;

                case ChallengeType.TimeAttack:
                    var timeAttackChallenge = challenge as TimeChallenge;
                    if (timeAttackChallenge == null) return;
                    LoadChallengeLevel(timeAttackChallenge.LevelName);
                    break;

                case ChallengeType.SuperTimeAttack:
                    var superTimeChallenge = challenge as SuperTimeChallenge;
                    if (superTimeChallenge == null) return;
                    LoadChallengeLevel(string.Format("C{0:D2}L01", superTimeChallenge.Chapter));
                    ExtraChallengeValue = 0;
                    GhostData.Clear();
                    break;

                case ChallengeType.Yeti:
                    var yetiChallenge = challenge as YetiChallenge;
                    if (yetiChallenge == null) return;

                    //Generate a level if we haven't got one
                    if (yetiChallenge.LevelName.Length < 6)
                    {
                        var chapter = int.Parse(yetiChallenge.LevelName.Substring(1, 2));
                        var level = UnityEngine.Random.Range(1, LevelsPerChapter[chapter - 1] + 1);
                        LoadChallengeLevel(string.Format("C{0:D2}L{1:D2}", chapter, level));
                    }
                    else
                    {
                        LoadChallengeLevel(yetiChallenge.LevelName);
                    }
                    break;
            }

            CurrentGameState = GameState.Challenge;
        }

        /// <summary>
        /// Expects names like "C01L15": characters 1 to 2 hold the chapter and 4 to 5 the level.
        /// Any other length, or digits that fail to parse, is ignored without a message.
        /// TransitionToLevel still checks the range.
        /// </summary>
        private void LoadChallengeLevel(string levelName)
        {
            //6 is the expected length from the string: C01L15
            if (levelName.Length == 6)
            {
                int level;
                int chapter;
                if (int.TryParse(levelName.Substring(1, 2), out chapter)
                    && int.TryParse(levelName.Substring(4, 2), out level))
                {
                    TransitionToLevel(chapter, level, true);
                }
            }
        }

        /// <summary>
        /// An outgoing challenge takes precedence, and the incoming branch is skipped whenever one
        /// exists. For an outgoing challenge, the result is copied, the ghosts are gathered and a
        /// create request is sent. For an incoming super time challenge, time and ghost are
        /// collected and play moves on through the chapter.
        /// </summary>
        private void FinishChallenge()
        {
            if (OutgoingChallenge != null)
            {
                UpdateOutgoingChallenge();

                // A super time challenge goes on with the chapter's next level and is sent after
                // the last one, with the time and ghosts of them all.
                if (OutgoingChallenge.ChallengeType == ChallengeType.SuperTimeAttack && CurrentLevel < LevelsPerChapter[CurrentChapter - 1])
                {
                    return;
                }

                #region Save the ghost before we go

                // The ghost list is built after UpdateOutgoingChallenge has added this level's ghost.
                var ghosts = new List<Hashtable>();

                if (OutgoingChallenge.ChallengeType == ChallengeType.SuperTimeAttack)
                {
                    ghosts.AddRange(GhostData);
                }
                else
                {
                    ghosts.Add(LevelManager.GetGhostData());
                }

                #endregion

                // The LevelEnd view's challenge button is put into its sending state.
                // OutgoingChallengeCreated later gives that same button the result.
                LevelEndView levelEndView = _levelUI.GetUIView("LevelEnd").GetComponent<LevelEndView>();
                levelEndView.ChallengeButton.SendingChallenge = true;

                NetworkManager.Instance.ChallengeManager.CreateChallengeWithRequest(OutgoingChallenge, ghosts, OutgoingChallengeCreated);
            }
            else if (IncomingChallenge != null)
            {
                // For example, in a chapter of 10 levels, levels 1 to 9 each add their time and
                // ghost and load the next level. Level 10 adds its own, and CheckChallenge then
                // sends the total.
                if (IncomingChallenge.ChallengeType == ChallengeType.SuperTimeAttack)
                {
                    ExtraChallengeValue += LevelManager.PlayTime;
                    GhostData.Add(LevelManager.GetGhostData());

                    if (CurrentLevel < LevelsPerChapter[CurrentChapter - 1])
                    {
                        LoadNextLevel();
                    }
                }
            }
        }

        /// <summary>
        /// Copies this run's score or time into the outgoing challenge. Super time adds the time,
        /// stores the ghost and loads the chapter's next level until the last one.
        /// </summary>
        private void UpdateOutgoingChallenge()
        {
            switch (OutgoingChallenge.ChallengeType)
            {
                case ChallengeType.BeatTheScore:
                    var beatTheScoreChallenge = OutgoingChallenge as ScoreChallenge;
                    if (beatTheScoreChallenge != null)
                    {
                        beatTheScoreChallenge.Score = LevelManager.Score;
                    }
                    break;

                case ChallengeType.TimeAttack:
                    var timeAttackChallenge = OutgoingChallenge as TimeChallenge;
                    if (timeAttackChallenge != null)
                    {
                        timeAttackChallenge.Time = LevelManager.PlayTime;
                    }
                    break;

                case ChallengeType.SuperTimeAttack:
                    var superTimeChallenge = OutgoingChallenge as SuperTimeChallenge;
                    if (superTimeChallenge != null)
                    {
                        superTimeChallenge.Time += LevelManager.PlayTime;
                    }

                    GhostData.Add(LevelManager.GetGhostData());

                    if (CurrentLevel < LevelsPerChapter[Instance.CurrentChapter - 1])
                    {
                        LoadNextLevel();
                    }
                    break;
                case ChallengeType.Yeti:
                    var yetiChallenge = OutgoingChallenge as YetiChallenge;
                    if (yetiChallenge != null)
                    {
                        yetiChallenge.Score = LevelManager.Score;
                    }
                    break;
            }
        }

        /// <summary>
        /// Clears the outgoing challenge and the collected time and ghosts whether or not error is
        /// set, then passes the outcome to the challenge button.
        /// </summary>
        private void OutgoingChallengeCreated(Error error, params object[] objects)
        {
            OutgoingChallenge = null;
            ExtraChallengeValue = 0;
            GhostData.Clear();

            LevelEndView levelEndView = _levelUI.GetUIView("LevelEnd").GetComponent<LevelEndView>();
            levelEndView.ChallengeButton.ChallengeCreated(error, objects);
        }

        /// <summary>
        /// Starts the track again each time it reports that it finished playing, so game music
        /// keeps going until its group is stopped.
        /// </summary>
        private void GameMusicFinishedCallback(bool finishedPlaying)
        {
            if (finishedPlaying)
            {
                PlayGameMusic();
            }
        }

        /// <summary>
        /// Always plays the chapter 1 track, whatever the current chapter.
        /// </summary>
        public void PlayGameMusic()
        {
            CurrentGameMusicAudioSource = AudioManager.Instance.Play2DMusic("game_music", "game_music_chapter1", false, GameMusicFinishedCallback);
        }

        /// <summary>
        /// Does nothing if a level UI already exists. All its views start hidden. The cached views
        /// are looked up by name with "as", so any of them is null if the view is missing or of
        /// another type.
        /// </summary>
        public void CreateLevelUI()
        {
            if (_levelUI != null)
            {
                return;
            }

            GameObject gameObject = Object.Instantiate(Resources.Load("Prefabs/UI/LevelUI")) as GameObject;
            if (gameObject != null)
            {
                _levelUI = gameObject.GetComponent<UIManager>();
                _levelUI.HideAllUIViews(false);

                WheelControllerView = _levelUI.GetUIView("WheelController") as WheelControllerView;
                TutorialPopupView = _levelUI.GetUIView("TutorialPopup") as TutorialPopupView;
                LevelEndView = _levelUI.GetUIView("LevelEnd") as LevelEndView;
            }
        }

        /// <summary>
        /// The cached views are cleared even when there was no level UI.
        /// </summary>
        private void DestroyLevelUI()
        {
            if (_levelUI != null)
            {
                Object.Destroy(_levelUI.gameObject);
                _levelUI = null;
            }

            WheelControllerView = null;
            TutorialPopupView = null;
            LevelEndView = null;
        }

        /// <summary>
        /// Stops screen recording, and logs a Level_Aborted event only when leaving a paused story
        /// level. The view name is passed through the transition to TransitionMenuCallback.
        /// </summary>
        public void TransitionToMenu(string viewToOpen = "StartMenu")
        {
            if (Everyplay.IsRecording())
            {
                EveryplayOverlay.StopRecording();
            }

            if (CurrentGameState == GameState.StoryMode && LevelManager != null && LevelManager.LevelState == global::LevelManager.State.Paused)
            {
                LevelInfo level = Statistics.GetLevelInfo(CurrentLevelName);

                var args = new Dictionary<string, object>();
                args.Add("rank", RankManager.CurrentRank);
                args.Add("level", CurrentLevelName);
                args.Add("first_completion", !level.HasBeenCompleted);
                args.Add("restart_count", TimesRestarted);
                args.Add("rewind_count", LevelManager.TimesRewinded);
                args.Add("crash_count", LevelManager.TimesCrashed);
                Analytics.LogEvent("Level_Aborted", args);
            }

            TransitionManager.StartTransition(TransitionMenuCallback, viewToOpen);
        }

        /// <summary>
        /// Turns the menu camera back on straight away. The menu itself is built over the next
        /// frames.
        /// </summary>
        private void TransitionMenuCallback(bool finished, params object[] values)
        {
            if (finished)
            {
                return;
            }

            CoroutineStarter.Instance.StartCoroutine(ContinueMenuTransitionNextFrame(values[0].ToString()));
            MainMenuCamera.SetCameraEnabled(true);
        }

        private IEnumerator ContinueMenuTransitionNextFrame(string menuView)
        {
            yield return null; //Wait a frame in order to destroy things and update pictures accordingly
            yield return null; //Wait a frame in order to destroy things and update pictures accordingly

            // Builds the menu and opens the requested view, then claims the rewards of completed
            // missions before the transition continues.
            LoadMainMenu();
            ShowStartMenu(menuView);

            foreach (var mission in MissionManager.Instance.CompletedMissions)
            {
                mission.ClaimReward();
            }
            yield return null;
            TransitionManager.ContinueTransition();
        }

        /// <summary>
        /// Always unloads any level or cutscene and the level UI. If a menu UI already exists, it
        /// returns without touching the music flag or the game state. At start-up, setting MainMenu
        /// here is a no-op because that is already the default state.
        /// </summary>
        public void LoadMainMenu()
        {
            TimesRestarted = 0;
            UnloadLevel();
            UnloadCutscene();

            DestroyLevelUI();

            if (_menuUI != null)
            {
                return;
            }

            _musicPlaying = false;

            GameObject gameObject = Object.Instantiate(Resources.Load("Prefabs/UI/MenuUI")) as GameObject;

            if (gameObject != null)
            {
                _menuUI = gameObject.GetComponent<UIManager>();
            }

            CurrentGameState = GameState.MainMenu;
        }

        /// <summary>
        /// Removes any splash and starts menu music only if the "menu" audio set is loaded. The
        /// flag is set either way, so the music is not tried again until a new menu UI is made. The
        /// first call shows the logo instead of viewToOpen.
        /// </summary>
        public void ShowStartMenu(string viewToOpen = "StartMenu")
        {
            if (SplashUI != null)
            {
                Object.Destroy(SplashUI);
            }

            CurrentLevelName = string.Empty;

            if (!_musicPlaying)
            {
                AudioManager.Instance.StopGroup("game_music");
                if (AudioManager.Instance.IsAudioSetLoaded("menu"))
                {
                    AudioManager.Instance.Play2DMusic("menu", "menu_music", true);
                }
                _musicPlaying = true;
            }

            if (_logoShown)
            {
                CoroutineStarter.Instance.StartCoroutine(ShowStartMenuAtEndOfFrame(viewToOpen));
            }
            else
            {
                CoroutineStarter.Instance.StartCoroutine(ShowLogoAtEndOfFrame());
            }
        }

        /// <summary>
        /// Wraps the database connection, asks for a push token with a one-time handler, logs back
        /// into Facebook if it was connected before, and initializes the NetworkManager only if it
        /// is not already initialized.
        /// </summary>
        private void InitializeNetworkServices()
        {
            DatabaseVariable = new DatabaseVariable(DatabaseConnection);

            NotificationManager.NotificationTokenReceivedEvent += NotificationTokenReceived;
            NotificationManager.RegisterForPushNotifications();

            if (Settings.FacebookConnected)
            {
                YetiFacebook.LoginAndRetrieveData();
            }

            if (!NetworkManager.Instance.IsInitialized)
            {
                NetworkManager.Instance.Initialize();
            }
        }

        private void NotificationTokenReceived(NotificationManager.NotificationTokenReceivedArgs eventArgs)
        {
            // Unsubscribes first, so only the first response is handled, whether or not it
            // succeeded.
            NotificationManager.NotificationTokenReceivedEvent -= NotificationTokenReceived;

            if (!eventArgs.Success)
            {
                return;
            }
            Debug.LogWarning("Token: " + eventArgs.NotificationToken);
            Settings.DeviceToken = eventArgs.NotificationToken;
        }

        /// <summary>
        /// The start menu view also brings up the Statistics and Missions panels. Other views open
        /// on their own.
        /// </summary>
        private IEnumerator ShowStartMenuAtEndOfFrame(string viewToOpen)
        {
            yield return new WaitForEndOfFrame();
            _menuUI.ShowUIView(viewToOpen);

            switch (viewToOpen)
            {
                case "StartMenu":
                    _menuUI.ShowUIView("Statistics");
                    _menuUI.ShowUIView("Missions");
                    break;
            }
        }

        private IEnumerator ShowLogoAtEndOfFrame()
        {
            yield return new WaitForEndOfFrame();
            _menuUI.ShowUIView("Logo");
            _logoShown = true;
        }

        /// <summary>
        /// Object.Destroy removes the menu at the end of the frame, not at once as DestroyImmediate
        /// does for levels.
        /// </summary>
        private void UnloadMenuUI()
        {
            if (_menuUI != null)
            {
                Object.Destroy(_menuUI.gameObject);
                _menuUI = null;
            }

            MemoryManager.FreeMemory(MemoryManager.MemoryCleanType.CleanShallow);
        }

        /// <summary>
        /// Only the latest name is kept. It takes effect at the next UpdateLevelUIVisibility run
        /// and does not start one itself.
        /// </summary>
        public void QueueModalDialog(string viewName)
        {
            _queuedModalDialogName = viewName;
        }

        /// <summary>
        /// Raises NotificationReceivedEvent with empty arguments.
        /// </summary>
        public void NotificationReceived()
        {
            OnNotificationReceived(new NotificationReceivedArgs());
        }
    }
}
