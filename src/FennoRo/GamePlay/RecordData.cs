/*
 * Records timed snapshots of every registered rewindable object into a per-object list, replays
 * them, and lets the caller scrub back and forth through them during a rewind. StartRecordData
 * resets the timers and either primes a cursor per object for playback (read-only) or takes the
 * first snapshots. After that, Update advances InternalTimer each frame and either snapshots at a
 * fixed rate or calls Play to interpolate. StartRewind, AddToRewindTimer and StopRewind move each
 * object's cursor through its list via RewindBack and RewindForward; stopping in record mode cuts
 * off everything after the rewind point and resumes from there. A separate yeti-only ghost list
 * with its own timer keeps growing through rewinds and is what SaveGhostData serializes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalviTra.Library.Audio;
using UnityEngine;

namespace FennoRo.GamePlay
{
    /// <summary>
    /// The yeti given to a constructor is the key read by TotalLength, LoadJSON and
    /// SaveGhostDataOld, so its list must exist (AddToRecorder or LoadJSON) before TotalLength is
    /// read with other lists present, or SaveGhostDataOld is called.
    /// </summary>
    public class RecordData
    {
        #region Enums

        /// <summary>
        /// Playing is only entered in read-only mode; Idle and Paused both make Update do nothing.
        /// </summary>
        public enum RecordState
        {
            Idle,
            Recording,
            Rewinding,
            Playing,
            Paused
        }

        /// <summary>
        /// The time in the args is the start time for RewindStarted, the step passed to
        /// AddToRewindTimer for RewindUpdated, and the resulting InternalTimer for RewindEnded.
        /// </summary>
        public delegate void RewindEventDelegate(RecordData sender, RewindEventArgs args);

        #endregion

        private const int SnapshotsPerSecond = 15;
        /// <summary>
        /// About 0.0667 s; used both as the snapshot interval and as the tolerance window when
        /// deciding whether a stored snapshot is close enough to the current time.
        /// </summary>
        private const float _frameTime = 1.0f / SnapshotsPerSecond;
        private const float RewindPitchMultiplyer = 5.0f; //The speed of the rewindaudio gets multiplied by this value, pitch needs to be between 
                                                          //0 and 2, so be careful when setting this value!

        public float InternalTimer { get; protected set; }
        /// <summary>
        /// The last step passed to AddToRewindTimer while rewinding; it is left unchanged between
        /// rewinds.
        /// </summary>
        public float AddedTime { get; private set; }
        /// <summary>
        /// When positive at rewind start it replaces InternalTimer as the rewind start time, then
        /// it is reset to zero.
        /// </summary>
        private float _yetiCrashTime = 0f;
        public float TotalLength
        {
            get
            {
                if (_snapshots == null || _snapshots.Count == 0)
                    return 0f;

                // Only the yeti's list decides the length, so other objects recorded past the
                // yeti's last snapshot are not counted.
                var lastSnapshot = _snapshots[_yeti].LastOrDefault();
                return lastSnapshot != null ? lastSnapshot.Time : 0f;
            }
        }

        public RecordState State { get; protected set; }
        public bool ReadOnly { get; private set; }
        /// <summary>
        /// A negative step shrinks _rewindTimer, which moves the search time (start minus timer)
        /// forward again.
        /// </summary>
        public bool IsRewindingForward { get { return _lastRewindTime < 0; } }

        /// <summary>
        /// Each list is in ascending time order because snapshots are appended with a growing
        /// InternalTimer and truncated only from the ends.
        /// </summary>
        private readonly Dictionary<IRewindable, List<ObjectSnapshot>> _snapshots = new Dictionary<IRewindable, List<ObjectSnapshot>>();
        /// <summary>
        /// Per-object cursor into its list; -1 means before the first snapshot and Count means past
        /// the last, and both are valid states that Play and the rewind methods check for.
        /// </summary>
        private readonly Dictionary<IRewindable, int> _rewindIndices = new Dictionary<IRewindable, int>();
        /// <summary>
        /// Accumulates frame time and is reduced by one frame time per snapshot, so any remainder
        /// carries over.
        /// </summary>
        private float _timeSinceLastSnapshot;
        private Yeti _yeti;

        /// <summary>
        /// Yeti snapshots stamped with _ghostTimer, which is never rewound, so this list keeps the
        /// real elapsed timeline including time spent rewinding.
        /// </summary>
        private readonly List<ObjectSnapshot> _ghostRecording = new List<ObjectSnapshot>();
        private float _ghostTimer;

        private float _rewindStartTime;
        /// <summary>
        /// How far back from _rewindStartTime the rewind has gone; clamped to the range from 0 to
        /// _rewindStartTime minus _minInternalTimer.
        /// </summary>
        private float _rewindTimer;
        /// <summary>
        /// Sign selects the direction: zero or positive goes back, negative goes forward.
        /// </summary>
        private float _lastRewindTime;
        /// <summary>
        /// Lowest time a rewind may reach, raised by RemoveRewindDataFront after the front of the
        /// lists is discarded.
        /// </summary>
        private float _minInternalTimer = 0f;
        private RecordState _stateBeforePause = RecordState.Recording;

        private bool _isDisposed = false;

        public event RewindEventDelegate RewindStarted;
        public event RewindEventDelegate RewindUpdated;
        public event RewindEventDelegate RewindEnded;

        private AudioSource _rewindAudio = null;

        private void OnRewindStarted(RewindEventArgs args)
        {
            // Copying the event to a local first keeps a handler that unsubscribes between the
            // null check and the call from causing a null invocation; the other two raisers do the
            // same.
            var handler = RewindStarted;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void OnRewindUpdated(RewindEventArgs args)
        {
            var handler = RewindUpdated;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void OnRewindEnded(RewindEventArgs args)
        {
            var handler = RewindEnded;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Registering an object again replaces its list with an empty one, discarding what was
        /// recorded; its cursor is only created by StartRecordData or StartRewind.
        /// </summary>
        public void AddToRecorder(IRewindable rewindable)
        {
            _snapshots[rewindable] = new List<ObjectSnapshot>();
        }

        /// <summary>
        /// Replaces the yeti's list with snapshots built from each Hashtable, in the order of the
        /// ArrayList; playback walks the list forward by time, so entries need ascending times.
        /// </summary>
        public void LoadJSON(ArrayList jsonArrayList)
        {
            //Create snapshot list from json list for Yeti
            _snapshots[_yeti] = new List<ObjectSnapshot>();
            foreach (Hashtable table in jsonArrayList)
                _snapshots[_yeti].Add(new ObjectSnapshot(table));
        }

        #region Destructors

        ~RecordData()
        {
            // With false, Dispose only sets the flag; events and lists are left alone.
            Dispose(false);
        }

        /// <summary>
        /// Events and data are released only on the explicit Dispose path; the flag is set either
        /// way, so later calls skip the cleanup.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    RewindStarted = null;
                    RewindUpdated = null;
                    RewindEnded = null;

                    _snapshots.Clear();
                    _rewindIndices.Clear();


                    _yeti = null;
                }
            }

            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer would add nothing after an explicit Dispose, so the runtime is told to
            // skip it.
            GC.SuppressFinalize(this);
        }

        #endregion

        public RecordData(Yeti yeti, bool readOnly = false)
        {
            _yeti = yeti;
            ReadOnly = readOnly;
            State = RecordState.Idle;
        }

        /// <summary>
        /// State is not set here, so it keeps the enum default, which is Idle, until
        /// StartRecordData switches it to Playing.
        /// </summary>
        public RecordData(Yeti yeti, ArrayList jsonArrayList)
        {
            _yeti = yeti;
            ReadOnly = true;
            LoadJSON(jsonArrayList);
        }

        public void StartRecordData()
        {
            // Does nothing unless the level is playing, so recording cannot start in any other
            // level state.
            if (GameManager.Instance.LevelManager.LevelState != LevelManager.State.Playing)
                return;

            // _timeSinceLastSnapshot is not reset here, so a leftover from an earlier session
            // carries into the first interval.
            _ghostTimer = InternalTimer = _minInternalTimer = 0.0f;

            if (ReadOnly)
            {
                State = RecordState.Playing;
                foreach (var pair in _snapshots)
                    _rewindIndices[pair.Key] = 1;
            }
            else
            {
                // Stamps every logging object at time zero so playback and rewinds have a first
                // frame to reach.
                TakeSnapshot();
                var ghostData = _yeti.TakeSnapshot();
                ghostData.Time = _ghostTimer;
                _ghostRecording.Add(ghostData);
                State = RecordState.Recording;
            }

        }

        public void StopRecordData()
        {
            if (State != RecordState.Recording && State != RecordState.Rewinding)
                return;

            // A rewind in progress is committed first, truncating the lists and setting
            // InternalTimer to the rewind point, so the closing snapshot lands at that time.
            if (State == RecordState.Rewinding)
                StopRewind();

            // Take an extra snapshot before ending the recording
            TakeSnapshot();

            var ghostData = _yeti.TakeSnapshot();
            ghostData.Time = _ghostTimer;
            _ghostRecording.Add(ghostData);

            State = RecordState.Idle;
        }

        public void PauseRecordData()
        {
            if (State != RecordState.Recording && State != RecordState.Rewinding)
                return;

            // Remembered so Resume can tell a paused rewind from paused recording or playback.
            _stateBeforePause = State;
            State = RecordState.Paused;
        }

        public void ResumeRecordData()
        {
            if (State != RecordState.Paused)
                return;

            // A pause taken during a rewind resumes as rewinding, otherwise as recording or playing.
            if (_stateBeforePause == RecordState.Rewinding)
                State = RecordState.Rewinding;
            else
                State = ReadOnly ? RecordState.Playing : RecordState.Recording;
        }

        /// <summary>
        /// Starts only from Recording, Playing or Paused; when Idle or already rewinding it does
        /// nothing.
        /// </summary>
        public void StartRewind()
        {
            if (GameManager.Instance.LevelManager.LevelState != LevelManager.State.Playing)
                return;

            // No start time given so rewind from where you are
            if (State != RecordState.Rewinding && State != RecordState.Idle)
            {
                //Play rewind sound - when adding another sound management check this for problems!
                _rewindAudio = AudioManager.Instance.Play2DSoundFx("game", "rewind", loop: true);
                _rewindTimer = 0.0f;
                _lastRewindTime = 0.0f;

                if (!ReadOnly)
                {
                    // Records the current position as the newest frame so the rewind begins
                    // exactly where the objects are now.
                    TakeSnapshot();

                    var ghostData = _yeti.TakeSnapshot();
                    ghostData.Time = _ghostTimer;
                    _ghostRecording.Add(ghostData);
                }

                foreach (var pair in _snapshots)
                {
                    // An empty list gets cursor -1, which RewindBack skips.
                    _rewindIndices[pair.Key] = pair.Value.Count - 1;
                    pair.Key.RewindStarted();
                }

                _rewindStartTime = InternalTimer;

                if (_yetiCrashTime > 0f)
                    _rewindStartTime = _yetiCrashTime;

                _yetiCrashTime = 0f;
                State = RecordState.Rewinding;
                OnRewindStarted(new RewindEventArgs(_rewindStartTime));
                // A zero step runs RewindBack at the start time, so objects snap to their stored
                // state there and the sound pitch goes to zero.
                AddToRewindTimer(0);
            }
        }

        // Start rewinding at the given time
        public void StartRewind(float startTime)
        {
            if (GameManager.Instance.LevelManager.LevelState != LevelManager.State.Playing)
                return;

            // If this call does not enter Rewinding, the start time below is still overwritten,
            // but the following AddToRewindTimer returns without doing anything.
            StartRewind(); // Regular rewind start

            _rewindStartTime = startTime;
            AddToRewindTimer(0);
        }

        public void StopRewind()
        {
            if (State != RecordState.Rewinding)
                return;

            State = ReadOnly ? RecordState.Playing : RecordState.Recording;
            //Stop rewind sound
            if (_rewindAudio != null)
                _rewindAudio.Stop();

            foreach (var pair in _snapshots)
                pair.Key.RewindEnded();

            if (!ReadOnly)
                RemoveRewindFrames();

            // Example: a rewind started at 10 s that went back 3 s leaves InternalTimer at 7 s,
            // and recording continues from there.
            InternalTimer = _rewindStartTime - _rewindTimer;

            if (!ReadOnly)
            {
                TakeSnapshot();

                var ghostData = _yeti.TakeSnapshot();
                ghostData.Time = _ghostTimer;
                _ghostRecording.Add(ghostData);
            }

            OnRewindEnded(new RewindEventArgs(InternalTimer));
        }

        /// <summary>
        /// Increments each cursor and removes everything from that index to the end, so the
        /// snapshot under the cursor is kept. Example: 10 snapshots with cursor 4 keeps indices 0
        /// to 4; cursor -1 removes all; a cursor at or past the last index removes nothing.
        /// </summary>
        private void RemoveRewindFrames()
        {
            foreach (var pair in _snapshots)
            {
                if (pair.Value.Count == 0)
                    continue;

                var index = ++_rewindIndices[pair.Key];
                if (index < pair.Value.Count)
                {
                    if (index < 0)
                        index = 0;

                    pair.Value.RemoveRange(index, pair.Value.Count - index);
                }
            }
        }

        /// <summary>
        /// Raises the rewind floor to time and, in every list, removes all snapshots up to and
        /// including the last one earlier than time plus one frame. Example: time 5 with snapshots
        /// at 4.9, 5.0, 5.05 and 5.1 removes the first three, since 5.1 is not under 5.0667.
        /// </summary>
        public void RemoveRewindDataFront(float time)
        {
            _minInternalTimer = time;
            foreach (var pair in _snapshots)
            {
                ObjectSnapshot lastSnapshot = null;
                foreach (var objectSnapshot in pair.Value)
                {
                    if (objectSnapshot.Time < time + _frameTime)
                    {
                        lastSnapshot = objectSnapshot;
                    }
                }

                if (lastSnapshot == null)
                    continue;

                var newIndex = pair.Value.IndexOf(lastSnapshot);
                pair.Value.RemoveRange(0, newIndex + 1);
            }
        }

        /// <summary>
        /// Positive steps move back in time, negative steps move forward; it has no effect outside
        /// Rewinding.
        /// </summary>
        public void AddToRewindTimer(float time)
        {
            if (State != RecordState.Rewinding)
                return;

            //Alter volume of rewind sound
            if (_rewindAudio != null)
            {
                // Pitch tracks the step size: a step of 0.1 gives 0.5, 0.2 or more gives the
                // maximum 1, and 0.005 gives 0.025, which the next line mutes to zero.
                var pitch = Mathf.Clamp01(Mathf.Abs(time) * RewindPitchMultiplyer);
                if (pitch < 0.05f)
                    pitch = 0.0f;
                _rewindAudio.pitch = pitch;
            }

            _rewindTimer += time;
            _lastRewindTime = time;
            // Example: start 10, floor 0, timer 9.5 and a step of 1 gives 10.5, clamped to 10, so
            // the search time stops at 0 rather than going negative.
            _rewindTimer = Mathf.Clamp(_rewindTimer, 0.0f, _rewindStartTime - _minInternalTimer);

            AddedTime = time;

            if (_lastRewindTime >= 0)
                RewindBack();
            else
                RewindForward();

            // Listeners get the step, not the resulting time.
            OnRewindUpdated(new RewindEventArgs(time));
        }

        public void Update()
        {
            if (State == RecordState.Idle || State == RecordState.Paused)
                return;

            // Both timers keep running during a rewind; StopRewind overwrites InternalTimer with
            // the rewind point, while _ghostTimer keeps the real elapsed time.
            InternalTimer += Time.deltaTime;
            _ghostTimer += Time.deltaTime;
            if (ReadOnly)
            {
                // In read-only mode a rewind is driven only by AddToRewindTimer; Update does no
                // playback then.
                if (State != RecordState.Playing)
                    return;

                Play();
                _timeSinceLastSnapshot += Time.deltaTime;
            }
            else
            {
                switch (State)
                {
                    case RecordState.Recording:
                    case RecordState.Rewinding:
                        // Object snapshots are taken only while recording, but the ghost snapshot
                        // below is still taken while rewinding.
                        if (State == RecordState.Recording && _timeSinceLastSnapshot >= _frameTime)
                            TakeSnapshot();

                        if (_timeSinceLastSnapshot >= _frameTime)
                        {
                            // Subtracting rather than zeroing keeps the leftover: 0.08 s
                            // accumulated becomes about 0.0133 s, so the average rate stays near
                            // 15 per second.
                            _timeSinceLastSnapshot -= _frameTime;
                            var ghostData = _yeti.TakeSnapshot();
                            ghostData.Time = _ghostTimer;
                            _ghostRecording.Add(ghostData);
                        }
                        _timeSinceLastSnapshot += Time.deltaTime;
                        break;
                }
            }
        }

        /// <summary>
        /// For each object, keeps lower at cursor minus one and upper at the cursor around
        /// InternalTimer and applies an interpolated or nearby stored snapshot.
        /// </summary>
        private void Play()
        {
            foreach (var pair in _snapshots)
            {
                // A cursor at Count means the object has finished playing; empty lists are
                // skipped.
                if (_rewindIndices[pair.Key] >= pair.Value.Count || pair.Value.Count < 1)
                    continue;

                // Before the first snapshot's time nothing is applied; once reached, it is applied
                // only if it is within one frame, so a late arrival does not snap to an old state.
                if (_rewindIndices[pair.Key] < 1)
                {
                    if (pair.Value[0].Time <= InternalTimer)
                    {
                        if (pair.Value[0].Time > InternalTimer - _frameTime)
                            pair.Key.SetSnapshot(pair.Value[0]);

                        _rewindIndices[pair.Key] = 1;
                    }
                    continue;
                }

                var upper = pair.Value[_rewindIndices[pair.Key]];
                var lower = pair.Value[_rewindIndices[pair.Key] - 1];

                // Advances while upper is already in the past; at the last snapshot it applies it
                // if within one frame and pushes the cursor to Count so later calls skip the
                // object.
                while (upper.Time <= InternalTimer && _rewindIndices[pair.Key] < pair.Value.Count - 1)
                {
                    _rewindIndices[pair.Key] = ++_rewindIndices[pair.Key];

                    if (_rewindIndices[pair.Key] >= pair.Value.Count - 1)
                    {
                        _rewindIndices[pair.Key] = pair.Value.Count - 1;
                        if (pair.Value[_rewindIndices[pair.Key]].Time <= InternalTimer)
                        {
                            if (pair.Value[_rewindIndices[pair.Key]].Time > InternalTimer - _frameTime)
                                pair.Key.SetSnapshot(pair.Value[_rewindIndices[pair.Key]]);

                            _rewindIndices[pair.Key]++;
                        }
                    }
                    else
                    {
                        lower = upper;
                        upper = pair.Value[_rewindIndices[pair.Key]];
                    }
                }

                // Objects that do not record continuously can have gaps, so instead of blending
                // across one this uses whichever neighbour lies within one frame of the current
                // time. Example: at 5 s with lower 3.0 and upper 5.03, upper is applied; with
                // neither in range, nothing is applied.
                if (!pair.Key.WillRecordContinuously)
                {
                    if (lower.Time > InternalTimer + _frameTime || lower.Time < InternalTimer - _frameTime)
                    {
                        // Lower is not the snapshot we want
                        Debug.LogWarning("lower not in the time limit, already used");

                        if (upper.Time > InternalTimer + _frameTime || upper.Time < InternalTimer - _frameTime)
                        {
                            // Upper is not the snapshot we want neither
                            Debug.LogWarning("Upper not in the time limit, busrsts");
                            continue;
                        }

                        // Lower is off, Upper is good
                        pair.Key.SetSnapshot(upper);
                        continue;
                    }
                    if (upper.Time > InternalTimer + _frameTime || upper.Time < InternalTimer - _frameTime)
                    {
                        Debug.LogWarning("Upper used: " + upper.Time + " " + InternalTimer + " " + _frameTime + " " + lower.Time);
                        // Upper is off, Lower is good
                        pair.Key.SetSnapshot(lower);
                        continue;
                    }
                }

                // Lerp normally between two values
                var lerpSnapshot = ObjectSnapshot.Lerp(lower, upper, InternalTimer);
                pair.Key.SetSnapshot(lerpSnapshot);
            }
        }

        private void TakeSnapshot()
        {
            // Every object in one pass gets the same timestamp.
            float timeToUse = InternalTimer;

            foreach (var pair in _snapshots)
            {
                // Objects with logging off or returning no snapshot get no entry, which is what
                // creates the gaps handled in Play and the rewind methods.
                if (!pair.Key.LoggingEnabled)
                    continue;

                var snapshot = pair.Key.TakeSnapshot();
                if (snapshot == null)
                    continue;

                snapshot.Time = timeToUse;
                pair.Value.Add(snapshot);
            }
        }

        /// <summary>
        /// Adds one on-demand snapshot for a registered object; unregistered objects are ignored.
        /// </summary>
        public void TakeSnapshot(IRewindable obj)
        {
            if (!_snapshots.ContainsKey(obj))
                return;

            float timeToUse = InternalTimer;

            var snapshot = obj.TakeSnapshot();
            if (snapshot == null)
                return;

            snapshot.Time = timeToUse;
            _snapshots[obj].Add(snapshot);
            // For the yeti a second TakeSnapshot call produces the ghost entry, stamped with the
            // ghost timer.
            if (obj as Yeti == _yeti)
            {
                //Also take a snapshot for the yeti ghost
                snapshot = obj.TakeSnapshot();
                snapshot.Time = _ghostTimer;
                _ghostRecording.Add(snapshot);
            }
        }

        /// <summary>
        /// Mirrors Play but uses the rewind search time, with the tolerance widened to the step
        /// size: a step of -0.2 gives 0.2 instead of about 0.0667, so large jumps still find a
        /// snapshot.
        /// </summary>
        private void RewindForward()
        {
            var searchTime = _rewindStartTime - _rewindTimer;
            var tempFrameTime = Mathf.Max(_lastRewindTime * -1.0f, _frameTime);

            if (searchTime > _rewindStartTime)
                searchTime = _rewindStartTime;

            foreach (var pair in _snapshots)
            {
                var index = _rewindIndices[pair.Key];

                if (index >= pair.Value.Count || pair.Value.Count < 1)
                    continue;

                if (index < 1)
                {
                    if (pair.Value[0].Time <= searchTime)
                    {
                        if (pair.Value[0].Time > searchTime - tempFrameTime)
                            pair.Key.SetSnapshot(pair.Value[0]);

                        _rewindIndices[pair.Key] = 1;
                    }
                    continue;
                }

                var upper = pair.Value[index];
                var lower = pair.Value[index - 1];
                while (upper.Time <= searchTime && index < pair.Value.Count - 1)
                {
                    _rewindIndices[pair.Key] = ++_rewindIndices[pair.Key];
                    index = _rewindIndices[pair.Key];

                    if (index >= pair.Value.Count - 1)
                    {
                        index = pair.Value.Count - 1;
                        if (pair.Value[index].Time <= searchTime)
                        {
                            if (pair.Value[index].Time > searchTime - tempFrameTime)
                                pair.Key.SetSnapshot(pair.Value[index]);

                            _rewindIndices[pair.Key]++;
                        }
                    }
                    else
                    {
                        lower = upper;
                        upper = pair.Value[index];
                    }
                }

                if (!pair.Key.WillRecordContinuously)
                {
                    if (lower.Time > searchTime + tempFrameTime || lower.Time < searchTime - tempFrameTime)
                    {
                        if (upper.Time > searchTime + tempFrameTime || upper.Time < searchTime - tempFrameTime)
                            continue;

                        pair.Key.SetSnapshot(upper);
                        continue;
                    }

                    if (upper.Time > searchTime + tempFrameTime || upper.Time < searchTime - tempFrameTime)
                    {
                        pair.Key.SetSnapshot(lower);
                        continue;
                    }
                }

                var lerpSnapshot = ObjectSnapshot.Lerp(lower, upper, searchTime);
                pair.Key.SetSnapshot(lerpSnapshot);
            }
        }

        /// <summary>
        /// Walks each cursor downward; here upper is the earlier snapshot (index minus one) and
        /// lower the later one at the cursor, and the tolerance is the larger of the step and one
        /// frame.
        /// </summary>
        private void RewindBack()
        {
            var searchTime = _rewindStartTime - _rewindTimer;
            var tempFrameTime = Mathf.Max(_lastRewindTime, _frameTime);

            // Floors the search time just below zero so the first snapshot, recorded at time zero,
            // still counts as reached.
            if (searchTime <= -_frameTime)
                searchTime = -_frameTime;

            foreach (var pair in _snapshots)
            {
                var index = _rewindIndices[pair.Key];

                // Cursor -1 means the object is already before its first snapshot; RewindForward
                // picks it up again if the direction flips.
                if (index < 0)
                    continue;

                // Brings back a cursor that playback or RewindForward pushed past the end.
                if (index >= pair.Value.Count)
                    _rewindIndices[pair.Key] = index = pair.Value.Count - 1;

                // At the first snapshot, once the search time is at or before it, it is applied if
                // within tolerance and the cursor moves to -1.
                if (index == 0)
                {
                    if (pair.Value[index].Time >= searchTime)
                    {
                        if (pair.Value[index].Time < searchTime + tempFrameTime)
                            pair.Key.SetSnapshot(pair.Value[index]);

                        _rewindIndices[pair.Key] = index - 1;
                    }
                    continue;
                }

                var lower = pair.Value[index];
                var upper = pair.Value[index - 1];

                // Steps back while the earlier neighbour is still at or after the search time;
                // reaching index 0 applies the first snapshot under the same rule and moves the
                // cursor to -1.
                while (upper.Time >= searchTime && index >= 1)
                {
                    _rewindIndices[pair.Key] = --_rewindIndices[pair.Key];
                    index = _rewindIndices[pair.Key];

                    if (index == 0)
                    {
                        if (pair.Value[index].Time >= searchTime)
                        {
                            if (pair.Value[index].Time < searchTime + tempFrameTime)
                                pair.Key.SetSnapshot(pair.Value[index]);

                            _rewindIndices[pair.Key]--;
                        }
                    }
                    else
                    {
                        lower = upper;
                        upper = pair.Value[index - 1];
                    }
                }

                // Same gap rule as Play: use whichever neighbour is within tolerance, or nothing
                // if neither is.
                if (!pair.Key.WillRecordContinuously)
                {
                    if (upper.Time > searchTime + tempFrameTime || upper.Time < searchTime - tempFrameTime)
                    {
                        if (lower.Time > searchTime + tempFrameTime || lower.Time < searchTime - tempFrameTime)
                            continue;

                        pair.Key.SetSnapshot(lower);
                        continue;
                    }
                    if (lower.Time > searchTime + tempFrameTime || lower.Time < searchTime - tempFrameTime)
                    {
                        pair.Key.SetSnapshot(upper);
                        continue;
                    }
                }

                // Earlier snapshot first, the same order Play and RewindForward use.
                var lerpSnapshot = ObjectSnapshot.Lerp(upper, lower, searchTime);
                pair.Key.SetSnapshot(lerpSnapshot);
            }
        }

        #region GhostData

        /// <summary>
        /// Builds a list of Hashtables from the ghost recording, the same shape LoadJSON reads. It
        /// clears velocity, angular velocity and pose data on the stored snapshots themselves, so
        /// those fields are also gone from the in-memory ghost list afterwards.
        /// </summary>
        public ArrayList SaveGhostData()
        {
            var tempTable = new ArrayList();
            foreach (var snap in _ghostRecording)
            {
                snap.AngularVelocities = null;
                snap.Velocities = null;
                snap.PoseInfo = null;
                tempTable.Add(snap.GetHashtable());
            }
            return tempTable;
        }

        /// <summary>
        /// Serializes the yeti's main recording instead, which has rewound frames cut off and uses
        /// rewound times; it also clears fields on the stored snapshots, here the extra lerp values
        /// rather than the pose.
        /// </summary>
        public ArrayList SaveGhostDataOld()
        {
            var tempTable = new ArrayList();
            foreach (var snap in _snapshots[_yeti])
            {
                snap.ExtraLerpingValues = null;
                snap.AngularVelocities = null;
                snap.Velocities = null;
                tempTable.Add(snap.GetHashtable());
            }
            return tempTable;
        }

        #endregion
    }
}
