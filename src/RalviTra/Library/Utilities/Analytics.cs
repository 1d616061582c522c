using System.Collections.Generic;
using AndroidJNI = UnityEngine.AndroidJNI;

namespace RalviTra.Library.Utilities
{
    /// <summary>
    /// Thin front for Flurry that turns object-valued parameters into the string dictionaries the
    /// plugin takes.
    /// </summary>
    public static class Analytics
    {
        public const string FlurryApplicationKey = "YOUR_FLURRY_API_KEY";

        /// <summary>
        /// Initializes the plugins. Has to be called before all other methods of the Analytics class.
        /// </summary>
        public static void Initialize()
        {
            Flurry.FlurryManager.Init();
        }

        /// <summary>
        /// Starts the session.
        /// </summary>
        public static void StartSession()
        {
            Flurry.FlurryManager.StartSession(FlurryApplicationKey);
        }

        /// <summary>
        /// A null argument gives an empty dictionary, not null, so every event is later sent
        /// through the with-parameters path.
        /// </summary>
        public static Dictionary<string, string> DictionaryToFlurry(Dictionary<string, object> arguments)
        {
            var flurryDict = new Dictionary<string, string>();
            if(arguments == null)
                return flurryDict;
            foreach (var kvp in arguments)
            {
                // Each value is turned to text with ToString; a null value becomes an empty string.
                flurryDict.Add(kvp.Key, kvp.Value != null ? kvp.Value.ToString() : string.Empty);
            }
            return flurryDict;
        }


        ///<summary>
        /// Add passed named event with passed parameters to queue for later send.
        /// </summary>
        public static void LogEvent(string eventName, Dictionary<string, object> arguments = null)
        {
            // Only queues the event; it is sent later by the throttled coroutine once a session
            // has started.
            Flurry.FlurryManager.LogEvent(eventName, DictionaryToFlurry(arguments));
        }

        ///<summary>
        /// Add passed start timed event with passed parameters to queue for later send.
        /// </summary>
        public static void StartTimedEvent(string eventName, Dictionary<string, object> arguments)
        {
            Flurry.FlurryManager.StartTimedEvent(eventName, DictionaryToFlurry(arguments));
        }

        ///<summary>
        /// Add passed end timed event with passed parameters to queue for later send.
        /// </summary>
        public static void EndTimedEvent(string eventName, Dictionary<string, object> arguments = null)
        {
            Flurry.FlurryManager.EndTimedEvent(eventName, DictionaryToFlurry(arguments));
        }
    }
}
