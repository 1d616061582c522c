/*
 * Static bridge to an Android notification helper object, fetched from the library the first time
 * Java is read. Local notifications are scheduled and cancelled by direct helper calls, while
 * ClearAllLocalNotifications only logs. Push registration subscribes to the native listener's
 * token event before asking the helper to register. That handler removes itself on the first token
 * and re-raises the result as NotificationTokenReceivedEvent.
 */
using UnityEngine;
using System;

namespace RalviTra.Library.Utilities
{
    public class NotificationManager
    {
        public class NotificationTokenReceivedArgs
        {
            public NotificationTokenReceivedArgs(bool success, string notificationToken)
            {
                Success = success;
                NotificationToken = notificationToken;
            }
        
            public bool Success { get; private set; }
            public string NotificationToken { get; private set; }
        }
    
        public delegate void NotificationTokenReceivedDelegate(NotificationTokenReceivedArgs eventArgs);
        
        public static event NotificationTokenReceivedDelegate NotificationTokenReceivedEvent;
        private static AndroidJavaObject _java;
        
        private static AndroidJavaObject Java
        {
            get
            {
                // Fetched once and cached; later calls reuse the same helper object.
                if (_java == null)
                {
                    _java = RalviTraLibrary.Instance.AndroidLibrary.GetStatic<AndroidJavaObject>("NotificationHelper");
                }
                return _java;
            }
        }

        private static void OnNotificationTokenReceived(NotificationTokenReceivedArgs eventArgs)
        {
            if(NotificationTokenReceivedEvent != null)
                NotificationTokenReceivedEvent(eventArgs);
        }
        
        public static void SheduleLocalNotification(DateTime date, string title, string message, bool repeatEachDay, string okButton = "ok")
        {
            // The date is sent as text in the current culture's general "G" format, so the Java
            // side must parse that layout.
            Java.Call("ScheduleLocalNotification", new object[] {date.ToString("G"), title, message, repeatEachDay});
        }
        
        public static void ClearAllLocalNotifications()
        {
            Debug.Log("LocalNotifications not supported, clear all local notifications.");
        }
        
        public static void CancelAllLocalNotifications()
        {
            Java.Call("CancelLocalAllNotifications");
        }
        
        public static void RegisterForPushNotifications()
        {
            // The subscription comes before the register call, so a token delivered during the
            // call is still caught.
            NativeListener.PushTokenReceivedEvent += TokenReceived;
            Java.Call("RegisterDevice");
        }

        private static void TokenReceived(NativeListener.PushTokenReceivedArgs eventArgs)
        {
            // Unsubscribing first makes each registration deliver a single token event.
            NativeListener.PushTokenReceivedEvent -= TokenReceived;
            OnNotificationTokenReceived(new NotificationTokenReceivedArgs(eventArgs.Success, eventArgs.Token));
        }
    }
}
