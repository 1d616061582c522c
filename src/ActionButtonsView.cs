/*
 * Drives the in-level pause, play and flux rocket buttons. Awake subscribes to the game manager's
 * level-loaded event and to the inventory's flux rocket updates. It also hooks the current level's
 * state-change event if a level already exists, and each level loaded later is hooked through
 * LevelLoadedEvent. Every level state change and every Show recomputes whether pause or play is
 * visible, while the flux button follows the inventory count.
 */
using RalviTra.Library.Utilities;
using FennoRo.GamePlay;
using UnityEngine;

public class ActionButtonsView : NGUIView
{
    public UIButton PauseButton;
    public UIButton PlayButton;
    public UIButton FluxButton;
    public UILabel FluxAmountLabel;

    

    public override void OnDestroy()
    {
        base.OnDestroy();
        
        GameManager.Instance.LevelLoadedEvent -= LevelLoadedEvent;
        GameManager.Instance.Inventory.FluxRocketsUpdatedEvent -= OnFluxRocketAmountChanged;
    }

    public override void Awake()
    {
        base.Awake();

        if (PauseButton == null)
        {
            Debug.LogError("Error in ActionButtonsView: PauseButton not set in the inspector.", gameObject);
        }
        if (PlayButton == null)
        {
            Debug.LogError("Error in ActionButtonsView: PlayButton not set in the inspector.", gameObject);
        }
        if (FluxButton == null)
        {
            Debug.LogError("Error in ActionButtonsView: FluxButton not set in the inspector.", gameObject);
        }
        if (FluxAmountLabel == null)
        {
            Debug.LogError("Error in ActionButtonsView: FluxAmountLabel not set in the inspector.", gameObject);
        }

        GameManager.Instance.LevelLoadedEvent += LevelLoadedEvent;
        if (GameManager.Instance.LevelManager != null)
        {
            GameManager.Instance.LevelManager.LevelStateChangedEvent += OnLevelStateChanged;
        }
        GameManager.Instance.Inventory.FluxRocketsUpdatedEvent += OnFluxRocketAmountChanged;
    }

    private void LevelLoadedEvent(GameManager gameManager, LevelLoadedEventArgs eventArgs)
    {
        // Awake can only hook a level that already exists, so later levels are hooked here; the
        // matching unhook happens when that level reaches Finished.
        GameManager.Instance.LevelManager.LevelStateChangedEvent += OnLevelStateChanged;
    }

    private void OnFluxRocketAmountChanged(Inventory inventory, Inventory.InventoryAmountChangedEventArgs eventArgs)
    {
        UpdateFluxButton(eventArgs.NewAmount);
    }

    protected override void Show(UIViewVisibilityState previousVisibilityState)
    {
        base.Show(previousVisibilityState);
        UpdateButtonStates();
        UpdateFluxButton(GameManager.Instance.Inventory.AvailableFluxRockets);
    }

    private void OnLevelStateChanged(LevelManager level, LevelStateChangedEventArgs eventArgs)
    {
        UpdateButtonStates();
        // OnDestroy removes only the game manager and inventory handlers, so this is the one place
        // where the level handler is removed.
        if (eventArgs.NewState == LevelManager.State.Finished)
        {
            GameManager.Instance.LevelManager.LevelStateChangedEvent -= OnLevelStateChanged;
        }
    }

    private void UpdateButtonStates()
    {
        // Both pause states count. After the pause button or a modal pause, Play is shown and
        // Pause is hidden; any other state shows Pause only.
        bool isLevelPausedThruButton = GameManager.Instance.LevelManager.LevelState == LevelManager.State.Paused || GameManager.Instance.LevelManager.LevelState == LevelManager.State.PausedWithModalView;

        // Each button is both disabled and deactivated, and the two get opposite values, so
        // exactly one of the pair is on screen.
        PlayButton.isEnabled = isLevelPausedThruButton;
        PlayButton.gameObject.SetActive(isLevelPausedThruButton);

        PauseButton.isEnabled = !isLevelPausedThruButton;
        PauseButton.gameObject.SetActive(!isLevelPausedThruButton);
    }

    public void PauseButtonPressed()
    {
        GameManager.Instance.LevelManager.SetState(LevelManager.State.Paused);
    }

    public void PlayButtonPressed()
    {
        GameManager.Instance.LevelManager.SetState(LevelManager.State.Playing);
    }

    public void FluxPressed()
    {
        GameManager.Instance.LevelManager.YetiPlayer.UseFluxRocket();
    }

    private void UpdateFluxButton(int amount)
    {
        // A count of zero hides the whole button and leaves its label as it was. Otherwise the
        // count is formatted in the current culture with group separators, for example 1234 as
        // 1,234 in English.
        if (amount == 0)
        {
            FluxButton.gameObject.SetActive(false);
        }
        else
        {
            FluxAmountLabel.text = string.Format("{0:n0}", amount);
            FluxButton.gameObject.SetActive(true);
        }
    }
}
