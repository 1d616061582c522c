using System;
using System.Collections;
using System.IO;
using RalviTra.Library.Extensions;
using RalviTra.Library.Net;
using UnityEngine;

/// <summary>
/// Fetches files with WWW in coroutines on this component: from a server (Download,
/// DownloadAndSave) or from the local disk (Load). The callback gets the finished WWW; it is
/// disposed when the callback returns.
/// </summary>
public class FileDownloader : MonoBehaviour
{
    /// <summary>
    /// fullFileName is the URL for Download and the local file for DownloadAndSave and Load.
    /// </summary>
    public delegate void DownloadCallback(bool success, string fullFileName, WWW www, params object[] values);

    /// <summary>
    /// Downloads protocol + url (url without the scheme).
    /// </summary>
    public void Download(Protocol protocol, string url, DownloadCallback callback, params object[] values)
    {
        var fullUrl = protocol.ToUrlPrefixString() + url;
        StartCoroutine(Fetch(fullUrl, fullUrl, null, callback, values));
    }

    /// <summary>
    /// Downloads protocol + fullUrl and writes the bytes to fullPath/fileName (creating the
    /// folder) before calling back.
    /// </summary>
    public void DownloadAndSave(Protocol protocol, string fullUrl, string fullPath, string fileName, DownloadCallback callback, params object[] values)
    {
        StartCoroutine(Fetch(protocol.ToUrlPrefixString() + fullUrl, fullPath + "/" + fileName, fullPath, callback, values));
    }

    /// <summary>
    /// Reads a local file through a file:// WWW.
    /// </summary>
    public void Load(string fullFileName, DownloadCallback callback, params object[] values)
    {
        StartCoroutine(Fetch("file://" + fullFileName, fullFileName, null, callback, values));
    }

    /// <summary>
    /// Fetches url; when saveFolder is set, a successful download is written to fullFileName.
    /// </summary>
    private IEnumerator Fetch(string url, string fullFileName, string saveFolder, DownloadCallback callback, object[] values)
    {
        var www = new WWW(url.Replace(" ", "%20"));
        yield return www;

        var success = string.IsNullOrEmpty(www.error);
        if (!success)
        {
            Debug.LogWarning("Download of " + url + " failed: " + www.error);
        }
        else if (saveFolder != null)
        {
            try
            {
                Directory.CreateDirectory(saveFolder);
                File.WriteAllBytes(fullFileName, www.bytes);
            }
            catch (Exception exception)
            {
                Debug.LogError("Could not save " + fullFileName + "." + Environment.NewLine + exception);
                success = false;
            }
        }

        if (callback != null)
        {
            callback(success, fullFileName, www, values);
        }

        www.Dispose();
    }
}
