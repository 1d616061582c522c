/*
 * Runs GET and POST requests as coroutines on this component and passes the result to a callback
 * as (success, decoded JSON object, caller's values). Requests in flight are kept in a list so
 * OnDestroy can dispose them. A request succeeds only when it has no error and its body decodes to
 * a JSON object; any other outcome calls back with false and null.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using RalviTra.Library.Extensions;
using RalviTra.Library.IO;
using RalviTra.Library.Net;
using UnityEngine;

public class ServerRequest : MonoBehaviour
{
    private List<WWW> _currentRequests = new List<WWW>();


    public void OnDestroy()
    {
        foreach (WWW www in _currentRequests)
        {
            www.Dispose();
        }
        _currentRequests.Clear();
        _currentRequests = null;
    }
    
    public void GetRequest(Protocol protocol, string fullHostUrl, ServerResponseCallback serverResponseCallback, params object[] values)
    {
        // A null form makes WaitForRequest issue a GET.
        StartCoroutine(WaitForRequest(protocol, fullHostUrl, null, serverResponseCallback, values));
    }

    public void PostRequest(Protocol protocol, string fullHostUrl, WWWForm postData, ServerResponseCallback serverResponseCallback, params object[] values)
    {
        // No form means no request: the callback fails at once but still receives the caller's
        // values.
        if (postData == null)
        {
            if (serverResponseCallback != null)
            {
                serverResponseCallback(false, null, values);
            }
            return;
        }

        StartCoroutine(WaitForRequest(protocol, fullHostUrl, postData, serverResponseCallback, values));
    }
	
	IEnumerator WaitForRequest(Protocol protocol, string fullHostUrl, WWWForm postData, ServerResponseCallback serverResponseCallback, params object[] values) 
    {
        string prefix = protocol.ToUrlPrefixString();
	    Debug.Log("Server request : " + prefix + fullHostUrl);

        // Replace spaces with %20.
        // See: http://www.ietf.org/rfc/rfc2396.txt
	    string escapedUrl = fullHostUrl.Replace(" ", "%20");

	    WWW www = postData == null ? new WWW(prefix + escapedUrl) : new WWW(prefix + escapedUrl, postData);
	    _currentRequests.Add(www);

		yield return www;
        // The request is removed once finished, so OnDestroy disposes only requests still running.
        _currentRequests.Remove(www);

        if (!string.IsNullOrEmpty(www.error))
        {
            StringBuilder sb = new StringBuilder();
            // Logs the unescaped address together with the error and the response headers.
            sb.AppendLine("Server request error " + prefix + fullHostUrl);
            sb.AppendLine(www.error);
            sb.AppendLine("Response Headers :");
            foreach (KeyValuePair<string, string> pair in www.responseHeaders)
            {
                sb.AppendLine(pair.Key + " " + pair.Value);
            }
            Debug.LogError(sb.ToString());
            if (serverResponseCallback != null)
            {
                serverResponseCallback(false, null, values);
            }
        }
        else
        {
            Debug.Log("Server response : " + www.text);
            try
            {
                Hashtable mainNode = MiniJSON.JsonDecode(www.text) as Hashtable;
                www.Dispose();

                // A body that decodes to anything other than a JSON object, such as an array,
                // counts as a failure.
                if (mainNode != null)
                {
                    if (serverResponseCallback != null)
                    {
                        serverResponseCallback(true, mainNode, values);
                    }
                }
                else
                {
                    Debug.LogWarning("Server request to " + prefix + fullHostUrl + " failed.");
                    if (serverResponseCallback != null)
                    {
                        serverResponseCallback(false, null, values);
                    }
                }
            }
            catch 
            {
                if (serverResponseCallback != null)
                {
                    serverResponseCallback(false, null, values);
                }
            }
        }
	}
}
