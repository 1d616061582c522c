using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Flurry
{
    /// <summary>
    /// https://developer.yahoo.com/flurry/docs/publisher/code/unity/#android-1
    /// </summary>
    public static class FlurryManager
    {
        /// <summary>
        /// Seconds that must pass between two native calls; at most one queued event is sent per
        /// interval.
        /// </summary>
        const float TimeBetweenEventCalls = 1.1f;

        enum EventType
        {
            Event,
            StartTimed,
            EndTimed
        }

        public enum Gender
        {
            Male,
            Female,
            Unknown
        }

        /// <summary>
        /// Grows every frame even when the queue is empty, so the first event after a quiet spell
        /// goes out at once.
        /// </summary>
        private static float _timeSinceLastEventSent;
        private static AndroidJavaObject _java;
        private static Queue<EventCallData> _eventCallData = new Queue<EventCallData>();
        private struct EventCallData
        {
            public EventType EventType;
            public string EventName;
            public Dictionary<string, string> EventParameters;
        }

        public static void Init()
        {
            // Must run before any other call here, since every native call goes through this
            // object.
            _java = RalviTraLibrary.Instance.AndroidLibrary.GetStatic<AndroidJavaObject>("FlurryHelper");
        }

        public static void StartSession(string appId)
        {
            _java.Call("StartSession", appId);

            // The send loop starts only here, so events queued before StartSession wait until a
            // session begins; each call starts another loop.
            CoroutineStarter.Instance.StartCoroutine(SendEventsToFlurry());
        }

        public static void EndSession()
        {
            _java.Call("EndSession");
        }

        ///<summary>
        /// This method sets a user'sID.This user's ID allows Flurry to identify logs for individual consumers 
        // across sessions and devices.This method must be called BEFORE StartSession(apiKey) method is invoked.
        ///If this method is passed null for the userId the method call will be ignored .The user ID cannot be cleared or set to null once assigned.
        /// </summary>
        public static void SetUserId(string id)
        {
            _java.Call("SetUserId", id);
        }

        ///<summary>
        /// Use this method to report the age of the current user of this application. This call is optional.
        /// This method must be called BEFORE StartSession(apiKey) method is invoked.
        /// </summary>
        public static void SetAge(int age)
        {
            _java.Call("SetAge", age);
        }

        ///<summary>
        /// If using Flurry segmenting, this method sets the consumer's gender.This method must be called BEFORE StartSession(apiKey) method is invoked.
        /// </summary>
        public static void SetGender(Gender gender)
        {
            _java.Call("SetGender", gender.ToString());
        }

        ///<summary>
        /// Add passed named event with passed parameters to queue for later send.
        /// </summary>
        public static void LogEvent(string eventName, Dictionary<string, string> parameters)
        {
            // EventType is left at its default, Event, so this is sent as a plain untimed event.
            _eventCallData.Enqueue(new EventCallData { EventName = eventName, EventParameters = parameters });
        }

        ///<summary>
        /// Add passed start timed event with passed parameters to queue for later send.
        /// </summary>
        public static void StartTimedEvent(string eventName, Dictionary<string, string> parameters)
        {
            _eventCallData.Enqueue(new EventCallData
            {
                EventType = EventType.StartTimed,
                EventName = eventName,
                EventParameters = parameters,
            });
        }

        ///<summary>
        /// Add passed end timed event with passed parameters to queue for later send.
        /// </summary>
        public static void EndTimedEvent(string eventName, Dictionary<string, string> parameters)
        {
            _eventCallData.Enqueue(new EventCallData
            {
                EventType = EventType.EndTimed,
                EventName = eventName,
                EventParameters = parameters
            });
        }

        private static IEnumerator SendEventsToFlurry()
        {
            while (true)
            {
                _timeSinceLastEventSent += Time.deltaTime;
                // One event per interval: with 10 events queued, the last leaves about 10 × 1.1 =
                // 11 seconds later.
                if (_timeSinceLastEventSent >= TimeBetweenEventCalls && _eventCallData.Count > 0)
                {
                    var data = _eventCallData.Dequeue();
                    var eventName = data.EventName;
                    switch (data.EventType)
                    {
                        case EventType.Event:
                            if (data.EventParameters == null)
                            {
                                // The bool tells the native side whether the event is timed.
                                _java.Call("LogEvent", eventName, false);
                            }
                            else
                            {
                                string[] keys = data.EventParameters.Keys.ToArray();
                                string[] values = data.EventParameters.Values.ToArray();
                                int paramsSize = data.EventParameters.Count;
                                // Keys and values are sent as parallel arrays; both come from the
                                // same dictionary unchanged, so their orders match.
                                _java.Call("LogEventWithParameters", eventName, false, keys, values, paramsSize);
                            }
                            break;
                        case EventType.StartTimed:
                            if (data.EventParameters == null)
                            {
                                _java.Call("LogEvent", eventName, true);
                            }
                            else
                            {
                                string[] keys = data.EventParameters.Keys.ToArray();
                                string[] values = data.EventParameters.Values.ToArray();
                                int paramsSize = data.EventParameters.Count;
                                _java.Call("LogEventWithParameters", eventName, true, keys, values, paramsSize);
                            }
                            break;
                        case EventType.EndTimed:
                            if (data.EventParameters == null)
                            {
                                _java.Call("EndTimedEvent", eventName);
                            }
                            else
                            {
                                string[] keys = data.EventParameters.Keys.ToArray();
                                string[] values = data.EventParameters.Values.ToArray();
                                int paramsSize = data.EventParameters.Count;
                                _java.Call("EndTimedEventWithParameters", eventName, keys, values, paramsSize);
                            }
                            break;


                    }
                    // The timer is reset only after a send, so the interval counts from the last
                    // event that went out.
                    _timeSinceLastEventSent = 0;
                }
                // Yields once per frame, so Time.deltaTime adds up real frame time.
                yield return null;
            }

        }


    }
}
