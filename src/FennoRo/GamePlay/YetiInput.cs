/*
 * Feeds a yeti's controller pose into the yeti on each playing frame and owns its rewind input.
 * Init picks the controller: a ghost controller for ghost yetis, or the gyro or wheel controller
 * from settings for the player. The player's input then follows later settings changes until
 * Dispose unsubscribes. Init must run before the multiplier getters, which read the controller
 * without a null check. While rewind input is tracking, the controller is not updated and the pose
 * is not copied.
 */
using System;

using UnityEngine;

namespace FennoRo.GamePlay
{
    public class YetiInput : IDisposable
    {
        public RewindInput RewindInput { get; private set; }

        private const int FramesToSkipAtStart = 20;
        private readonly Yeti _yeti;
        private ControllerSystem _controllerSystem;
        /// <summary>
        /// Counts enabled Playing frames up to FramesToSkipAtStart; the controller is still updated
        /// during the skip, and only the rewind input waits.
        /// </summary>
        private int _frameSkipped;

        #region Multiplyers
        public float RotationMultiplyer
        {
            get { return _controllerSystem.RotationMultiplyer; }
        }

        public float BrakeMultiplyer
        {
            get { return _controllerSystem.BrakeMultiplyer; }
        }

        #endregion

        public bool IsEnabled { get; set; }

        public YetiInput(Yeti yeti)
        {
            _yeti = yeti;
            RewindInput = new RewindInput();
            IsEnabled = true;
        }

        public void Init()
        {
            if (_yeti is YetiGhost) // Ghost has no input. Usese the GhostController.
            {
                _controllerSystem = new GhostController();
            }
            else if (_yeti is YetiPlayer)
            {
                // Sets the ControllerSystem to either Gyro- or Wheel-controller.
                switch(GameManager.Instance.Settings.InputType)
                {
                    case Settings.InputControllers.GyroController:
                        _controllerSystem = new GyroController();
                        break;
                    case Settings.InputControllers.WheelController:
                        _controllerSystem = new WheelController();
                        break;
                }

                _controllerSystem.Enabled = true;
                GameManager.Instance.Settings.InputChangedEvent += InputChangedEvent;
            }
        }

        /// <summary>
        /// Called to clean up objects.
        /// </summary>
        public void Dispose()
        {
            if (_yeti is YetiPlayer) GameManager.Instance.Settings.InputChangedEvent -= InputChangedEvent;
            _controllerSystem.Dispose();
        }

        public void Update()
        {
            if (!IsEnabled) return;
            if (GameManager.Instance.LevelManager.LevelState != LevelManager.State.Playing) return;

            // Must skip the first few frames since the magnetometer-readings are wrong
            // for the first few frames.
            if (_frameSkipped < FramesToSkipAtStart)
            {
                ++_frameSkipped;
            }
            else
            {
                RewindInput.Update();
            }

            if (RewindInput.IsTracking)
            {
                return;
            }
            if(_controllerSystem == null) // No controller selected.
            {
                return;
            }

            _controllerSystem.Update();
            _yeti.PoseInfo = _controllerSystem.PoseInfo;
        }

        public void DisableControllInput()
        {
            if(_controllerSystem == null) return; // No controller selected.

            _controllerSystem.Enabled = false;
        }

        public void EnableControllInput()
        {
            if (_controllerSystem == null) return; // No controller selected.

            // Re-enables while keeping the pose the controller already has.
            EnableControllInput(_controllerSystem.PoseInfo);
        }

        /// <summary>
        /// Sets the pose that the re-enabled controller resumes from.
        /// </summary>
        public void EnableControllInput(Vector2 newPoseInfo)
        {
            if (_controllerSystem == null) return; // No controller selected.

            _controllerSystem.Enabled = true;
            _controllerSystem.PoseInfo = newPoseInfo;
        }

        public void FreezeControllerSystem()
        {
            if (_controllerSystem == null) return; // No controller selected.

            _controllerSystem.FreezeController = true;
        }

        /// <summary>
        /// Swaps to the controller the player just chose: the old one is disposed, and the new one
        /// is built and given the old one's enabled state. Enabling reads the new controller's own
        /// PoseInfo, so the pose does not carry over from the old controller.
        /// </summary>
        private void InputChangedEvent(Settings settings, InputChangedArgs args)
        {
            bool wasEnabled = _controllerSystem.Enabled;
            _controllerSystem.Dispose();

            // Change controller settings according to player settings
            switch (args.NewInput)
            {
                case Settings.InputControllers.GyroController:
                    _controllerSystem = new GyroController();
                    break;
                case Settings.InputControllers.WheelController:
                    _controllerSystem = new WheelController();
                    break;
            }

            if (wasEnabled) EnableControllInput();
            else DisableControllInput();
        }
    }
}
