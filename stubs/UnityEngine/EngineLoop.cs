// Stand-in for Unity's player loop: runs the frames of the one scene (used by the player and the tests).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>
        /// The fixed length of a frame, in seconds.
        /// </summary>
        private const float FrameStep = 1f / 30f;

        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> _pendingStarts = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Object> _pendingDestroys = new List<Object>();
        private static readonly List<Action> _posted = new List<Action>();

        /// <summary>
        /// Every GameObject of the scene (not the assets), in creation order.
        /// </summary>
        internal static readonly List<GameObject> SceneObjects = new List<GameObject>();

        internal static int FrameCount { get; private set; }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                RunFrame();
            }
        }

        /// <summary>
        /// One frame: time step, pending Starts, messages posted from native code, FixedUpdate, its coroutines, Update, the coroutines
        /// waiting on null, seconds, other coroutines or downloads, LateUpdate, the deferred destroys,
        /// the Starts of behaviours made during the frame, then the end-of-frame coroutines.
        /// </summary>
        public static void RunFrame()
        {
            FrameCount++;
            Time.Advance(FrameStep);
            StartPending();

            Action[] posted = _posted.ToArray();
            _posted.Clear();
            foreach (Action action in posted)
            {
                action();
            }

            SendToStarted("FixedUpdate");
            ResumeCoroutines(CoroutinePhase.FixedUpdate);
            SendToStarted("Update");
            ResumeCoroutines(CoroutinePhase.Update);
            SendToStarted("LateUpdate");
            DestroyPending();
            StartPending();
            ResumeCoroutines(CoroutinePhase.EndOfFrame);
            DestroyPending();
        }

        /// <summary>
        /// Start of the behaviours enabled since the last call. As in Unity, one made during the
        /// frame has had its Start before the end-of-frame coroutines.
        /// </summary>
        private static void StartPending()
        {
            MonoBehaviour[] starting = _pendingStarts.ToArray();
            _pendingStarts.Clear();
            foreach (MonoBehaviour behaviour in starting)
            {
                if (behaviour._live && !behaviour._started)
                {
                    behaviour._started = true;
                    Messages.Send(behaviour, "Start", null);
                }
            }
        }

        /// <summary>
        /// As in Unity, objects destroyed during the frame die after the updates and before the
        /// end of the frame.
        /// </summary>
        private static void DestroyPending()
        {
            while (_pendingDestroys.Count > 0)
            {
                Object obj = _pendingDestroys[0];
                _pendingDestroys.RemoveAt(0);
                Object.DestroyNow(obj);
            }
        }

        /// <summary>
        /// Runs the action in the next frame, after the pending Starts: how messages from native
        /// code (UnitySendMessage) reach the scene.
        /// </summary>
        internal static void Post(Action action)
        {
            _posted.Add(action);
        }

        private static void SendToStarted(string message)
        {
            foreach (MonoBehaviour behaviour in _behaviours.ToArray())
            {
                if (behaviour._started && behaviour._live)
                {
                    Messages.Send(behaviour, message, null);
                }
            }
        }

        private static void ResumeCoroutines(CoroutinePhase phase)
        {
            foreach (Coroutine coroutine in _coroutines.ToArray())
            {
                if (!coroutine._done && coroutine.IsReady(phase))
                {
                    coroutine.Step();
                }
            }
        }

        internal static void Register(MonoBehaviour behaviour)
        {
            _behaviours.Add(behaviour);
        }

        internal static void Unregister(MonoBehaviour behaviour)
        {
            _behaviours.Remove(behaviour);
            _pendingStarts.Remove(behaviour);
        }

        internal static void ScheduleStart(MonoBehaviour behaviour)
        {
            _pendingStarts.Add(behaviour);
        }

        internal static void QueueDestroy(Object obj)
        {
            _pendingDestroys.Add(obj);
        }

        internal static void AddCoroutine(Coroutine coroutine)
        {
            _coroutines.Add(coroutine);
        }

        internal static void RemoveCoroutine(Coroutine coroutine)
        {
            _coroutines.Remove(coroutine);
        }

        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (Coroutine coroutine in _coroutines.FindAll(match))
            {
                coroutine.Stop();
            }
        }
    }
}
