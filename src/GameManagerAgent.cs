/*
 * Bootstraps the game from a persistent object. Awake initializes the GameManager singleton, hands
 * it the splash UI and initializes analytics; Start initializes ads, opens an analytics session
 * and starts a coroutine that loads the main menu and shows the intro video. Afterwards it
 * forwards Update and OnGUI to the GameManager and AudioManager singletons each frame.
 */
using System.Collections;
using RalviTra.Library.Audio;
using RalviTra.Library.Utilities;
using UnityEngine;
using FennoRo.GamePlay;

public class GameManagerAgent : MonoBehaviour
{
    public const string VungleAppId = "YOUR_VUNGLE_APP_ID";

    [SerializeField]
    private GameObject _splashUI;

    public void Awake()
    {
        // Keeps the object across scene loads, so the per-frame forwarding keeps running.
        DontDestroyOnLoad(this);

        // Initialize runs before SplashUI is assigned.
        GameManager.Instance.Initialize();
        GameManager.Instance.SplashUI = _splashUI;
        Analytics.Initialize();
    }

    public void Start()
    {
        VungleManager.Initialize(VungleAppId);
        Analytics.StartSession();
        StartCoroutine(Initialize());
    }

    private IEnumerator Initialize()
    {
        //for splash screen
        yield return new WaitForEndOfFrame();

        // This runs after the end of the first frame following Start.
        GameManager.Instance.LoadMainMenu();

        GameManager.Instance.NativeBridge.ShowIntroVideo();
    }

    public void Update()
    {
        GameManager.Instance.Update();

        AudioManager.Instance.Update();
    }

    public void OnGUI()
    {
        GameManager.Instance.OnGUI();
    }
}
