// Stand-in for UnityEngine's coroutine types: YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate, AsyncOperation.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>
    /// Only made complete here (a scene load that finds no scene); a coroutine yielding it goes on
    /// in the next frame.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
    }

    /// <summary>
    /// A running routine of a MonoBehaviour and what it waits for; EngineLoop resumes it in the
    /// phase of the frame that fits.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _routine;
        internal readonly string _methodName;
        internal bool _done;
        private object _wait;
        private int _waitFrame;
        private double _waitUntil;

        /// <summary>
        /// The coroutine that yielded this one; it goes on as soon as this one ends.
        /// </summary>
        private Coroutine _waiter;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            _owner = owner;
            _routine = routine;
            _methodName = methodName;
        }

        /// <summary>
        /// Runs the routine to its next yield and records what it waits for. An exception ends the
        /// routine and is logged as an error, as in Unity.
        /// </summary>
        internal void Step()
        {
            if (_done)
            {
                return;
            }
            bool more;
            try
            {
                more = _routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                more = false;
            }
            if (!more)
            {
                Finish();
                return;
            }
            if (_done)
            {
                // Stopped by its own step (e.g. its object was destroyed or deactivated).
                return;
            }
            object current = _routine.Current;
            IEnumerator nested = current as IEnumerator;
            if (nested != null)
            {
                current = _owner.StartNested(nested, null);
            }
            _wait = current;
            _waitFrame = EngineLoop.FrameCount;
            WaitForSeconds seconds = current as WaitForSeconds;
            if (seconds != null)
            {
                _waitUntil = Time.TimeAsDouble + seconds._seconds;
            }
            Coroutine other = current as Coroutine;
            if (other != null)
            {
                if (other._done)
                {
                    _wait = null;
                }
                else
                {
                    other._waiter = this;
                }
            }
        }

        internal void Stop()
        {
            _done = true;
            EngineLoop.RemoveCoroutine(this);
        }

        private void Finish()
        {
            Stop();
            if (_waiter != null)
            {
                Coroutine waiter = _waiter;
                _waiter = null;
                waiter.Step();
            }
        }

        internal bool IsReady(CoroutinePhase phase)
        {
            if (_wait is WaitForFixedUpdate)
            {
                return phase == CoroutinePhase.FixedUpdate;
            }
            if (_wait is WaitForEndOfFrame)
            {
                return phase == CoroutinePhase.EndOfFrame;
            }
            if (phase != CoroutinePhase.Update || _waitFrame >= EngineLoop.FrameCount || _wait is Coroutine)
            {
                return false;
            }
            if (_wait is WaitForSeconds)
            {
                // The tolerance absorbs float rounding of the wait and the summed time steps.
                return Time.TimeAsDouble >= _waitUntil - 1e-5;
            }
            WWW www = _wait as WWW;
            return www == null || www.isDone;
        }
    }

    internal enum CoroutinePhase
    {
        FixedUpdate,
        Update,
        EndOfFrame
    }
}
