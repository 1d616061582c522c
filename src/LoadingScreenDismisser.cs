using UnityEngine;
using FennoRo.GamePlay;

/// <summary>
/// The full-screen tap area of the loading screen. The screen fades in from the white transition
/// at once; when the level behind it has loaded, a tap closes it and starts the level.
/// </summary>
public class LoadingScreenDismisser : MonoBehaviour
{
    public GameObject TapToStartLabel;

    private bool _levelLoaded;

    public void Awake()
    {
        TapToStartLabel.SetActive(false);
        GameManager.Instance.LevelLoadedEvent += LevelLoadedEvent;
    }

    public void Start()
    {
        // The transition pauses fully white at its halfway point, where the loading screen is
        // made; going on fades in on the loading screen while the level loads behind it.
        GameManager.Instance.TransitionManager.ContinueTransition();
    }

    public void OnDestroy()
    {
        GameManager.Instance.LevelLoadedEvent -= LevelLoadedEvent;
    }

    private void LevelLoadedEvent(GameManager gameManager, LevelLoadedEventArgs eventArgs)
    {
        _levelLoaded = true;
        TapToStartLabel.SetActive(true);
    }

    /// <summary>
    /// Sent by NGUI when the tap area is tapped. Taps before the level has loaded are ignored.
    /// </summary>
    public void OnClick()
    {
        if (!_levelLoaded)
        {
            return;
        }

        GameManager.Instance.DestroyLoadingUI(true);
    }
}
