/*
 * Forwards animation events to one optional handler delegate with the event's string parameter;
 * without a handler nothing happens.
 */
using UnityEngine;

[RequireComponent (typeof (Animation))]
public class AnimationTrigger : MonoBehaviour {

	public delegate void AnimationEventHandler(string param);

	public AnimationEventHandler OnAnimationEvent;

	public void CallAnimationEventHandler (string param) {
		AnimationEventHandler onAnimationEvent = OnAnimationEvent;
		if(onAnimationEvent != null)
			onAnimationEvent (param);
	}
}
