// Stand-in for UnityEngine's ParticleSystem (nothing is simulated: settings and the playing flag are only kept).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public bool enableEmission { get; set; } = true;

        public float emissionRate { get; set; }

        public float playbackSpeed { get; set; } = 1f;

        public float startLifetime { get; set; }

        public float startSize { get; set; }

        public float startSpeed { get; set; }

        public void Play()
        {
            isPlaying = true;
        }

        /// <summary>
        /// withChildren is ignored: unlike Unity, child systems are not started.
        /// </summary>
        public void Play(bool withChildren)
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void Stop(bool withChildren)
        {
            isPlaying = false;
        }

        public void Clear()
        {
        }

        public void Clear(bool withChildren)
        {
        }
    }
}
