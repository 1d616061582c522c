using System;
using RalviTra.Library.Audio;
using RalviTra.Library.Localization;
using RalviTra.Library.Social.Facebook;
using UnityEngine;
using FennoRo.Network;

namespace FennoRo.GamePlay {
    /// <summary>
    /// Game settings for the game FennoRo!
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Different input controllers constants
        /// </summary>
        public enum InputControllers {
            /// <summary>
            /// The wheel controller
            /// </summary>
            WheelController = 0,
            /// <summary>
            /// The gyro controller
            /// </summary>
            GyroController = 1
        }

        /// <summary>
        /// Data container constants
        /// </summary>
        public enum SettingOptions {
            /// <summary>
            /// The type of input option
            /// </summary>
            InputType = 0,
            /// <summary>
            /// The accelerometer sensitivity option
            /// </summary>
            AccelerometerSensitivity = 1,
            /// <summary>
            /// The wheel size option
            /// </summary>
            WheelSize = 2,
            /// <summary>
            /// The music volume option
            /// </summary>
            MusicVolume = 3,
            /// <summary>
            /// The sound volume option
            /// </summary>
            SoundVolume = 4
        }

        /// <summary>
        /// Hand Mode constants
        /// </summary>
        public enum HandType {
            /// <summary>
            /// Left hand
            /// </summary>
            LeftHand = 0,
            /// <summary>
            /// Right hand
            /// </summary>
            RightHand = 1
        }

        /// <summary>
        /// Language constants
        /// </summary>
        public enum Language {
            /// <summary>
            /// English language
            /// </summary>
            English = 0,
            /// <summary>
            /// Dutch language
            /// </summary>
            Dutch = 1
        }

        /// <summary>
        /// Input changing event
        /// </summary>
        public delegate void InputChangedEventHandler(Settings settings, InputChangedArgs args);
        /// <summary>
        /// Hand mode changed event
        /// </summary>
        public delegate void HandModeChangedEventHandler(Settings settings, HandModeChangedArgs args);
        /// <summary>
        /// Float setting event handler
        /// </summary>
        public delegate void FloatSettingChangedEventHandler(Settings settings, FloatSettingsChangedArgs args);
        /// <summary>
        /// Language changed event
        /// </summary>
        public delegate void LanguageChangedDelegate(Settings sender, LanguageChangedArgs eventArgs);

		/// <summary>
        /// Initializes a new instance of the <see cref="Settings"/> class.
        /// </summary>
		public Settings() {
			// Loading goes through the property setters with saving disabled, so listeners
			// attached later never see these initial values and nothing is written back during
			// construction.
			this.LoadSettings();
		}

        public event InputChangedEventHandler InputChangedEvent;
        /// <summary>
        /// Input changed event
        /// </summary>
        private void OnInputChangedEvent(InputChangedArgs args) {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call does not cause a null invocation.
            InputChangedEventHandler handler = this.InputChangedEvent;
            if (handler != null) {
                handler(this, args);
            }
        }

        public event HandModeChangedEventHandler HandModeChangedEvent;
        /// <summary>
        /// Hand mode changed event 
        /// </summary>
        private void OnHandModeChangedEvent(HandModeChangedArgs args) {
            HandModeChangedEventHandler handler = this.HandModeChangedEvent;
            if (handler != null) {
                handler(this, args);
            }
        }

        public event FloatSettingChangedEventHandler WheelSizeSettingChangedEvent;
        /// <summary>
        /// Event for changing wheel size setting
        /// </summary>
        private void OnWheelSizeSettingChangedEvent(FloatSettingsChangedArgs args) {
            FloatSettingChangedEventHandler handler = this.WheelSizeSettingChangedEvent;
            if (handler != null) {
                handler(this, args);
            }
        }

        public event FloatSettingChangedEventHandler AccelerometerSensitivitySettingChangedEvent;
        /// <summary>
        /// Event for changing accelorometer sensivitity setting
        /// </summary>
        private void OnAccelerometerSensitivitySettingChangedEvent(FloatSettingsChangedArgs args) {
            FloatSettingChangedEventHandler handler = this.AccelerometerSensitivitySettingChangedEvent;
            if (handler != null) {
                handler(this, args);
            }
        }

        public event FloatSettingChangedEventHandler SoundVolumeSettingChangedEvent;
        /// <summary>
        /// Event for changing sound volume setting
        /// </summary>
        private void OnSoundVolumeSettingChangedEvent(FloatSettingsChangedArgs args) {
            FloatSettingChangedEventHandler handler = this.SoundVolumeSettingChangedEvent;
            if (handler != null) {
                handler(this, args);
            }
        }

        public event FloatSettingChangedEventHandler MusicVolumeSettingChangedEvent;
        /// <summary>
        /// Event for changing music volume setting
        /// </summary>
        private void OnMusicVolumeSettingChangedEvent(FloatSettingsChangedArgs args) {
            FloatSettingChangedEventHandler handler = this.MusicVolumeSettingChangedEvent;
            if (handler != null) {
                handler(this, args);
            }
        }

        /// <summary>
        /// Different input methods
        /// </summary>
        private InputControllers _inputType = InputControllers.WheelController;
        public InputControllers InputType {
            get {
                return this._inputType;
            }
            set {
                if (this._inputType != value) {
                    InputControllers oldInputType = this._inputType;
                    this._inputType = value;
                    
                    // Listeners run before the save, so an exception in a handler skips persisting
                    // the new value while the field keeps it.
                    OnInputChangedEvent(new InputChangedArgs(oldInputType, _inputType));
                    this.SaveSettings();
                }
            }
        }

        /// <summary>
        /// The accelerometer sensitivity, a number between 0 and 1
        /// </summary>
        private float _accelerometerSensitivity = 0.5f;
        public float AccelerometerSensitivity {
            get {
                return this._accelerometerSensitivity;
            }
            set {
                value = Mathf.Clamp01(value);
                // Changes smaller than 0.0001 after clamping are ignored, so repeated slider
                // updates with the same value neither raise the event nor save.
                if (Math.Abs(this._accelerometerSensitivity - value) >= 0.0001f) {
                    float previousValue = this._accelerometerSensitivity;
                    this._accelerometerSensitivity = value;
                    OnAccelerometerSensitivitySettingChangedEvent(new FloatSettingsChangedArgs(SettingOptions.AccelerometerSensitivity, previousValue, this._accelerometerSensitivity));
                    this.SaveSettings();
                }
            }
        }

        /// <summary>
        /// The music volume, a number between 0 and 1
        /// </summary>
        private float _musicVolume = 1.0f;
        public float MusicVolume {
            get {
                return this._musicVolume;
            }
            set {
                value = Mathf.Clamp01(value);
                if (Math.Abs(this._musicVolume - value) >= 0.0001f) {
                    float previousValue = this._musicVolume;
                    this._musicVolume = value;

                    // The audio volume is applied before listeners are notified, so handlers see
                    // the new volume already in effect.
                    AudioManager.Instance.MusicVolume = this._musicVolume;
                    OnMusicVolumeSettingChangedEvent(new FloatSettingsChangedArgs(SettingOptions.MusicVolume, previousValue, this._musicVolume));
                    this.SaveSettings();
                }
            }
        }

        /// <summary>
        /// The sound volume, a number between 0 and 1
        /// </summary>
        private float _soundVolume = 1.0f;
        public float SoundVolume {
            get {
                return this._soundVolume;
            }
            set {
                value = Mathf.Clamp01(value);
                if (Math.Abs(this._soundVolume - value) >= 0.0001f) {
                    float previousValue = this._soundVolume;
                    this._soundVolume = value;

                    // Sound effects volume is applied before the change event and the save, as for
                    // music.
                    AudioManager.Instance.SoundFxVolume = this._soundVolume;
                    OnSoundVolumeSettingChangedEvent(new FloatSettingsChangedArgs(SettingOptions.SoundVolume, previousValue, this._soundVolume));
                    this.SaveSettings();
                }
            }
        }

        /// <summary>
        /// The wheel size, a number between 0 and 1
        /// </summary>
        private float _wheelSize = 0.30f;
        public float WheelSize {
            get {
                return this._wheelSize;
            }
            set {
                value = Mathf.Clamp01(value);
                if (Math.Abs(this._wheelSize - value) >= 0.0001f) {
                    float previousValue = this._wheelSize;
                    this._wheelSize = value;
                    OnWheelSizeSettingChangedEvent(new FloatSettingsChangedArgs(SettingOptions.WheelSize, previousValue, this._wheelSize));
                    this.SaveSettings();
                }
            }
        }

        /// <summary>
        /// Different hand types to hold the input wheel
        /// </summary>
        private HandType _handMode = HandType.RightHand;
        public HandType HandMode {
            get {
                return this._handMode;
            }
            set {
                if (this._handMode != value) {
                    HandType oldHandMode = this._handMode;
                    this._handMode = value;
                    // As with input type, the event comes before the save.
                    OnHandModeChangedEvent(new HandModeChangedArgs(oldHandMode, _handMode));
                    this.SaveSettings();
                }
            }
        }

        public event LanguageChangedDelegate LanguageChangedEvent;
        /// <summary>
        /// Current language the game is being played in
        /// </summary>
        private Settings.Language _language;
        public Settings.Language CurrentLanguage {
            get {
                return this._language;
            }
            set {
                // Setting the same language again does nothing outside loading; no event, no
                // Localization call and no save.
                if (_language == value && !_savingDisabled) {
                    return;
                }
                Settings.Language oldLanguage = this._language;
                this._language = value;
                // Listeners are notified before Localization switches, so a handler that reads
                // localized text during the event still gets the old language.
                OnLanguageChanged(new LanguageChangedArgs(oldLanguage, _language));
                // A language value with no named member is stored but activates no language in
                // Localization.
                switch (_language) {
                    case Language.Dutch:
                        Localization.Instance.SetLanguageActive("nl");
                        break;
                    case Language.English:
                        Localization.Instance.SetLanguageActive("en");
                        break;
                }
                this.SaveSettings();
            }
        }

        /// <summary>
        /// Invoking event for language change
        /// </summary>
        private void OnLanguageChanged(LanguageChangedArgs eventArgs) {
            LanguageChangedDelegate handler = LanguageChangedEvent;
            if (handler != null) handler(this, eventArgs);
        }

        /// <summary>
        /// Tells us if the user is already connected to the Facebook API
        /// </summary>
	    private bool _facebookConnected = false;
        public bool FacebookConnected {
            get {
                return this._facebookConnected;
            }
            set {
                // This flag only records the login state for the next start; it raises no event.
                if (this._facebookConnected != value) {
                    this._facebookConnected = value;
                    this.SaveSettings();
                }
            }
        }

        /// <summary>
        /// Tells us if player preferences can be saved in our current state
        /// </summary>
        private bool _savingDisabled = false;

        /// <summary>
        /// Load player settings
        /// </summary>
        private void LoadSettings() {
            // Every setter called below would otherwise call SaveSettings and write all keys,
            // including fields not yet loaded, after each single assignment.
            _savingDisabled = true;
            try {
                // Clamp01 does not apply to enum casts; any stored integer is accepted as an
                // InputControllers value, even one with no named member.
                this.InputType = (InputControllers)PlayerPrefs.GetInt("InputController", (int)InputControllers.GyroController);
                // Stored values outside 0 to 1 are clamped by the setter, for example 1.7 becomes
                // 1.
                this.AccelerometerSensitivity = PlayerPrefs.GetFloat("AccelerometerSensitivity", 0.5f);
                this.WheelSize = PlayerPrefs.GetFloat("WheelSize", 0.30f);
                this.HandMode = (HandType)PlayerPrefs.GetInt("HandMode", (int)HandType.RightHand);
                this.FacebookConnected = PlayerPrefs.GetInt("UserLoggedInToFacebook", 0) == 1;
                // Defaults to true when nothing is stored, although the field starts as false.
                this.MultiplayerActivated = PlayerPrefs.GetInt("MultiplayerActivated", 1) == 1;
                this.SoundVolume = PlayerPrefs.GetFloat("SoundVolume", 1f);
                this.MusicVolume = PlayerPrefs.GetFloat("MusicVolume", 1f);
                // "-1" serves as the stored value meaning no token.
                this.DeviceToken = PlayerPrefs.GetString("DeviceToken", "-1");
                // A value loaded unchanged from the default 0 does not call SaveSettings, because
                // the setter returns early when nothing changes.
                this.SessionCount = PlayerPrefs.GetInt("SessionCount", 0);
                this.PayingUser = PlayerPrefs.GetInt("PayingUser", 0) == 1;
                
                // Used only when no language was saved before; a Dutch system language picks
                // Dutch, and every other system language picks English.
                Settings.Language preferredLanguage = Settings.Language.English;
                if (SystemLanguage.Dutch == Application.systemLanguage) preferredLanguage = Language.Dutch;
                // Setting the language here also activates it in Localization, since that call
                // runs before the saving check in the setter.
                this.CurrentLanguage = (Language)PlayerPrefs.GetInt("Language", (int)preferredLanguage);

                DateTime parsedDate;
                bool result = DateTime.TryParse(PlayerPrefs.GetString("LastAdVideo", "NO DATE"), out parsedDate);
                // A missing or unparsable date becomes one day before now, so the time since the
                // last ad is about 24 hours on first run.
                if (!result) parsedDate = DateTime.Now.AddDays(-1);
                this.LastAdVideo = parsedDate;

                result = DateTime.TryParse(PlayerPrefs.GetString("LastAdCoinVideo", "NO DATE"), out parsedDate);
                if (!result) parsedDate = DateTime.Now.AddDays(-1);
                this.LastAdCoinVideo = parsedDate;

                result = DateTime.TryParse(PlayerPrefs.GetString("LastAdVidCoin", "NO DATE"), out parsedDate);
                if (!result) parsedDate = DateTime.Now.AddDays(-1);
                this.LastAdVidCoin = parsedDate;

            } catch (Exception e) {
                Debug.LogError("Error loading settings." + Environment.NewLine + e);
                // The exception is logged and then rethrown, so the constructor fails and no
                // partly loaded instance is returned.
                throw;
            } finally {
                // Saving is re-enabled even when loading throws, so later changes are still
                // persisted.
                _savingDisabled = false;
            }
        }

        /// <summary>
        /// Save player settings
        /// </summary>
        private void SaveSettings() {
            // Each call rewrites every key and flushes to disk with PlayerPrefs.Save, so each
            // single property change costs a full write.
            if (_savingDisabled) return;
            
	        PlayerPrefs.SetInt("InputController", (int)this._inputType);
	        PlayerPrefs.SetFloat("AccelerometerSensitivity", this._accelerometerSensitivity);
	        PlayerPrefs.SetFloat("WheelSize", this._wheelSize);
	        PlayerPrefs.SetInt("HandMode", (int)this._handMode);
	        PlayerPrefs.SetInt("UserLoggedInToFacebook", this._facebookConnected ? 1 : 0);
	        PlayerPrefs.SetInt("MultiplayerActivated", this._multiplayerActivated ? 1 : 0);
            PlayerPrefs.SetFloat("SoundVolume", this._soundVolume);
            PlayerPrefs.SetFloat("MusicVolume", this._musicVolume);
	        PlayerPrefs.SetString("DeviceToken", this._deviceToken);
            PlayerPrefs.SetInt("Language", (int)this._language);
	        // Saved through the property, which always matches the field.
	        PlayerPrefs.SetInt("SessionCount", this.SessionCount);
	        PlayerPrefs.SetInt("PayingUser", this.PayingUser ? 1 : 0);
	        // DateTime.ToString uses the current culture, and loading parses with
	        // DateTime.TryParse in the current culture, so the text only reads back if the culture
	        // is the same. A failed parse falls back to one day ago.
	        PlayerPrefs.SetString("LastAdVideo", this.LastAdVideo.ToString());
	        PlayerPrefs.SetString("LastAdCoinVideo", this.LastAdCoinVideo.ToString());
	        PlayerPrefs.SetString("LastAdVidCoin",  this.LastAdVidCoin.ToString());
	        PlayerPrefs.Save();
	    }

        /// <summary>
        /// The GCM device token
        /// </summary>
	    private string _deviceToken;
        /// <summary>
        /// Temporary backup of GCM device token
        /// </summary>
        private string _offlineDeviceToken = string.Empty;
        public string DeviceToken {
            get {
                return _deviceToken;
            }
            set {
                // During loading the stored token is taken as is, with no Facebook check and no
                // database update, and any pending offline token is dropped.
                if (_savingDisabled) {
                    _deviceToken = value;
                    _offlineDeviceToken = string.Empty;
                    return;
                }
                if (_deviceToken == value) {
                    return;
                }
                bool isLoggedIn = YetiFacebook.IsLoggedIn;
                if (!isLoggedIn) {
                    // A token is already waiting for login and the handler is already subscribed,
                    // so only the pending value is replaced; subscribing again would run the
                    // handler twice. If the pending token is the empty string, this check cannot
                    // tell that a subscription exists.
                    if (_offlineDeviceToken != string.Empty) {
                        //token will sent later
                        _offlineDeviceToken = value;
                        return;
                    }
                    //we wait with saving the GCM device token until we are logged in to Facebook
                    _offlineDeviceToken = value; // Save Temporarily till we are logged in.
                    // The handler unsubscribes itself on the first login, so at most one
                    // subscription is live for each pending token.
                    YetiFacebook.LoggedInEvent += FacebookLoggedIn;
                    return;
                }
                // "-1" is the default stored when no token was ever saved and is never sent to the
                // database; it is still kept locally and saved.
                if (value != "-1") {
                    // Sends the new token together with the previous one, so the old entry can be
                    // matched on the server side.
                    GameManager.Instance.DatabaseConnection.UpdateDeviceToken(FacebookTF.Instance.CurrentUserId, value, _deviceToken);
                }
                _deviceToken = value;
                _offlineDeviceToken = string.Empty;
                this.SaveSettings();
            }
        }

        /// <summary>
        /// Event handler for when we are logged into the Facebook API
        /// </summary>
        void FacebookLoggedIn(FacebookTF facebook, LogInEventArgs eventArgs) {
            YetiFacebook.LoggedInEvent -= this.FacebookLoggedIn;
            // Replays the pending token through the setter now that login is true, so it is sent
            // and saved; it runs after the handler has been removed, so a later failure does not
            // leave it subscribed.
            this.DeviceToken = _offlineDeviceToken;
        }

        /// <summary>
        /// Tells us if the multiplayer functionality is activated in the settings
        /// </summary>
        private bool _multiplayerActivated = false;
        public bool MultiplayerActivated {
            get {
                return this._multiplayerActivated;
            }
            set {
                if (this._multiplayerActivated != value) {
                    this._multiplayerActivated = value;
                    this.SaveSettings();
                }
            }
        }

	    private int _sessionCount = 0;
	    public int SessionCount {
            get {
                return _sessionCount;
            }
            set {
                if (_sessionCount == value) {
                    return;
                }
                _sessionCount = value;
                SaveSettings();
            }
        }

        private bool _payingUser = false;
        public bool PayingUser {
            get {
                return _payingUser;
            }
            set {
                if (_payingUser == value) {
                    return;
                }
                _payingUser = value;
                SaveSettings();
            }
        }

        /// <summary>
        /// Starts at the DateTime default until loading assigns the stored or fallback time.
        /// </summary>
        private DateTime _lastAdVideo = new DateTime();
        public DateTime LastAdVideo {
            get {
                return _lastAdVideo;
            }
            set {
                if (_lastAdVideo == value) {
                    return;
                }
                _lastAdVideo = value;
                SaveSettings();
            }
        }

        private DateTime _lastAdCoinVideo = new DateTime();
        public DateTime LastAdCoinVideo {
            get {
                return _lastAdCoinVideo;
            }
            set {
                if (_lastAdCoinVideo == value) {
                    return;
                }
                _lastAdCoinVideo = value;
                SaveSettings();
            }
        }

        private DateTime _lastAdVidCoin = new DateTime();
        public DateTime LastAdVidCoin {
            get {
                return _lastAdVidCoin;
            }
            set {
                if (_lastAdVidCoin == value) {
                    return;
                }
                _lastAdVidCoin = value;
                SaveSettings();
            }
        }
    }

    /// <summary>
    /// Class containing event arguments for events of InputChanged settings
    /// </summary>
    public class InputChangedArgs {
        /// <summary>
        /// Holds the value before and after a change of input controller.
        /// </summary>
        public InputChangedArgs(Settings.InputControllers oldInput, Settings.InputControllers newInput) {
            PreviousInput = oldInput;
            NewInput = newInput;
        }

        public Settings.InputControllers PreviousInput { get; private set; }
        public Settings.InputControllers NewInput { get; private set; }
    }

    /// <summary>
    /// Class containing event arguments for events of HandMode changed settings
    /// </summary>
    public class HandModeChangedArgs {
        public HandModeChangedArgs(Settings.HandType oldHand, Settings.HandType newHand) {
            PreviousHandType = oldHand;
            NewHandType = newHand;
        }

        public Settings.HandType PreviousHandType { get; private set; }
        public Settings.HandType NewHandType { get; private set; }
    }

    /// <summary>
    /// Class containing event arguments for events of a float setting changed
    /// </summary>
    public class FloatSettingsChangedArgs {
        /// <summary>
        /// ChangedSetting tells which float option changed, since all float events share this type.
        /// </summary>
        public FloatSettingsChangedArgs(Settings.SettingOptions changedSetting, float oldValue, float newValue) {
            ChangedSetting = changedSetting;
            PreviousValue = oldValue;
            NewValue = newValue;
        }

        public Settings.SettingOptions ChangedSetting { get; private set; }
        public float PreviousValue { get; private set; }
        public float NewValue { get; private set; }
    }

    /// <summary>
    /// Class containing event arguments for events of Language changed settings
    /// </summary>
    public class LanguageChangedArgs {
        /// <summary>
        /// Holds the language before and after a change.
        /// </summary>
        public LanguageChangedArgs(Settings.Language oldLanguage, Settings.Language newLanguage) {
            PreviousLanguage = oldLanguage;
            NewLanguage = newLanguage;
        }

        public Settings.Language PreviousLanguage { get; private set; }
        public Settings.Language NewLanguage { get; private set; }
    }

    /// <summary>
    /// Class containing event arguments for events of Level settings
    /// </summary>
    public class LevelChangedEventArgs {
        public LevelChangedEventArgs() {
            
        }
    }
}
