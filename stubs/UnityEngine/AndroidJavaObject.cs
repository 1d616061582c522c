// Stand-in for UnityEngine's Android JNI types (no device or Java library here: calls are logged).

namespace UnityEngine
{
    public static class AndroidJNI
    {
    }

    public class AndroidJavaObject
    {
        private readonly string _className;

        public AndroidJavaObject(string className)
        {
            _className = className;
        }

        /// <summary>
        /// Logs the call; the Java method's result, if any, is not here.
        /// </summary>
        public void Call(string methodName, params object[] args)
        {
            Log(methodName, args);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Log(methodName, args);

            // The Java side plays the logo video and reports its end through UnitySendMessage;
            // with no video here it ends at once.
            if (methodName == "PlayLogoIntro")
            {
                SendToUnity("GameManagerAgent", "IntroVideoFinished", string.Empty);
            }
        }

        /// <summary>
        /// The scripts read only static fields holding a Java helper: the answer is an object
        /// standing for it, named after the field (e.g. "NotificationHelper").
        /// </summary>
        public FieldType GetStatic<FieldType>(string fieldName)
        {
            Debug.Log("JNI: " + _className + "." + fieldName);
            return (FieldType)(object)new AndroidJavaObject(fieldName);
        }

        private void Log(string methodName, object[] args)
        {
            Debug.Log("JNI: " + _className + "." + methodName + "(" + string.Join(", ", args) + ")");
        }

        /// <summary>
        /// What the Java library's UnitySendMessage(receiver, method, message) does: the message
        /// reaches the scene in the next frame.
        /// </summary>
        private static void SendToUnity(string receiver, string methodName, string message)
        {
            EngineLoop.Post(delegate
            {
                GameObject gameObject = GameObject.Find(receiver);
                if (gameObject == null)
                {
                    Debug.LogWarning("SendMessage: object " + receiver + " not found!");
                    return;
                }
                gameObject.SendMessage(methodName, message);
            });
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(className)
        {
        }
    }
}
