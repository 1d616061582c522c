/*
 * Carries one float time value, fixed at construction, for rewind events.
 */
namespace FennoRo.GamePlay
{
    public class RewindEventArgs
    {
        public RewindEventArgs(float time)
        {
            Time = time;
        }

        public float Time { get; private set; }
    }
}
