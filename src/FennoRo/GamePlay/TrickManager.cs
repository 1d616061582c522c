/*
 * Turns per-frame board contact, rotation and pose into trick sequences and a running score. Each
 * UpdateTrickInfo call first ages two live trick slots, one for air time and one for a grind, grab
 * or manual. It then activates tricks from the current surfaces, counts flips and grabs while
 * airborne, and ends the sequence on the first frame with nothing live. Listeners hear when the
 * first trick joins, when each later one joins and when the sequence ends. TakeSnapshot and
 * SetSnapshot capture and restore the state for rewinding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalviTra.Library.Localization;

using UnityEngine;

namespace FennoRo.GamePlay
{
    public class TrickManager : IRewindable
    {
        public delegate void TrickInfoEventHandler(TrickManager trickManager, TrickInfoEventArgs trickInfoEventArgs);

        public event TrickInfoEventHandler TrickSequenceStartedEvent;
        public event TrickInfoEventHandler TrickAddedEvent;
        public event TrickInfoEventHandler TrickSequenceEndedEvent;

        private void OnTrickSequenceStartedEvent(TrickInfoEventArgs trickInfoEventArgs)
        {
            var handler = TrickSequenceStartedEvent;
            if (handler != null) handler(this, trickInfoEventArgs);
        }

        private void OnTrickAddedEvent(TrickInfoEventArgs trickInfoEventArgs)
        {
            var handler = TrickAddedEvent;
            if (handler != null) handler(this, trickInfoEventArgs);
        }

        private void OnTrickSequenceEndedEvent(TrickInfoEventArgs trickInfoEventArgs)
        {
            var handler = TrickSequenceEndedEvent;
            if (handler != null) handler(this, trickInfoEventArgs);
        }

        public bool IsEnabled { get; set; }

        public bool LoggingEnabled { get; private set; }

        public bool WillRecordContinuously { get; private set; }

        public float LastTotalAirtime { get; set; }

        public float CurrentAirTime { get; private set; }

        public bool IsCurrentInAir { get; private set; }

        public bool IsGrinding { get; private set; }

        public int SequenceScore
        {
            get { return Mathf.RoundToInt(_sequenceScore); }
        }

        public bool IsSequenceActive { get; private set; }

        private const int MaxDisplayCharacters = 30;
        /// <summary>
        /// One flag per Trick value, set once that trick has scored; the number of set flags
        /// multiplies every frame's score. Indexing by (int)trick needs each Trick value to be
        /// below the member count.
        /// </summary>
        private bool[] _uniqueTricks = new bool [Enum.GetValues(typeof (Trick)).Length];
        private TrickInfo _lastPerformedTrick;
        private TrickInfo _lastAirTimeTrick;
        private List<TrickInfo> _sequenceTricks = new List<TrickInfo>();
        private float _sequenceScore;
        /// <summary>
        /// True at the start of every frame; a live or newly activated trick, or a counted flip,
        /// clears it.
        /// </summary>
        private bool _sequenceShouldEnd;
        private float _totalRotation;
        private float _previousYetiRotation;
        private int _backflipCount;
        private int _frontflipCount;

        public TrickManager()
        {
            Reset();

            WillRecordContinuously = false;
            IsEnabled = true;
        }

        public void UpdateTrickInfo(SurfaceType noseSurface, SurfaceType tailSurface, float rotation, Vector2 poseInfo)
        {
            if (IsEnabled == false) return;
            _sequenceShouldEnd = true;
            float trickScore = 0f;
            bool didTrick = false;

            // Update last performed trick
            if (_lastPerformedTrick.EndDelay > 0f)
            {
                _sequenceShouldEnd = !UpdateTrick(ref _lastPerformedTrick, ref trickScore);
            }

            // Update last air time trick
            if (_lastAirTimeTrick.EndDelay > 0f)
            {
                // The && keeps the result from the slot above, so the sequence may end only if
                // neither slot is still live.
                _sequenceShouldEnd = !UpdateTrick(ref _lastAirTimeTrick, ref trickScore) && _sequenceShouldEnd;
            }


            // Slots are aged before activation, so a trick activated in this call starts counting
            // down on the next call.
            UpdateAir(noseSurface, tailSurface);

            // Outside a live air trick, the rotation baseline follows the board and the total is
            // dropped, so rotation on the ground never counts toward a flip.
            if (_lastAirTimeTrick.EndDelay > 0f)
            {
                UpdateFlips(rotation, ref trickScore);
                didTrick = UpdateGrabs(poseInfo);
            }
            else
            {
                _previousYetiRotation = rotation;
                _totalRotation = 0f;
            }

            if (!didTrick) didTrick = UpdateGrinds(noseSurface, tailSurface);
            if (!didTrick) UpdateManuals(noseSurface, tailSurface);

            // Per-frame score grows with hold time and variety. If only a grind at Counter 0.5
            // scores, it adds 0.5 × 1.3 = 0.65, and with two distinct tricks flagged the sequence
            // gains 1.3 that frame.
            _sequenceScore += trickScore*_uniqueTricks.Count(didStunt => didStunt);

            // it is set to true when a sequence is active and to false when a sequence is ended
            LoggingEnabled = IsSequenceActive = !_sequenceShouldEnd;

            if (_sequenceShouldEnd == true)
            {
                EndSequence(true);
            }
        }

        private static bool IsOnGrindableSurface(SurfaceType surface)
        {
            return
                surface == SurfaceType.Grind ||
                surface == SurfaceType.GrindMetal ||
                surface == SurfaceType.GrindRock ||
                surface == SurfaceType.GrindWood ||
                surface == SurfaceType.GrindIce;
        }

        /// <summary>
        /// Ages one slot by the frame time and returns whether it is still live. While StartDelay
        /// remains, it only counts down; when the delay runs out, the trick joins _sequenceTricks
        /// with a started or added event. From then on, each frame raises Counter, adds Counter ×
        /// ScoreMultiplier and flags the trick. EndDelay counts down in both phases, so a grind
        /// (0.25 start, 0.1 end) touched for under about 0.15 s expires before joining.
        /// </summary>
        private bool UpdateTrick(ref TrickInfo trick, ref float score)
        {
            if (trick.StartDelay > 0f)
            {
                trick.AddToStartDelay(-Time.deltaTime);

                if (trick.StartDelay <= 0f)
                {
                    if (_sequenceTricks.Count == 0)
                    {
                        OnTrickSequenceStartedEvent(new TrickInfoEventArgs(trick.Trick, true, _sequenceTricks));
                    }
                    else
                    {
                        OnTrickAddedEvent(new TrickInfoEventArgs(trick.Trick, true, _sequenceTricks));
                    }
                    _sequenceTricks.Add(trick);
                }
            }
            else
            {
                trick.AddToCounter(Time.deltaTime);
                score += trick.Counter*trick.ScoreMultiplier;
                _uniqueTricks[(int) trick.Trick] = true;
            }

            trick.AddToEndDelay(-Time.deltaTime);

            return trick.EndDelay > 0f;
        }

        /// <summary>
        /// Air time needs nose and tail both on Air. CurrentAirTime shows the air Counter while the
        /// slot is live. Once the slot has expired and the board is off the air, CurrentAirTime
        /// drops to 0 and LastTotalAirtime takes the final Counter.
        /// </summary>
        private void UpdateAir(SurfaceType noseSurface, SurfaceType tailSurface)
        {
            bool inAir = false;

            if (noseSurface == tailSurface && noseSurface == SurfaceType.Air)
            {
                ActivateTrick(Trick.AirTime, TrickData.Air, ref _lastAirTimeTrick);
                inAir = true;
            }

            CurrentAirTime = _lastAirTimeTrick.Counter;

            if (_lastAirTimeTrick.EndDelay > 0f)
            {
                _sequenceShouldEnd = false;
            }
            else if (inAir == false)
            {
                CurrentAirTime = 0f;
                LastTotalAirtime = _lastAirTimeTrick.Counter;
            }
        }

        /// <summary>
        /// The step is wrapped to -180..180 so crossing the seam counts as a small turn: going from
        /// 170 to -170 gives +20, not -340. Positive totals make backflips and negative ones
        /// frontflips. Each flip joins the sequence at once, without an event or start delay, adds
        /// FlipScore and keeps the leftover angle. So just over 560 degrees one way counts two
        /// flips (200, then 360). At most one flip counts per call.
        /// </summary>
        private void UpdateFlips(float rotation, ref float score)
        {
            float rotationDiff = rotation - _previousYetiRotation;
            if (rotationDiff > 180f)
                rotationDiff -= 360f;
            else if (rotationDiff < -180f)
                rotationDiff += 360f;

            _totalRotation += rotationDiff;
            _previousYetiRotation = rotation;

            float requiredAngle = TrickData.FirstFlipAngle;
            if (_backflipCount > 0 || _frontflipCount > 0) requiredAngle = 360f;

            if (_totalRotation > requiredAngle)
            {
                _backflipCount++;

                _totalRotation -= requiredAngle;

                var trickInfo = new TrickInfo(TrickData.None)
                                {
                                    Trick = Trick.Backflip,
                                    Counter = 1f
                                };

                _sequenceTricks.Add(trickInfo);
                _sequenceShouldEnd = false;
                score += TrickData.FlipScore;
            }
            else if (_totalRotation < -requiredAngle)
            {
                _frontflipCount++;

                _totalRotation += requiredAngle;

                var trickInfo = new TrickInfo(TrickData.None)
                                {
                                    Trick = Trick.Frontflip,
                                    Counter = 1f
                                };

                _sequenceTricks.Add(trickInfo);
                _sequenceShouldEnd = false;
                score += TrickData.FlipScore;
            }
        }

        /// <summary>
        /// A pose of (-0.6, -0.7) has length about 0.92 and y inside the band, so it is a NoseGrab;
        /// an x of 0 or more gives a TailGrab instead.
        /// </summary>
        private bool UpdateGrabs(Vector2 poseInfo)
        {
            if (poseInfo.magnitude < TrickData.MinimumPoseMagnitude) return false;
            if (poseInfo.y < TrickData.MinimumPoseInfoY || poseInfo.y > TrickData.MaximumPoseInfoY) return false;

            if (poseInfo.x < 0)
            {
                ActivateTrick(Trick.NoseGrab, TrickData.Grab, ref _lastPerformedTrick);
            }
            else
            {
                ActivateTrick(Trick.TailGrab, TrickData.Grab, ref _lastPerformedTrick);
            }
            return true;
        }

        /// <summary>
        /// Ends on two different grind types, or a grind plus ground, match none of the cases and
        /// return false, so manuals are tried next.
        /// </summary>
        private bool UpdateGrinds(SurfaceType noseSurface, SurfaceType tailSurface)
        {
            bool noseIsGrindableSurface = IsOnGrindableSurface(noseSurface);
            if (noseIsGrindableSurface && noseSurface == tailSurface)
            {
                ActivateTrick(Trick.FiftyFifty, TrickData.Grind, ref _lastPerformedTrick);
                return true;
            }

            if (noseIsGrindableSurface && tailSurface == SurfaceType.Air)
            {
                ActivateTrick(Trick.NoseGrind, TrickData.Grind, ref _lastPerformedTrick);
                return true;
            }

            if (IsOnGrindableSurface(tailSurface) && noseSurface == SurfaceType.Air)
            {
                ActivateTrick(Trick.TailGrind, TrickData.Grind, ref _lastPerformedTrick);
                return true;
            }
            return false;
        }

        private void UpdateManuals(SurfaceType noseSurface, SurfaceType tailSurface)
        {
            if (noseSurface == SurfaceType.Ground && tailSurface == SurfaceType.Air)
            {
                ActivateTrick(Trick.NoseManual, TrickData.Manual, ref _lastPerformedTrick);
            }

            if (tailSurface == SurfaceType.Ground && noseSurface == SurfaceType.Air)
            {
                ActivateTrick(Trick.Manual, TrickData.Manual, ref _lastPerformedTrick);
            }
        }

        /// <summary>
        /// Re-activating the same live type only restores EndDelay, so the start delay and Counter
        /// carry on; any other case starts a fresh copy of the template. IsCurrentInAir and
        /// IsGrinding follow the last call of the frame, so a grab in the air clears
        /// IsCurrentInAir.
        /// </summary>
        private void ActivateTrick(Trick type, TrickInfo defaultTrick, ref TrickInfo performedTrick)
        {
            _sequenceShouldEnd = false;

            if (performedTrick.EndDelay > 0f && performedTrick.Trick == type)
            {
                performedTrick.EndDelay = defaultTrick.EndDelay;
            }
            else
            {
                performedTrick = new TrickInfo(defaultTrick) {Trick = type};
            }

            IsCurrentInAir = (type == Trick.AirTime);
            IsGrinding = (type == Trick.NoseGrind || type == Trick.TailGrind || type == Trick.FiftyFifty);
        }

        /// <summary>
        /// Listeners receive the live list, which Reset empties right after, so they must read or
        /// copy it during the event. With no joined trick, nothing happens, not even a reset.
        /// </summary>
        public void EndSequence(bool success)
        {
            if (_sequenceTricks.Count == 0)
            {
                return;
            }

            OnTrickSequenceEndedEvent(new TrickInfoEventArgs(Trick.None, success, _sequenceTricks));

            Reset();
            GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
        }

        /// <summary>
        /// Leaves IsEnabled, the rotation baseline, the air-time readouts and IsGrinding untouched;
        /// the sequence list is cleared in place.
        /// </summary>
        public void Reset()
        {
            _lastPerformedTrick = new TrickInfo(TrickData.None);
            _lastAirTimeTrick = new TrickInfo(TrickData.None);
            _totalRotation = 0f;
            _backflipCount = 0;
            _frontflipCount = 0;
            _sequenceScore = 0f;
            IsSequenceActive = false;

            _sequenceTricks.Clear();
            for (int i = 0; i < _uniqueTricks.Count(); i++)
            {
                _uniqueTricks[i] = false;
            }

            LoggingEnabled = false;
        }

        /// <summary>
        /// Walks the tricks newest first, skips AirTime, uses a None sentinel to flush the last
        /// run, and collapses equal neighbours. For example, oldest-first [FiftyFifty, Backflip,
        /// Backflip] walks as Backflip, Backflip, FiftyFifty, None and produces "2 x Backflip + "
        /// and "FiftyFifty + ". Reversed and stripped of the final " + ", this reads "FiftyFifty +
        /// 2 x Backflip", with localized names. Once the text passes 30 characters, the walk stops
        /// and "... + " is added, which ends up in front of the newest tricks.
        /// </summary>
        public override string ToString()
        {
            if (_sequenceTricks.Count == 0)
            {
                return string.Empty;
            }

            var sequence = _sequenceTricks.Where(t => t.Trick != Trick.AirTime).Reverse().ToList();

            if (sequence.Count == 0) return string.Empty;

            sequence.Add(TrickData.None);

            Trick lastTrick = Trick.None;
            int lastTrickCounter = 1;
            int length = 0;

            var displayText = new List<string>();
            foreach (var trick in sequence)
            {
                if (trick.Trick == lastTrick)
                {
                    lastTrickCounter++;
                }
                else
                {
                    if (lastTrickCounter > 1)
                    {
                        string multiText = String.Format("{0} x {1} + ", lastTrickCounter, TrickString(lastTrick));
                        displayText.Add(multiText);
                        length += multiText.Length;
                        lastTrickCounter = 1;
                    }
                    else if (lastTrick != Trick.None)
                    {
                        string singleText = String.Format("{0} + ", TrickString(lastTrick));
                        displayText.Add(singleText);
                        length += singleText.Length;
                    }

                    lastTrick = trick.Trick;
                    if (length > MaxDisplayCharacters)
                    {
                        displayText.Add("... + ");
                        break;
                    }
                }
            }

            StringBuilder trickString = new StringBuilder();
            for (int i = displayText.Count - 1; i >= 0; i--)
            {
                trickString.Append(displayText[i]);
            }

            trickString.Remove(trickString.Length - 3, 3);

            return trickString.ToString();
        }

        /// <summary>
        /// The key is "trick_" plus the lowercased enum name, so FiftyFifty looks up
        /// trick_fiftyfifty.
        /// </summary>
        private string TrickString(Trick trick)
        {
            return Localization.Instance.GetLocalizedString("trick_" + trick.ToString().ToLower());
        }

        /// <summary>
        /// Floats go into AngularVelocities and the rest into Extra, in the order SetSnapshot reads
        /// back by index, so both methods must change together. The slot objects are added
        /// themselves, and their Counters are kept again as floats that SetSnapshot writes back
        /// onto them.
        /// </summary>
        public ObjectSnapshot TakeSnapshot()
        {
            var snapshot = new ObjectSnapshot(8)
                           {
                               AngularVelocities = new List<float>
                               {
                                   _sequenceScore, _totalRotation, _previousYetiRotation, _lastPerformedTrick.Counter,
                                   _lastAirTimeTrick.Counter
                               }
                           };
            snapshot.Extra.Add(_lastPerformedTrick);
            snapshot.Extra.Add(_lastAirTimeTrick);
            snapshot.Extra.Add(new List<TrickInfo>(_sequenceTricks));
            // The flag array goes in as a copy, since Reset clears it in place.
            snapshot.Extra.Add((bool[]) _uniqueTricks.Clone());
            snapshot.Extra.Add(_sequenceShouldEnd);
            snapshot.Extra.Add(_backflipCount);
            snapshot.Extra.Add(_frontflipCount);
            snapshot.Extra.Add(IsSequenceActive);

            return snapshot;
        }

        /// <summary>
        /// Copies the list and flag array again, so later play cannot change the stored snapshot. A
        /// missing index or wrong cast is caught and logged, but fields assigned before it keep
        /// their new values.
        /// </summary>
        public void SetSnapshot(ObjectSnapshot snapshot)
        {
            try
            {
                _sequenceScore = snapshot.AngularVelocities[0];
                _totalRotation = snapshot.AngularVelocities[1];
                _previousYetiRotation = snapshot.AngularVelocities[2];
                _lastPerformedTrick = (TrickInfo) snapshot.Extra[0];
                _lastPerformedTrick.Counter = snapshot.AngularVelocities[3];
                _lastAirTimeTrick = (TrickInfo) snapshot.Extra[1];
                _lastAirTimeTrick.Counter = snapshot.AngularVelocities[4];
                _sequenceTricks = new List<TrickInfo>((List<TrickInfo>) snapshot.Extra[2]);
                _uniqueTricks = (bool[]) ((bool[]) snapshot.Extra[3]).Clone();
                _sequenceShouldEnd = (bool) snapshot.Extra[4];
                _backflipCount = (int) snapshot.Extra[5];
                _frontflipCount = (int) snapshot.Extra[6];
                IsSequenceActive = (bool) snapshot.Extra[7];
                LoggingEnabled = IsSequenceActive;
            }
            catch (Exception)
            {
                Debug.LogError("Error in TrickInfo: wrong type of snapshot set.");
            }
        }

        public void RewindStarted()
        {
        }

        public void RewindEnded()
        {
        }
    }
}
