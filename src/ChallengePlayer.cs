/*
 * Shows one challenge participant's label and thumbnail, enabling the god ray objects only for a
 * winner.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChallengePlayer : MonoBehaviour {

	public UILabel Label;
	public List<GameObject> GodRays;
	public Renderer Thumbnail;

	public void Awake () {
		if(Label == null) {
			Debug.LogError("Error in ChallengePlayer: Label not set in the inspector.", gameObject);
		}
		if(Thumbnail == null) {
			Debug.LogError("Error in ChallengePlayer: Thumbnail not set in the inspector.", gameObject);
		}
	}

	public void SetData (string text, bool won, Texture2D thumbnail) {
		foreach (GameObject godRay in GodRays) {
			godRay.SetActive (won);
		}

		// Assigning through material gives this renderer its own material instance, so renderers
		// sharing the material keep their texture.
		Thumbnail.material.mainTexture = thumbnail;
		Label.text = text;
	}
}
