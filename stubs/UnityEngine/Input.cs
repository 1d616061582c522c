// Stand-in for UnityEngine's Input and its types (no device here: no touches, keys or tilt).
namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        A = 97,
        D = 100,
        P = 112
    }

    public enum TouchPhase
    {
        Began = 0,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; }

        public Vector2 position { get; }

        public TouchPhase phase { get; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
    }

    public static class Input
    {
        private static readonly Gyroscope Gyro = new Gyroscope();

        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch[] touches
        {
            get { return new Touch[0]; }
        }

        public static Vector3 mousePosition
        {
            get { return Vector3.zero; }
        }

        public static Vector3 acceleration
        {
            get { return Vector3.zero; }
        }

        public static Gyroscope gyro
        {
            get { return Gyro; }
        }

        public static bool compensateSensors { get; set; }

        public static bool GetKey(KeyCode key)
        {
            return false;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return false;
        }
    }
}
