// Stand-in for UnityEngine's Android JNI types (no device or Java library here: calls are logged).

namespace UnityEngine
{
    public static class AndroidJNI
    {
    }

    public class AndroidJavaObject
    {
        private readonly string _className;

        public AndroidJavaObject(string className, params object[] args)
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
        /// A static field holding an object answers with an object standing for that Java helper,
        /// named after the field (e.g. "NotificationHelper"); other fields read as the type's default.
        /// </summary>
        public FieldType GetStatic<FieldType>(string fieldName)
        {
            Debug.Log("JNI: " + _className + "." + fieldName);
            if (typeof(FieldType) == typeof(AndroidJavaObject))
            {
                return (FieldType)(object)new AndroidJavaObject(fieldName);
            }
            return default(FieldType);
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
