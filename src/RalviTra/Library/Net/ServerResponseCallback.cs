using System.Collections;

namespace RalviTra.Library.Net
{
    /// <summary>
    /// Receives a server reply: success is true only for a reply that is a JSON object, which
    /// comes as response; values are the ones given with the request.
    /// </summary>
    public delegate void ServerResponseCallback(bool success, Hashtable response, params object[] values);
}
