/*
 * Binds the settings screen's sliders and buttons to the shared settings object reached through
 * the game manager. Start copies the stored values into the widgets, subscribes to input-type
 * changes and only then sets the initialized flag, so slider callbacks raised while the widgets
 * are filled return without writing back. Each Show picks the gyro or wheel sub-panel from the
 * current input type, shows the matching language button and dims the unselected input button.
 * Later input-type changes reach the same helpers through the subscribed handler. Back, or Escape,
 * restores the start menu group of views and hides this one.
 */
using RalviTra.Library.Audio;
using UnityEngine;
using FennoRo.GamePlay;

public class SettingsView : NGUIView
{
    public GameObject GyroSettings;
    public GameObject WheelSettings;
    public Transform InputSettingsBackground;

    public UISlider MusicSlider;
    public UISlider SoundSlider;
    public UIButton GyroControlsButton;
    public UIButton TouchControlsButton;
    public UISlider HandModeSlider;
    public UISlider WheelSizeSlider;
    public UISlider AccelerometerSensitivitySlider;
    public UIPanel MainPanel;

    public GameObject EnglishButton;
    public GameObject DutchButton;

    /// <summary>
    /// False until Start has assigned every slider value; the slider and hand-mode callbacks check
    /// it and return early, so programmatic slider changes during setup are not stored as user
    /// choices.
    /// </summary>
    private bool _isInitialized = false;

    /// <summary>
    /// Each missing inspector reference is reported with an error log naming the field and this
    /// object; logging does not halt setup, so later uses of that field still dereference null.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        if (MusicSlider == null)
        {
            Debug.LogError("Error in SettingsView: Music slider not set in the inspector.", gameObject);
        }
        if (SoundSlider == null)
        {
            Debug.LogError("Error in SettingsView: Sound slider not set in the inspector.", gameObject);
        }
        if (GyroControlsButton == null)
        {
            Debug.LogError("Error in SettingsView: GyroControlsButton not set in the inspector.", gameObject);
        }
        if (TouchControlsButton == null)
        {
            Debug.LogError("Error in SettingsView: TouchControlsButton not set in the inspector.", gameObject);
        }
        if (HandModeSlider == null)
        {
            Debug.LogError("Error in SettingsView: HandModeSlider not set in the inspector.", gameObject);
        }
        if (WheelSizeSlider == null)
        {
            Debug.LogError("Error in SettingsView: WheelSizeSlider not set in the inspector.", gameObject);
        }
        if (AccelerometerSensitivitySlider == null)
        {
            Debug.LogError("Error in SettingsView: AccelerometerSensitivitySlider not set in the inspector.", gameObject);
        }
        if (MainPanel == null)
        {
            Debug.LogError("Error in SettingsView: MainPanel not set in the inspector.", gameObject);
        }
        if (EnglishButton == null)
        {
            Debug.LogError("Error in SettingsView: EnglishButton not set in the inspector.", gameObject);
        }
        if (DutchButton == null)
        {
            Debug.LogError("Error in SettingsView: DutchButton not set in the inspector.", gameObject);
        }
    }

    public override void Start()
    {
        base.Start();
        if (GyroSettings == null)
        {
            Debug.LogError("Error in SettingsGameView: GyroSettings not assigned in the inspector.", gameObject);
        }
        if (WheelSettings == null)
        {
            Debug.LogError("Error in SettingsGameView: WheelSettings not assigned in the inspector.", gameObject);
        }
        if (InputSettingsBackground == null)
        {
            Debug.LogError("Error in SettingsGameView: InputSettingsBackground not assigned in the inspector.", gameObject);
        }

        // Widgets are filled from the stored settings before the initialized flag is set, so these
        // assignments cannot feed back into the settings.
        this.AccelerometerSensitivitySlider.sliderValue = GameManager.Instance.Settings.AccelerometerSensitivity;
        this.WheelSizeSlider.sliderValue = GameManager.Instance.Settings.WheelSize;
        this.MusicSlider.sliderValue = GameManager.Instance.Settings.MusicVolume;
        this.SoundSlider.sliderValue = GameManager.Instance.Settings.SoundVolume;
        // Hand mode maps onto a two-position slider: RightHand gives 1 and any other value gives
        // 0, matching the 0.5 split that HandModeUpdated reads back.
        this.HandModeSlider.sliderValue = GameManager.Instance.Settings.HandMode == Settings.HandType.RightHand ? 1 : 0;

        // Paired with the removal in OnDestroy; both go through the game manager singleton.
        GameManager.Instance.Settings.InputChangedEvent += this.InputTypeChangedHandler;
        // Set last, after all slider values are assigned.
        _isInitialized = true;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        GameManager.Instance.Settings.InputChangedEvent -= this.InputTypeChangedHandler;
    }

    public override void Update()
    {
        base.Update();

        // Acts only while the view is fully visible; GetKey reports the key as held on every
        // frame, not just the frame it was pressed.
        if (VisibilityState == UIViewVisibilityState.Visible && Input.GetKey(KeyCode.Escape))
        {
            this.OnBackButtonClicked();
        }
    }

    public virtual void OnBackButtonClicked()
    {
        // The sound plays before the null check, so it is heard even when no UI manager is set.
        AudioManager.Instance.Play2DSoundFx("menu", "snowcracking");

        if (this.UIManager == null)
        {
            return;
        }

        // Shows the three views that StartMenuView hides when it opens settings, then hides this
        // view.
        this.UIManager.ShowUIView("StartMenu");
        this.UIManager.ShowUIView("Statistics");
        this.UIManager.ShowUIView("Missions");
        this.UIManager.HideUIView(this.Name, true);
    }

    protected override void Show(UIViewVisibilityState previousVisibilityState)
    {
        base.Show(previousVisibilityState);

        // Input types other than gyro and wheel leave both sub-panels as they were last set.
        switch (GameManager.Instance.Settings.InputType)
        {
            case Settings.InputControllers.GyroController:
                ShowGyroSettings();
                break;
            case Settings.InputControllers.WheelController:
                ShowWheelSettings();
                break;
        }
        // Language buttons and input-button alpha are refreshed on every show, because the
        // settings may have changed while the view was hidden.
        ShowLanguageButton();
        UpdateInputButtonTransparency();

        AudioManager.Instance.Play2DSoundFx("menu", "snowcracking");
    }

    /// <summary>
    /// Slider callback; before Start finishes it returns without touching the settings.
    /// </summary>
    public void OnAccelerometerSensitivityChange(float val)
    {
        if (!_isInitialized)
        {
            return;
        }
        GameManager.Instance.Settings.AccelerometerSensitivity = val;
    }

    public void OnWheelSizeChange(float val)
    {
        if (!_isInitialized)
        {
            return;
        }
        GameManager.Instance.Settings.WheelSize = val;
    }

    /// <summary>
    /// Writes only the setting; the panel and button refresh happens in InputTypeChangedHandler
    /// when InputChangedEvent arrives.
    /// </summary>
    public void OnGyroButtonClicked()
    {
        GameManager.Instance.Settings.InputType = Settings.InputControllers.GyroController;        
    }

    public void OnTouchButtonClicked()
    {
        GameManager.Instance.Settings.InputType = Settings.InputControllers.WheelController;
    }

    /// <summary>
    /// Toggles the slider between its two ends: any value below 1 (for example 0 or 0.7) becomes 1,
    /// and exactly 1 becomes 0. HandModeUpdated then stores the result.
    /// </summary>
    public void HandModePressed()
    {
        if (!_isInitialized)
        {
            return;
        }
        this.HandModeSlider.sliderValue = HandModeSlider.sliderValue < 1 ? 1 : 0;
        this.HandModeUpdated();
    }

    public void HandModeUpdated()
    {
        if (!_isInitialized)
        {
            return;
        }
        // Splits at 0.5: for example 0.3 or 0.5 gives LeftHand and 0.8 gives RightHand.
        if (this.HandModeSlider.sliderValue <= 0.5f)
        {
            GameManager.Instance.Settings.HandMode = Settings.HandType.LeftHand;
        }
        else
        {
            GameManager.Instance.Settings.HandMode = Settings.HandType.RightHand;
        }
    }

    /// <summary>
    /// Only the gyro and wheel cases do anything; other input values leave the buttons and panels
    /// unchanged.
    /// </summary>
    private void InputTypeChangedHandler(Settings settings, InputChangedArgs args)
    {
        switch (args.NewInput)
        {
            case Settings.InputControllers.GyroController:
                UpdateInputButtonTransparency();
                ShowGyroSettings();
                break;
            case Settings.InputControllers.WheelController:
                UpdateInputButtonTransparency();
                ShowWheelSettings();
                break;
        }
    }

    /// <summary>
    /// The selected input's button gets full alpha and the other gets alpha 0.5; any type other
    /// than gyro counts as wheel here. Both buttons then apply the new default color through
    /// UpdateColor.
    /// </summary>
    private void UpdateInputButtonTransparency()
    {
        if (GameManager.Instance.Settings.InputType == Settings.InputControllers.GyroController)
        {
            this.TouchControlsButton.defaultColor = new Color(1, 1, 1, 0.5f);
            this.GyroControlsButton.defaultColor = new Color(1, 1, 1, 1f);
        }
        else
        {
            this.TouchControlsButton.defaultColor = new Color(1, 1, 1, 1f);
            this.GyroControlsButton.defaultColor = new Color(1, 1, 1, 0.5f);
        }
        this.TouchControlsButton.UpdateColor(true, true);
        this.GyroControlsButton.UpdateColor(true, true);
    }

    /// <summary>
    /// Mirrors the shared background by forcing a negative x scale; Abs keeps the magnitude, so
    /// repeated calls don't flip it back (x 2 becomes -2, and -2 stays -2).
    /// </summary>
    private void ShowGyroSettings()
    {
        var scale = this.InputSettingsBackground.localScale;
        scale.x = -Mathf.Abs(scale.x);
        this.InputSettingsBackground.localScale = scale;

        this.GyroSettings.SetActive(true);
        this.WheelSettings.SetActive(false);
    }

    /// <summary>
    /// Forces a positive x scale with the same magnitude, for example -2 becomes 2, undoing the
    /// mirror from ShowGyroSettings.
    /// </summary>
    private void ShowWheelSettings()
    {
        var scale = this.InputSettingsBackground.localScale;
        scale.x = Mathf.Abs(scale.x);
        this.InputSettingsBackground.localScale = scale;

        this.GyroSettings.SetActive(false);
        this.WheelSettings.SetActive(true);
    }

    /// <summary>
    /// Slider callback; before Start finishes it returns without touching the settings.
    /// </summary>
    public void OnSoundVolumeChange(float val)
    {
        if (!_isInitialized)
        {
            return;
        }
        GameManager.Instance.Settings.SoundVolume = val;
        
    }

    public void OnMusicVolumeChange(float val)
    {
        if (!_isInitialized)
        {
            return;
        }
        GameManager.Instance.Settings.MusicVolume = val;
    }

    /// <summary>
    /// Toggles between Dutch and English; any other language value is left as it is. Either way the
    /// visible button is then refreshed.
    /// </summary>
    public void LanguageButtonPressed()
    {
        switch (GameManager.Instance.Settings.CurrentLanguage)
        {
            case Settings.Language.Dutch:
                GameManager.Instance.Settings.CurrentLanguage = Settings.Language.English;
                break;
            case Settings.Language.English:
                GameManager.Instance.Settings.CurrentLanguage = Settings.Language.Dutch;
                break;
        }

        this.ShowLanguageButton();
    }

    /// <summary>
    /// Shows only the button matching the current language; for other language values both buttons
    /// keep their last state.
    /// </summary>
    private void ShowLanguageButton()
    {
        switch (GameManager.Instance.Settings.CurrentLanguage)
        {
            case Settings.Language.Dutch:
                this.EnglishButton.SetActive(false);
                this.DutchButton.SetActive(true);
                break;
            case Settings.Language.English:
                this.EnglishButton.SetActive(true);
                this.DutchButton.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Opens an external page through Application.OpenURL, which hands the link to the platform's
    /// browser.
    /// </summary>
    public void OnPrivacyPressed()
    {
        Application.OpenURL("http://www.studio.example/storage/privacy.html");
    }

    public void OnTermsPressed()
    {
        Application.OpenURL("http://www.studio.example/storage/terms.html"); 
    }

    public void OnFeedbacktPressed()
    {
        Application.OpenURL("http://www.studio.example/storage/ysgfeedback.html"); 
    }
}
