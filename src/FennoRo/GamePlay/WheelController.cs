/*
 * Turns one touch on an on-screen wheel into a 2D pose, clamped to length 1, that places the
 * wheel's middle button. When no touch is accepted, the pose eases back toward zero. Update must
 * run each frame. The constructor subscribes to settings events that resize and re-dock the view,
 * and Dispose unsubscribes and recenters the button.
 */
using UnityEngine;

namespace FennoRo.GamePlay
{
    public class WheelController : ControllerSystem
    {
        /// <summary>
        /// -1 means no finger is tracked; otherwise only touches with this finger id steer the
        /// wheel.
        /// </summary>
        private int _fingerId = -1;
        private WheelControllerView View { get { return GameManager.Instance.WheelControllerView; } }

        public WheelController()
        {
            RotationMultiplyer = 25;
            BrakeMultiplyer = 200;


            GameManager.Instance.Settings.WheelSizeSettingChangedEvent += WheelSizeChangedHandler;
            GameManager.Instance.Settings.HandModeChangedEvent += HandModeChangedHandler;
        }

        public override Vector2 PoseInfo
        {
            get
            {
                return base.PoseInfo;
            }
            set
            {
                // Skipping unchanged values avoids repositioning the middle button when the pose
                // is already at rest.
                if (value == base.PoseInfo)
                    return;
                
                base.PoseInfo = value;
                UpdateMiddleButton();
            }
        }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
                
            }
        }

        public override void Dispose()
        {
            GameManager.Instance.Settings.WheelSizeSettingChangedEvent -= WheelSizeChangedHandler;
            GameManager.Instance.Settings.HandModeChangedEvent -= HandModeChangedHandler;

            // The button is recentered and the controller disabled only when the view and its
            // button exist.
            if (View != null && View.MiddleButton != null)
            {
                View.MiddleButton.localPosition = Vector3.zero;
                Enabled = false;
            }

        }

        public override void Update()
        {
            if (!Enabled)
                return;

            // A new touch must start within the wheel radius to be captured, but a tracked finger
            // keeps steering outside it. Returning on success skips the easing below.
            foreach (var t in Input.touches)
            {
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                    continue;
                if (_fingerId != -1 && t.fingerId != _fingerId)
                    continue;
                if (CheckInput(t.position, _fingerId == -1))
                {
                    _fingerId = t.fingerId;
                    return;
                }
            }

            // While frozen, the pose holds its value and the tracked finger is kept.
            if (FreezeController)
            {
                return;
            }
                
            var horizontal = PoseInfo.x;
            var vertical = PoseInfo.y;

            // Each axis moves toward zero by 5 units per second and is clamped so it never crosses
            // zero; e.g. 0.03 with deltaTime 0.016 would drop by 0.08, so it becomes 0.
            if (vertical > 0)
            {
                vertical -= 5 * Time.deltaTime;
                if (vertical < 0)
                    vertical = 0;
            }
            else if (vertical < 0)
            {
                vertical += 5 * Time.deltaTime;
                if (vertical > 0)
                    vertical = 0;
            }

            if (horizontal > 0)
            {
                horizontal -= 5 * Time.deltaTime;
                if (horizontal < 0)
                    horizontal = 0;
            }
            else if (horizontal < 0)
            {
                horizontal += 5 * Time.deltaTime;
                if (horizontal > 0)
                    horizontal = 0;
            }
            PoseInfo = new Vector2(horizontal, vertical);
            // Reached only when no touch was accepted this frame, so the next touch must again
            // start inside the wheel.
            _fingerId = -1;

        }

        private void EaseInputStop()
        {
                        // Same per-axis easing as in Update, but the tracked finger is left as is.
                        var horizontal = PoseInfo.x;
            var vertical = PoseInfo.y;

            if (vertical > 0)
            {
                vertical -= 5 * Time.deltaTime;
                if (vertical < 0)
                    vertical = 0;
            }
            else if (vertical < 0)
            {
                vertical += 5 * Time.deltaTime;
                if (vertical > 0)
                    vertical = 0;
            }

            if (horizontal > 0)
            {
                horizontal -= 5 * Time.deltaTime;
                if (horizontal < 0)
                    horizontal = 0;
            }
            else if (horizontal < 0)
            {
                horizontal += 5 * Time.deltaTime;
                if (horizontal > 0)
                    horizontal = 0;
            }
            PoseInfo = new Vector2(horizontal, vertical);
        }
        private bool CheckInput(Vector2 input, bool start)
        {

            if (View == null)
                return false;

            // Offset points from the touch to the centre; y is flipped and the radius scales the
            // rim to length 1. With radius 100, a touch 50 px left of centre gives (0.5, 0).
            // Longer offsets are normalized.
            var diff = View.ScreenPosition - input;
            if (start && diff.sqrMagnitude > View.Radius * View.Radius)
                return false;

            diff.y *= -1;
            diff /= View.Radius;
            if(diff.sqrMagnitude > 1)
                diff.Normalize();

            PoseInfo = diff;
            // Accepting a touch clears FreezeController.
            FreezeController = false;
            return true;

        }
        private void UpdateMiddleButton()
        {
            var pos = PoseInfo;
            // Negating x undoes the sign from CheckInput, so pose (0.5, 0) with radius 100 puts
            // the button 50 px left of centre, under the finger, converted through the UI camera.
            pos.x *= -1;
            View.MiddleButton.position = View.UICamera.ScreenToWorldPoint(View.ScreenPosition + pos * View.Radius);
        }

        private void HandModeChangedHandler(Settings settings, HandModeChangedArgs args)
        {
            if (View == null)
                return;
            View.SetDockingSide(args.NewHandType);
        }

        private void WheelSizeChangedHandler(Settings settings, FloatSettingsChangedArgs args)
        {
            // Other float settings raised through this event are ignored.
            if (args.ChangedSetting != Settings.SettingOptions.WheelSize)
                return;
            if (View == null)
                return;

            View.ResizeWheel(args.NewValue);

        }
    }
}
