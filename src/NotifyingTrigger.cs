/*
 * Raises ActivateNotify, passing itself and empty args, each time a Player-tagged collider enters.
 * Subscribers such as Stalactite react to this event.
 */
using System;
using UnityEngine;

public class NotifyingTrigger : MonoBehaviour
{
    public delegate void ActivateNotifyTriggerEventHandler(NotifyingTrigger source, NotifyTriggerEventArgs notifyTriggerEventArgs);

    public event ActivateNotifyTriggerEventHandler ActivateNotify;

    public void OnActivateNotify(NotifyTriggerEventArgs notifyTriggerEventArgs)
    {
        // With no subscribers the event is null and nothing is raised.
        if(ActivateNotify != null)
            ActivateNotify(this, notifyTriggerEventArgs);
    }

    public void OnTriggerEnter(Collider other)
    {
        if(other.tag == "Player")
        {
            OnActivateNotify(new NotifyTriggerEventArgs());
        }
    }
}

public class NotifyTriggerEventArgs : EventArgs
{
}
