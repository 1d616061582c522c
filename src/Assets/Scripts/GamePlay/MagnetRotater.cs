using UnityEngine;

namespace Assets.Scripts.GamePlay
{
    /// <summary>
    /// Turns a magnet around its z axis. RotationStrength is in degrees per second; its sign gives
    /// the direction, which AttractionFieldPointGravity reads to place its release angle.
    /// </summary>
    public class MagnetRotater : MonoBehaviour
    {
        public float RotationStrength;

        private Transform _transform;

        public void Awake()
        {
            _transform = transform;
        }

        public void Update()
        {
            _transform.Rotate(0, 0, RotationStrength * Time.deltaTime);
        }
    }
}
