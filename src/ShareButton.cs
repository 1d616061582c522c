/*
 * Lets the player post Title, Description and ImageUrl to their Facebook wall, and grants
 * CoinReward coins when the post succeeds. A click first checks YetiFacebook.IsLoggedIn. If the
 * player is logged out, the click only raises FacebookLoginEvent for listeners to handle.
 * Otherwise it shows the busy indicator, disables the button and starts the post. CallbackWallPost
 * then swaps the busy indicator for the success or failure indicator.
 */
using UnityEngine;

using FennoRo.Network;

public class ShareButton : MonoBehaviour {
	#region FacebookLogin event
	public delegate void FacebookLoginDelegate(ShareButton sender, FacebookLoginArgs eventArgs);
	public event FacebookLoginDelegate FacebookLoginEvent;
	#endregion
	
	public GameObject PostSuccess;
	public GameObject PostBusy;
	public GameObject PostFailed;
	public UIButton Button;

	
	public string Title { get; set; }
	public string Description { get; set; }
	public string ImageUrl { get; set; }
	public int CoinReward { get; set; }
	
	#region fire the FacebookLogin Event
	private void OnFacebookLogin (FacebookLoginArgs eventArgs) {
		// The delegate is copied into a local so the null check and the call use the same
		// delegate.
		FacebookLoginDelegate handler = this.FacebookLoginEvent;				
		if (handler != null)
			handler(this, eventArgs);		
	}
	#endregion
	
	public void Awake () {
		if(this.PostSuccess == null) {
			Debug.LogError("Error in ShareButton: PostSuccess not set in the inspector.", gameObject);
		}
		
		if(this.PostBusy == null) {
			Debug.LogError("Error in ShareButton: PostBusy not set in the inspector.", gameObject);
		}

		if(this.PostFailed == null) {
			Debug.LogError("Error in ShareButton: PostFailed not set in the inspector.", gameObject);
		}
		
		if(this.Button == null) {
			Debug.LogError("Error in ShareButton: Button not set in the inspector.", gameObject);
		}
	}

	/// <summary>
	/// Only the three indicators are hidden; Button's enabled state is not changed here.
	/// </summary>
	public void ResetLayout () {
		PostSuccess.SetActive(false);
		PostBusy.SetActive(false);
		PostFailed.SetActive(false);
	}
	
	public void OnShareButtonClicked () {		
		if( !YetiFacebook.IsLoggedIn ) {
			this.OnFacebookLogin(new FacebookLoginArgs());
		}
		else {
			PostBusy.SetActive(true);          
			// Disabling the button blocks a second post while one is in progress.
			this.Button.isEnabled = false;
			YetiFacebook.MakeWallPost(this.Title, this.Description, this.ImageUrl, this.CallbackWallPost);	
		}
	}

	private void CallbackWallPost(bool success, string postId, params object[] values) {
		// Neither branch re-enables Button.
		PostBusy.SetActive(false);
	
		if (!success) {
			PostFailed.SetActive(true);
			return ;
		}
		else {
			PostSuccess.SetActive(true);
			// The reward is added only on success; a failed post grants nothing.
			FennoRo.GamePlay.GameManager.Instance.Inventory.AvailableCoins += this.CoinReward;
		}
	}
}

public class FacebookLoginArgs {
}
