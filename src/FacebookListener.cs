using UnityEngine;

/// <summary>
/// Receives native SendMessage calls by method name, so these names must stay as they are.
/// </summary>
public class FacebookListener : MonoBehaviour {

	/// <summary>
	/// All three messages share one callback; the receiver can't tell which message fired it.
	/// </summary>
	public delegate void FacebookSendMessageReceivedCallback (string argument);

	public FacebookSendMessageReceivedCallback SendMessageReceivedCallback { get; set; }

	/// <summary>
	/// Callback method for the access token message.
	/// </summary>
	public void AccessTokenReceived (string accessToken) {
		// Without a callback the value is dropped with only a warning.
		if (SendMessageReceivedCallback == null) {
			Debug.LogWarning ("No callback method provided for a received access token.");
			return;
		}

		SendMessageReceivedCallback (accessToken);
	}


	/// <summary>
	/// Callback method for the write permissions access token message.
	/// </summary>
	public void WritePermissions (string accessToken) {
		if (SendMessageReceivedCallback == null) {
			Debug.LogWarning ("No callback method provided for a received access token of write permissions.");
			return;
		}
		
		SendMessageReceivedCallback (accessToken);
	}

	/// <summary>
	/// Callback method for the game request send message.
	/// </summary>
	public void GameRequestSent (string requestId) {
		if (SendMessageReceivedCallback == null) {
			Debug.LogWarning ("No callback method provided for a sent game request.");
			return;
		}

		SendMessageReceivedCallback (requestId);
	}
}
