/*
 * Folds the Container child's local offset into this object's position, optionally stopping its
 * animation.
 */
using UnityEngine;

public class AnimationTransformReset : MonoBehaviour {

	public Transform Container;

	public void ResetTransform (bool stopAnimation) {
		if(stopAnimation)
			animation.Stop ();
		transform.localPosition += Container.localPosition;
		Container.localPosition = Vector3.zero;
	}
}
