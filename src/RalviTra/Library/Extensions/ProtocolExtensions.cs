using RalviTra.Library.Net;

namespace RalviTra.Library.Extensions
{
    public static class ProtocolExtensions
    {
        /// <summary>
        /// The scheme prefix to put before a host name, e.g. "https://".
        /// </summary>
        public static string ToUrlPrefixString(this Protocol protocol)
        {
            return protocol == Protocol.Https ? "https://" : "http://";
        }
    }
}
