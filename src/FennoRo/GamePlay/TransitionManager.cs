/*
 * Runs at most one full-screen white fade at a time and reports it to the starter's callback
 * twice. The first call comes at halfway with finished false, when the transition is paused with
 * the screen covered. The second comes at the end with finished true. After handling halfway,
 * ContinueTransition must be called, or the overlay stays opaque and the end is never reached.
 * Update and OnGUI only forward to the active transition.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace FennoRo.GamePlay
{
    public class TransitionManager
    {
        public delegate void TransitionCallback(bool finished, params object[] values);

        private FullscreenTransition _activeTransition;

        public bool TransitionInProgress
        {
            get { return _activeTransition != null && !_activeTransition.Finished; }
        }

        public void Update()
        {
            if (_activeTransition != null) _activeTransition.Update();
        }

        public void OnGUI()
        {
            if (_activeTransition != null && !_activeTransition.Finished)
            {
                _activeTransition.OnGUI();
            }
        }

        public void StartTransition(TransitionCallback finishedCallback, params object[] values)
        {
            // Starting over a running transition aborts it first, so its callback still gets the
            // finished call before the new transition exists.
            if (TransitionInProgress)
            {
                _activeTransition.Abort();
                _activeTransition = null;
            }

            // Every new transition resets the global time scale to normal speed.
            Time.timeScale = 1f;

            _activeTransition = new FullscreenTransition
                                {
                                    OverlayTexture = Resources.Load("Fx/White") as Texture2D,
                                    OverlayColor = Color.white,
                                    Duration = 1f,
                                    Values = values,
                                    TransitionCallback = finishedCallback
                                };

            _activeTransition.TransitionHalfwayEvent += OnTransitionHalfwayEvent;
            _activeTransition.TransitionFinishedEvent += OnTransitionFinishedEvent;
        }

        public void ContinueTransition()
        {
            if (_activeTransition == null || _activeTransition.Finished) return;
            _activeTransition.Paused = false;
        }

        private void OnTransitionHalfwayEvent(FullscreenTransition transition)
        {
            // Each handler unsubscribes itself, so each callback stage runs once per transition.
            _activeTransition.TransitionHalfwayEvent -= OnTransitionHalfwayEvent;

            transition.Paused = true;
            transition.TransitionCallback(false, transition.Values);
        }

        private void OnTransitionFinishedEvent(FullscreenTransition transition)
        {
            _activeTransition.TransitionFinishedEvent -= OnTransitionFinishedEvent;

            transition.TransitionCallback(true, transition.Values);
            // Clearing the reference stops the repeated finished events that
            // FullscreenTransition.Update would otherwise raise. A transition the callback started
            // stays active.
            if (_activeTransition == transition) _activeTransition = null;
        }
    }
}
