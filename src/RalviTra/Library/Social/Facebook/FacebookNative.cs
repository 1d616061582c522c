using System;
using System.Globalization;
using System.Linq;
using Facebook;
using RalviTra.Library.IO;
using System.Collections.Generic;
using System.Collections;

namespace RalviTra.Library.Social.Facebook
{
	/// <summary>
	/// Facebook native encapsulates all access to the android and iphone API's of the facebook sdk. 
	/// </summary>
	public class FacebookNative : FacebookTF
	{
		/// <summary>
		/// Set only in OnInitComplete; until then login requests are queued in _permissions instead
		/// of calling FB.Login.
		/// </summary>
		private bool _facebookInited;
		/// <summary>
		/// Holds at most one pending request made before init; a later request before init
		/// overwrites it. Null means nothing is pending.
		/// </summary>
		private string _permissions;
		
		public FacebookNative () 
		{
		}

		
		public override bool InstanceInit()
		{
			// Check common init first
			if (!base.InstanceInit())
			{
				return false;
			}
			
			_permissions = null;
			_facebookInited = false;
			
			// Init completes asynchronously, so GetAccessToken may run before OnInitComplete.
			FB.Init(OnInitComplete);
			
			return true;
		}

		void OnInitComplete() 
		{
			_facebookInited = true;
			if (FB.IsLoggedIn) 
			{
				AccessToken = FB.AccessToken;
			}
			else if (_permissions != null)
			{
				// The queued string carries the publish flag as a ",publish_stream" suffix, e.g.
				// "email,publish_stream" becomes a read login for "email" followed by a publish
				// login.
				if (_permissions.Contains(",publish_stream"))
				{
					// We can't have publish_stream together with the other permissions. Need to split it.
					_permissions = _permissions.Replace(",publish_stream", string.Empty);
					GetAccessToken(_permissions, true); // ask for additional permissions later.
				}
				else
				{
					GetAccessToken(_permissions, false);
				}
				// Cleared so a later init callback cannot replay the same request.
				_permissions = null;
			}
		}		
		
		protected override void GetAccessToken(string permissions, bool publishPermission)
		{
			if (!_facebookInited)
			{
				// The api isn't inited yet. Wait until OnInitComplete gets called
				_permissions = permissions;
				if (publishPermission)
				{
					_permissions += ",publish_stream";
				}
			}
			else
			{
				try
				{
					FB.Login(permissions, delegate (FBResult result) { LoginCallback(result, publishPermission); } );
				}
				catch (Exception)
				{
					AccessToken = null;
				}
			}
		}

		void LoginCallback (FBResult result, bool publishPermission) 
		{
			if (result.Error != null) 
			{
				UnityEngine.Debug.LogWarning("Login error: " + result.Error);
				// Empty rather than null marks a failed login here, while a thrown FB.Login sets
				// null.
				AccessToken = string.Empty;
			}
			else if (!string.IsNullOrEmpty(FB.AccessToken) && publishPermission)
			{
				// We have some values left that the user want. Ask for those now.
				CoroutineStarter.Instance.StartCoroutine(PublishRights());
			}
			else
			{
				UnityEngine.Debug.LogWarning("Got acces token");
				AccessToken = FB.AccessToken;
			}
		}
		
		private IEnumerator PublishRights()
		{
			// Wait a frame to make sure that the library have registered the response
			yield return null;
			// Passing false ends the chain, so this login's callback stores the token instead of
			// asking again.
			GetAccessToken("publish_stream", false); // We don't need more answers
		}
		
		protected override void DoLogout()
		{
			FB.Logout();
		}
		
		public override void SendGameRequest(string title, string message, List<long> recepientIds, string data, SentGameRequestCallback gameRequestCallback, params object[] values) 
		{
			FB.AppRequest(
				message: message,
				toIds: recepientIds.Select(id => id.ToString(CultureInfo.InvariantCulture)).ToArray(),
				filters: null,
				excludeIds: null,
				maxRecipients: null,
				data: data, 
				title: title,
				callback: result => GameRequestSentCallback(result, gameRequestCallback, values)
			);
		}
		
		public override void SendGameRequestWithFriendSelector(string title, string message, string data, SentGameRequestCallback gameRequestCallback, params object[] values) 
		{
			FB.AppRequest(
				message: message,
				toIds: null,
				filters: null,
				excludeIds: null,
				maxRecipients: null,
				data: data,
				title: title,		
				callback: result => GameRequestSentCallback(result, gameRequestCallback, values)
			);
		}
		
		private void GameRequestSentCallback(FBResult result, SentGameRequestCallback gameRequestCallback, params object[] values)
		{
			if (gameRequestCallback == null)
			{
				return;
			}
			
			// A response that does not decode to an object, such as an empty or cancelled result,
			// counts as not sent.
			Hashtable fbResultDict = MiniJSON.JsonDecode(result.Text) as Hashtable;
			if (fbResultDict == null)
			{
				gameRequestCallback(false, values);
				return;
			}				

			// Sent is judged only by whether a "request" key is present in the response.
			gameRequestCallback(fbResultDict.ContainsKey("request"), values);
		}
	}
}
