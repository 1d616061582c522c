/// <summary>
/// Immutable event payload that records whether a trigger was entered or exited. WoodenLogRegion
/// raises it and WoodenLog reacts to it.
/// </summary>
public class TriggerChangedEventArgs
{
    public enum TriggerChangedStateEnum
    {
        Empty, OnTriggerEnter, OnTriggerExit
    }

    // Constructor
    public TriggerChangedEventArgs(TriggerChangedStateEnum triggerChangedState)
    {
        _triggerChangedState = triggerChangedState;
    }

    // properties
    private TriggerChangedStateEnum _triggerChangedState;

    public TriggerChangedStateEnum TriggerChangedState
    {
        get
        {
            return _triggerChangedState;
        }
    }
}
