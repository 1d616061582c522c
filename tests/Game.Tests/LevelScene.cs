using System;
using System.Collections.Generic;
using System.Reflection;
using FennoRo.GamePlay;
using UnityEngine;
using Xunit;
using static GameFixture;
using Object = UnityEngine.Object;

/// <summary>
/// A story level scene (C01L01...) as Unity would load it, for tests. The scenes are not shipped
/// and the engine stand-in loads nothing, so this builds what a level scene holds, with the
/// project's own components and their serialized fields, at the moment the game asks for the scene
/// (Application.LevelLoadRequested, raised by LoadLevelAdditiveAsync):
///   one root named after the scene holding the LevelManager (UnloadLevel destroys that object, so
///   everything of the scene lies under it), the GameCamera (Camera, RewindEffect, PostRewindEffect),
///   the YetiPlayer with its parts (body, limb rigidbodies and joints, head with YetiHeadCrash,
///   feet, the Snowboard with YetiSnowboard, SnowboardEffects, nose and tail SurfaceTriggers, the
///   renderers and lists YetiAppearanceManager binds, YetiLanding), and the Start and End checkpoints.
/// Everything else is the game's own code.
///
/// Use:
///   LevelScene scene = LevelScene.Play(fixture, 1, 2);   // boots, loads C01L02 and taps the loading screen: Playing
/// or, to drive the start yourself (e.g. a tap on a level button):
///   LevelScene scene = LevelScene.Expect("C01L02");      // builds the scene when the game loads it
///   ...the game's own call that loads the level...
///   scene.WaitUntilReady();                              // Ready, level UI made, "tap to start" shown
///   scene.TapLoadingScreen();                            // LoadingScreenDismisser.OnClick: Playing
///   LevelScene.BackToMenu();                             // at the end: the game back in the menu
/// LevelUI() and MenuUI() find the level and menu UIManagers; ExpectCutscene builds a chapter's
/// cutscene scene the same way.
/// </summary>
public sealed class LevelScene
{
    private static LevelScene _expected;

    private string _sceneName;

    /// <summary>The scene's root, named after the scene; it holds the LevelManager.</summary>
    public GameObject Root { get; private set; }

    public LevelManager LevelManager { get; private set; }

    public YetiPlayer YetiPlayer { get; private set; }

    public GameCamera GameCamera { get; private set; }

    public Checkpoint Start { get; private set; }

    public Checkpoint End { get; private set; }

    /// <summary>
    /// Boots the game if needed and plays a story level the way the level select does for a level
    /// past the first (the first plays its cutscene, then this same call): story mode,
    /// TransitionToLevel with the loading screen, the scene's objects, Ready, the loading screen's
    /// tap, Playing. Returns once the level is Playing and the transition has ended.
    /// </summary>
    public static LevelScene Play(GameFixture fixture, int chapter, int level)
    {
        fixture.Boot();
        LevelScene scene = Expect(string.Format("C{0:D2}L{1:D2}", chapter, level));
        GameManager.Instance.CurrentGameState = GameManager.GameState.StoryMode;
        Assert.True(GameManager.Instance.TransitionToLevel(chapter, level, true));
        scene.WaitUntilReady();
        scene.TapLoadingScreen();
        return scene;
    }

    /// <summary>
    /// Builds the scene's objects the next time the game loads the named scene. One scene is
    /// expected at a time: this replaces an earlier expectation that no load met (a failed test's).
    /// </summary>
    public static LevelScene Expect(string sceneName)
    {
        if (_expected != null)
        {
            Application.LevelLoadRequested -= _expected.OnLevelLoadRequested;
        }
        _expected = new LevelScene { _sceneName = sceneName };
        Application.LevelLoadRequested += _expected.OnLevelLoadRequested;
        return _expected;
    }

    /// <summary>
    /// Runs frames until the scene is loaded, the level is Ready, the transition has faded in on
    /// the loading screen and the loading screen shows its "tap to start".
    /// </summary>
    public void WaitUntilReady()
    {
        GameFixture.RunUntil(() => LevelManager != null && LevelManager.LevelState == LevelManager.State.Ready
            && !GameManager.Instance.TransitionManager.TransitionInProgress
            && LoadingScreen() != null && LoadingScreen().TapToStartLabel.activeSelf);
    }

    /// <summary>
    /// The player's tap on the loading screen (NGUI sends OnClick to its tap area), then a frame.
    /// </summary>
    public void TapLoadingScreen()
    {
        LoadingScreen().OnClick();
        Assert.Equal(LevelManager.State.Playing, LevelManager.LevelState);
        EngineLoop.RunFrame();
    }

    /// <summary>
    /// Back to the start menu the way the in-game menu's button goes (TransitionToMenu), then frames
    /// until the level is unloaded and the start menu is shown, as the other test classes expect the
    /// game. Does nothing when no level is loaded.
    /// </summary>
    public static void BackToMenu()
    {
        if (GameManager.Instance.LevelManager == null)
        {
            return;
        }
        GameManager.Instance.TransitionToMenu();
        GameFixture.RunUntil(() => GameManager.Instance.LevelManager == null && MenuShows("StartMenu")
            && !GameManager.Instance.TransitionManager.TransitionInProgress);
    }

    /// <summary>
    /// The menu UI stands and shows the view: Visible, and its Show has run (NGUIView.Show turns the
    /// view's panel on).
    /// </summary>
    public static bool MenuShows(string viewName)
    {
        if (MenuUI() == null)
        {
            return false;
        }
        UIView view = MenuUI().GetUIView(viewName);
        PropertyInfo state = typeof(UIView).GetProperty("VisibilityState", BindingFlags.Instance | BindingFlags.NonPublic);
        return (UIViewVisibilityState)state.GetValue(view) == UIViewVisibilityState.Visible && view.transform.Find("Panel").gameObject.activeSelf;
    }

    /// <summary>The level UI (Prefabs/UI/LevelUI) while it stands.</summary>
    public static UIManager LevelUI()
    {
        return FindUI("Stats");
    }

    /// <summary>The menu UI (Prefabs/UI/MenuUI) while it stands.</summary>
    public static UIManager MenuUI()
    {
        return FindUI("StartMenu");
    }

    private static UIManager FindUI(string viewName)
    {
        foreach (Object ui in Object.FindObjectsOfType(typeof(UIManager)))
        {
            if (((UIManager)ui).GetUIView(viewName) != null)
            {
                return (UIManager)ui;
            }
        }
        return null;
    }

    /// <summary>
    /// A chapter's cutscene scene, built when the game loads it: the object with the
    /// CutsceneManager and the cutscene's animation, whose clip lasts the given seconds. The
    /// cutscene's own audio set is not shipped; the game set holds the cutscene music.
    /// </summary>
    public static void ExpectCutscene(string sceneName, float seconds)
    {
        Action<string> build = null;
        build = name =>
        {
            if (name != sceneName)
            {
                return;
            }
            Application.LevelLoadRequested -= build;
            GameObject root = new GameObject(sceneName);
            root.SetActive(false);
            Animation animation = root.AddComponent<Animation>();
            animation.clip = new AnimationClip { name = sceneName, length = seconds };
            Child(root, "Overlay").AddComponent<CutsceneAnimationEvents>();
            CutsceneManager cutscene = root.AddComponent<CutsceneManager>();
            cutscene.Animation = animation;
            cutscene.AudioData = Resources.Load<TextAsset>("Audio/Game");
            root.SetActive(true);
        };
        Application.LevelLoadRequested += build;
    }

    /// <summary>The loading screen's tap area, while the loading screen stands.</summary>
    public static LoadingScreenDismisser LoadingScreen()
    {
        return Object.FindObjectOfType(typeof(LoadingScreenDismisser)) as LoadingScreenDismisser;
    }

    private void OnLevelLoadRequested(string sceneName)
    {
        if (sceneName != _sceneName)
        {
            return;
        }
        Application.LevelLoadRequested -= OnLevelLoadRequested;
        _expected = null;
        Build();
    }

    /// <summary>
    /// The scene's objects, made inactive and activated at once as a loaded scene is, so every
    /// Awake finds the whole scene.
    /// </summary>
    private void Build()
    {
        Root = new GameObject(_sceneName);
        Root.SetActive(false);

        GameObject cameraObject = Child(Root, "GameCamera");
        cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<RewindEffect>();
        cameraObject.AddComponent<PostRewindEffect>();
        GameCamera = cameraObject.AddComponent<GameCamera>();
        // A level's camera averages at least its newest offset; with none it would average an empty queue.
        GameCamera.OffsetQueueCount = 1;

        YetiPlayer = BuildYeti(Child(Root, "YetiPlayer"));

        Start = BuildCheckpoint("Start", Checkpoint.CheckpointType.Start, new Vector3(0f, 0f, 2f));
        End = BuildCheckpoint("End", Checkpoint.CheckpointType.End, new Vector3(500f, -100f, 2f));

        LevelManager = Root.AddComponent<LevelManager>();
        LevelManager.GameCamera = GameCamera;

        Root.SetActive(true);
    }

    private Checkpoint BuildCheckpoint(string name, Checkpoint.CheckpointType type, Vector3 position)
    {
        GameObject checkpointObject = Child(Root, name);
        checkpointObject.transform.position = position;
        checkpointObject.AddComponent<BoxCollider>().isTrigger = true;
        Checkpoint checkpoint = checkpointObject.AddComponent<Checkpoint>();
        checkpoint.Type = type;
        return checkpoint;
    }

    /// <summary>
    /// The yeti a level scene holds, on the given object (the free ride scene holds the same).
    /// </summary>
    internal static YetiPlayer BuildYeti(GameObject yeti)
    {
        yeti.tag = "Player";

        // The body: the main rigidbody, with the head (YetiHeadCrash freezes its parent's body).
        GameObject body = Child(yeti, "Body");
        body.tag = "Player";
        Rigidbody mainRigidbody = body.AddComponent<Rigidbody>();
        body.AddComponent<BoxCollider>();
        ConfigurableJoint spine = body.AddComponent<ConfigurableJoint>();
        GameObject head = Child(body, "Head");
        head.AddComponent<SphereCollider>();
        YetiHeadCrash headCrash = head.AddComponent<YetiHeadCrash>();

        // Limbs: one rigidbody and joint each.
        List<Rigidbody> limbBodies = new List<Rigidbody>();
        Yeti.ConfigJoints left = Limbs(yeti, "Left", limbBodies);
        Yeti.ConfigJoints right = Limbs(yeti, "Right", limbBodies);
        headCrash.GameObjectsToFreeze = limbBodies;

        // The snowboard, with its nose and tail surface triggers and its effects.
        GameObject board = Child(yeti, "Snowboard");
        board.tag = "Snowboard";
        board.AddComponent<Rigidbody>();
        BoxCollider boardCollider = board.AddComponent<BoxCollider>();
        boardCollider.sharedMaterial = new PhysicMaterial();
        YetiSnowboard snowboard = board.AddComponent<YetiSnowboard>();
        snowboard.PhysicMaterial = boardCollider;
        snowboard.NoseSurface = Surface(board, "Nose");
        snowboard.TailSurface = Surface(board, "Tail");
        SnowboardEffects effects = board.AddComponent<SnowboardEffects>();
        effects.SnowPuffEmitter = Particles(board, "SnowPuff");
        effects.GrindMetalEmitter = Particles(board, "GrindMetal");
        effects.GrindWoodEmitter = Particles(board, "GrindWood");
        effects.GrindStoneEmitter = Particles(board, "GrindStone");
        effects.GrindIceEmitter = Particles(board, "GrindIce");
        effects.WaterTrailEmitter = Particles(board, "WaterTrail");
        GameObject boardModel = Child(board, "SimpleSnowboard");
        boardModel.AddComponent<MeshRenderer>();

        // The looks: a skin with its head, the emotions, the boards, scarf and trail.
        YetiAppearanceManager appearance = yeti.AddComponent<YetiAppearanceManager>();
        appearance.SkinRenderer = Child(yeti, "SkinModel").AddComponent<SkinnedMeshRenderer>();
        appearance.ScarfBaseRenderer = Child(yeti, "Scarf").AddComponent<MeshRenderer>();
        appearance.ScarfTrailRenderer = Child(yeti, "ScarfTrail").AddComponent<MeshRenderer>();
        appearance.TrailRenderer = Child(yeti, "Trail").AddComponent<MeshRenderer>();
        appearance.SnowboardMaterial = new Material(new Shader());
        appearance.Skins.Add(new YetiAppearanceManager.Skin
        {
            Name = "Yeti",
            SkinRenderer = Child(yeti, "YetiSkin").AddComponent<SkinnedMeshRenderer>(),
            SkinHeadRenderer = Child(yeti, "YetiHead").AddComponent<SkinnedMeshRenderer>()
        });
        appearance.Emotions.Add(new YetiAppearanceManager.Emotion { Name = "Default", MaterialOffset = Vector2.zero });
        appearance.Snowboards.Add(new YetiAppearanceManager.Snowboard { Name = "SimpleSnowboard", BoardObject = boardModel });

        YetiLanding landing = yeti.AddComponent<YetiLanding>();
        landing.HardLandingParticleSystem = Particles(yeti, "HardLanding");
        landing.SnowRainParticleSystem = Particles(yeti, "SnowRain");

        YetiPlayer player = yeti.AddComponent<YetiPlayer>();
        player.MainRigidbody = mainRigidbody;
        player.LeftFootRigidbody = left.Foot.GetComponent<Rigidbody>();
        player.RightFootRigidbody = right.Foot.GetComponent<Rigidbody>();
        player.Spine = spine;
        player.LeftJoints = left;
        player.RightJoints = right;
        player.LeftJointInfo = new Yeti.JointInfo();
        player.RightJointInfo = new Yeti.JointInfo();
        player.UpJointInfo = new Yeti.JointInfo();
        player.DownJointInfo = new Yeti.JointInfo();
        player.RotationInputMin = 0.1f;
        player.RotationInputMax = 0.9f;
        player.JointBreakForce = 100f;
        player.JointBreakTorque = 100f;
        player.CrashJointLimitValue = 30f;
        player.YetiLanding = landing;
        player.YetiHeadCrash = headCrash;
        player.SnowboardEffects = effects;
        return player;
    }

    /// <summary>
    /// The arm and leg joints of one side ("Left", "Right").
    /// </summary>
    private static Yeti.ConfigJoints Limbs(GameObject yeti, string side, List<Rigidbody> bodies)
    {
        return new Yeti.ConfigJoints
        {
            LowerArm = Limb(yeti, side + "LowerArm", bodies),
            UpperArm = Limb(yeti, side + "UpperArm", bodies),
            UpperLeg = Limb(yeti, side + "UpperLeg", bodies),
            LowerLeg = Limb(yeti, side + "LowerLeg", bodies),
            Foot = Limb(yeti, side + "Foot", bodies)
        };
    }

    private static ConfigurableJoint Limb(GameObject yeti, string name, List<Rigidbody> bodies)
    {
        GameObject limb = Child(yeti, name);
        bodies.Add(limb.AddComponent<Rigidbody>());
        return limb.AddComponent<ConfigurableJoint>();
    }

    private static SurfaceTrigger Surface(GameObject board, string name)
    {
        GameObject surface = Child(board, name);
        surface.AddComponent<BoxCollider>().isTrigger = true;
        return surface.AddComponent<SurfaceTrigger>();
    }

    private static ParticleSystem Particles(GameObject parent, string name)
    {
        return Child(parent, name).AddComponent<ParticleSystem>();
    }
}
