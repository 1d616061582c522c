/*
 * Shows one reward's icon at its native pixel size and caches its transform in Awake.
 */
using UnityEngine;

public class SlotReward : MonoBehaviour {

	[SerializeField]
	private UISprite _icon;
	
	public Transform Transform { get; private set; }

	public MultiplayerGiftView.Reward Reward {
		set {
			this._icon.spriteName = value.IconName;
			this._icon.MakePixelPerfect();
		}
	}

	public void Awake () {
		this.Transform = this.transform;
	}

}
