using FennoRo.GamePlay;
using UnityEngine;

/// <summary>
/// In-game settings screen. It pauses the level while open and briefly previews the steering wheel
/// when its size changes.
/// </summary>
public class SettingsGameView : SettingsView {
    /// <summary>
    /// Seconds the wheel preview stays visible after the last size change.
    /// </summary>
    private const float WheelVisible = 0.6f;

    private bool _wheelSizeChanged;
    private float _wheelVisibleTimer;
    private float _previousTime;

    public override void Awake() {
        base.Awake();
        GameManager.Instance.Settings.WheelSizeSettingChangedEvent += WheelSizeSettingChangedHandler;
    }

    public override void OnDestroy() {
        base.OnDestroy();
        GameManager.Instance.Settings.WheelSizeSettingChangedEvent -= WheelSizeSettingChangedHandler;
    }

    public override void Update() {
        base.Update();

        if (!_wheelSizeChanged) {
            return;
        }

        // Real time is used because the level is paused while this view is open.
        _wheelVisibleTimer += Time.realtimeSinceStartup - _previousTime;
        _previousTime = Time.realtimeSinceStartup;
        if (_wheelVisibleTimer >= WheelVisible) {
            _wheelVisibleTimer = 0f;
            _wheelSizeChanged = false;
            UIManager.HideUIView("WheelController", true);
        }
    }

    private void WheelSizeSettingChangedHandler(Settings settings, FloatSettingsChangedArgs args) {
        // Every change restarts the timer, so dragging the slider keeps the preview visible. The
        // preview is shown only once per burst of changes.
        _wheelVisibleTimer = 0f;
        if (_wheelSizeChanged) {
            return;
        }

        _wheelSizeChanged = true;
        _previousTime = Time.realtimeSinceStartup;
        UIManager.ShowUIView("WheelController");
    }

    protected override void Show(UIViewVisibilityState previousVisibilityState) {
        base.Show(previousVisibilityState);
        GameManager.Instance.LevelManager.YetiPlayer.YetiInput.DisableControllInput();
        GameManager.Instance.LevelManager.SetState(LevelManager.State.PausedWithModalView);
    }

    /// <summary>
    /// Resumes play by undoing Show in reverse. It also clears any pending wheel preview so it
    /// cannot linger.
    /// </summary>
    public override void OnBackButtonClicked() {
        if (UIManager == null) {
            return;
        }
        
        UIManager.HideUIView(Name, true);
        
        _wheelVisibleTimer = 0f;
        _wheelSizeChanged = false;
        
        GameManager.Instance.LevelManager.YetiPlayer.YetiInput.EnableControllInput();
        GameManager.Instance.LevelManager.SetState(LevelManager.State.Playing);
    }
}
