/*
 * Relays its trigger enter and exit events, for any collider, to subscribers as
 * TriggerChangedEventArgs, so another object can react to this zone.
 */
using UnityEngine;

public class WoodenLogRegion : MonoBehaviour
{
    // triggerChangedEvent definition
    public delegate void TriggerChangedEventHandler(WoodenLogRegion sender, TriggerChangedEventArgs args);

    // triggerChangedEvent related event declaration
    public event TriggerChangedEventHandler TriggerChangedEvent;

    // OnTriggerChangedStateEvent handler
    public void OnTriggerChangedEvent(TriggerChangedEventArgs args)
    {
        // Copying the delegate first keeps the null check and the invocation on the same handler
        // list if subscribers change in between.
        TriggerChangedEventHandler tempEvent = TriggerChangedEvent;
        if (tempEvent != null)
        {
            tempEvent(this, args);
        }
    }

    public void Start()
    {
    }

    public void OnTriggerEnter(Collider other)
    {
        OnTriggerChangedEvent(new TriggerChangedEventArgs(TriggerChangedEventArgs.TriggerChangedStateEnum.OnTriggerEnter));
    }
		
    public void OnTriggerExit(Collider other)
    {
        OnTriggerChangedEvent(new TriggerChangedEventArgs(TriggerChangedEventArgs.TriggerChangedStateEnum.OnTriggerExit));
    }
}
