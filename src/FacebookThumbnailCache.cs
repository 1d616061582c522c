/*
 * Caches Facebook profile thumbnails by user id on top of FileDownloader. The first request for a
 * user stores DefaultTexture and starts a download, and later requests return whatever is cached.
 * A successful download replaces the entry and raises OnThumbnailDownloaded, so callers can fetch
 * the new texture.
 */
using System.Collections.Generic;
using RalviTra.Library.Net;
using RalviTra.Library.Social.Facebook;
using UnityEngine;

public class FacebookThumbnailCache : FileDownloader {

	public delegate void ThumbnailDownloadedCallback(bool success, long userID, Texture2D texture);
	public event ThumbnailDownloadedCallback OnThumbnailDownloaded;

	public Texture2D DefaultTexture;

	private Dictionary<long, Texture2D> _textures;


	public void Awake() {
		_textures = new Dictionary<long, Texture2D>();
	}


	/// <summary>
	/// Returns the thumbnail texture for a user.
	/// </summary>
	public Texture2D GetThumbnailTexture(FacebookUser user) {
		if (user == null) {
			Debug.LogError("Can't get FB thumbnail texture for user null.");
			return DefaultTexture;
		}

		// Storing the default first stops repeated calls from starting more downloads. After a
		// failed download the default stays, and no retry is made.
		if (!_textures.ContainsKey(user.UserId)) {
			_textures.Add(user.UserId, DefaultTexture);
			StartDownloadingThumbnail(user);
		}

		return _textures[user.UserId];
	}


	/// <summary>
	/// Start downloading the FB thumbnail for a user.
	/// </summary>
	private void StartDownloadingThumbnail(FacebookUser user) {
		string url = user.ThumbnailUrl;
		// The scheme is stripped because the protocol is passed to Download separately; the user
		// id travels to OnDownloadComplete as a parameter.
		url = url.Replace("http://", string.Empty);
		url = url.Replace("https://", string.Empty);
		object[] parameters = new object[] { user.UserId };
		Download(Protocol.Http, url, OnDownloadComplete, parameters);
	}


	/// <summary>
	/// Called when a FB thumbnail is downloaded.
	/// </summary>
	private void OnDownloadComplete(bool success, string fullFilename, WWW request, params object[] values) {
		// Failures report user id 0 and a null texture.
		if (!success) {
			Debug.LogWarning("Facebook thumbnail download failed (" + fullFilename + ").");
			if (OnThumbnailDownloaded != null) OnThumbnailDownloaded(false, 0, null);
		}
		else {
			// A texture of exactly 64 pixels is reported as a failure and not cached, so the
			// default entry remains.
			if (request.texture.GetPixels().Length == 64) {
				if (OnThumbnailDownloaded != null) OnThumbnailDownloaded(false, 0, null);
				return;
			}

			long userId = (long) values[0];
			_textures[userId] = request.texture;
			if (OnThumbnailDownloaded != null) OnThumbnailDownloaded(true, userId, _textures[userId]);
		}
	}
}
