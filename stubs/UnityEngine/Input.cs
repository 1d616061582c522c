// Stand-in for UnityEngine's Input and its types (no device here: no tilt; touches and keys only from a test's own call; mouse button 0 is the first touch, as on Android).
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
        public Touch(int fingerId, Vector2 position, TouchPhase phase)
        {
            this.fingerId = fingerId;
            this.position = position;
            this.phase = phase;
        }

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
        private static Touch[] _touches = new Touch[0];
        private static KeyCode? _pressedKey;
        private static int _pressedFrame;

        public static int touchCount
        {
            get { return _touches.Length; }
        }

        public static Touch[] touches
        {
            get { return (Touch[])_touches.Clone(); }
        }

        /// <summary>
        /// The fingers on the screen from now on: none, unless a test's own call puts some there.
        /// </summary>
        public static void SetTouchesForTest(params Touch[] fingers)
        {
            _touches = fingers;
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

        /// <summary>
        /// A key held down during the next frame only (GetKey and GetKeyDown answer true in it):
        /// none, unless a test's own call presses one.
        /// </summary>
        public static void PressKeyForTest(KeyCode key)
        {
            _pressedKey = key;
            _pressedFrame = EngineLoop.FrameCount + 1;
        }

        public static bool GetKey(KeyCode key)
        {
            return _pressedKey == key && _pressedFrame == EngineLoop.FrameCount;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return GetKey(key);
        }

        /// <summary>
        /// As on Android, the first touch stands for mouse button 0: its phase Began is the press,
        /// Ended the release.
        /// </summary>
        public static bool GetMouseButtonDown(int button)
        {
            return FirstTouchIn(button, TouchPhase.Began);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return FirstTouchIn(button, TouchPhase.Ended);
        }

        private static bool FirstTouchIn(int button, TouchPhase phase)
        {
            return button == 0 && _touches.Length > 0 && _touches[0].phase == phase;
        }
    }
}
