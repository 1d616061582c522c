// Stand-in for UnityEngine's MonoBehaviour (engine not available here).
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _started;

        /// <summary>
        /// OnEnable was sent and OnDisable not since: the behaviour gets Start and the updates.
        /// </summary>
        internal bool _live;

        /// <summary>
        /// Awake the first time, then OnEnable if enabled, scheduling Start if it has not run.
        /// </summary>
        internal void Activate()
        {
            if (_destroyed || _gameObject._isAsset)
            {
                return;
            }
            if (!_awoken)
            {
                _awoken = true;
                Messages.Send(this, "Awake", null);
            }
            if (enabled && !_live && !_destroyed && _gameObject.activeInHierarchy)
            {
                _live = true;
                Messages.Send(this, "OnEnable", null);
                if (!_started)
                {
                    EngineLoop.ScheduleStart(this);
                }
            }
        }

        /// <summary>
        /// OnDisable if OnEnable was sent; a deactivated GameObject also stops its coroutines
        /// (a disabled behaviour keeps them, as in Unity).
        /// </summary>
        internal void Deactivate(bool stopCoroutines)
        {
            if (_live)
            {
                _live = false;
                Messages.Send(this, "OnDisable", null);
            }
            if (stopCoroutines)
            {
                StopAllCoroutines();
            }
        }

        internal override void EnabledChanged()
        {
            if (!enabled)
            {
                Deactivate(false);
            }
            else if (_awoken && _gameObject.activeInHierarchy)
            {
                Activate();
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine, null);
        }

        /// <summary>
        /// Starts the parameterless IEnumerator method of that name on this behaviour.
        /// </summary>
        public Coroutine StartCoroutine(string methodName)
        {
            for (System.Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                if (method != null && typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
                {
                    return StartCoroutine((IEnumerator)method.Invoke(this, null), methodName);
                }
            }
            Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
            return null;
        }

        private Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (!_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return StartNested(routine, methodName);
        }

        /// <summary>
        /// Runs the routine up to its first yield now.
        /// </summary>
        internal Coroutine StartNested(IEnumerator routine, string methodName)
        {
            Coroutine coroutine = new Coroutine(this, routine, methodName);
            EngineLoop.AddCoroutine(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            EngineLoop.StopCoroutines(c => ReferenceEquals(c._owner, this) && c._routine == routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            EngineLoop.StopCoroutines(c => c == routine);
        }

        /// <summary>
        /// Stops the coroutines started by this name, as in Unity.
        /// </summary>
        public void StopCoroutine(string methodName)
        {
            EngineLoop.StopCoroutines(c => ReferenceEquals(c._owner, this) && c._methodName == methodName);
        }

        public void StopAllCoroutines()
        {
            EngineLoop.StopCoroutines(c => ReferenceEquals(c._owner, this));
        }
    }
}
