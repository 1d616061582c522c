/*
 * Contract for objects whose state is captured as snapshots and restored during rewind, and which
 * are notified when a rewind starts and ends.
 */
namespace FennoRo.GamePlay
{
    public interface IRewindable
    {
        bool LoggingEnabled { get; }
        bool WillRecordContinuously { get; }

        ObjectSnapshot TakeSnapshot();
        void SetSnapshot(ObjectSnapshot snapshot);

        void RewindStarted();
        void RewindEnded();
    }
}
