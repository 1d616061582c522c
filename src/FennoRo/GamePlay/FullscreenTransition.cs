/*
 * Fades a full-screen tinted overlay in and back out over Duration seconds of real time, so
 * Time.timeScale has no effect on it. Update advances Progress, computes the alpha, and raises the
 * halfway event once and the finished event after it. OnGUI only draws with the alpha the latest
 * Update left. While Paused, Progress stands still and the overlay is held fully opaque.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace FennoRo.GamePlay
{
    public class FullscreenTransition
    {
        private float _alpha;
        private bool _passedHalfwayPoint;
        private float _timer;

        public delegate void FullscreenTransitionEventHandler(FullscreenTransition transition);

        public event FullscreenTransitionEventHandler TransitionHalfwayEvent;

        public event FullscreenTransitionEventHandler TransitionFinishedEvent;

        public FullscreenTransition()
        {
            Values = new object[] { };

            _timer = Time.realtimeSinceStartup;
        }

        public object[] Values { get; set; }

        public TransitionManager.TransitionCallback TransitionCallback { get; set; }

        public Texture2D OverlayTexture { get; set; }

        public Color OverlayColor { get; set; }

        public float Duration { get; set; }

        public float Progress { get; private set; }

        public bool Finished
        {
            get { return Progress >= Duration; }
        }

        public bool Paused { get; set; }

        private void OnTransitionHalfway()
        {
            var handler = TransitionHalfwayEvent;
            if (handler != null) handler(this);
        }

        private void OnTransitionFinished()
        {
            var handler = TransitionFinishedEvent;
            if (handler != null) handler(this);
        }

        public void Update()
        {
            // The stamp at the end moves on even while paused, so paused time is never added to
            // Progress after resuming.
            if (!Paused)
            {
                Progress += Time.realtimeSinceStartup - _timer;
                float relativeProgress = Progress/Duration;
                // With Duration 1, Progress 0.25 gives alpha 0.5 on the way in, and Progress 0.75
                // gives 0.5 on the way out.
                if (relativeProgress < 0.5f)
                {
                    _alpha = relativeProgress*2;
                }
                else
                {
                    _alpha = 1f - ((relativeProgress - 0.5f)*2f);
                }

                // Because of the else-if, a frame that crosses both points raises only halfway,
                // and finished follows on the next Update.
                if (!_passedHalfwayPoint && Progress >= Duration/2)
                {
                    _passedHalfwayPoint = true;
                    OnTransitionHalfway();
                }
                else if (Progress >= Duration)
                {
                    OnTransitionFinished();
                }
            }
            else
            {
                _alpha = 1f;
            }

            _timer = Time.realtimeSinceStartup;
        }

        public void OnGUI()
        {
            if (Paused && GameManager.Instance.IsLoadingScreenActive) return;

            Color oldColor = GUI.color;
            GUI.color = new Color(OverlayColor.r, OverlayColor.g, OverlayColor.b, _alpha);

            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), OverlayTexture);
            GUI.color = oldColor;
        }

        /// <summary>
        /// Listeners get finished first, then Progress jumps to Duration so that Finished turns
        /// true; an already finished transition is left alone.
        /// </summary>
        public void Abort()
        {
            if (Finished) return;

            OnTransitionFinished();
            Progress = Duration;
        }
    }
}
