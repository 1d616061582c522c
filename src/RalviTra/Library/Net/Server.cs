using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace RalviTra.Library.Net
{
    /// <summary>
    /// Sends requests to one host: the URL is host/path plus the arguments, encoded as
    /// GetArgsEncoding says, plus the signature when SignatureCalculation is set. The transfer and
    /// the JSON reply are handled by a ServerRequest component on the CoroutineStarter object.
    /// </summary>
    public class Server : IDisposable
    {
        /// <summary>
        /// Computes the signature sent with a request from its arguments (null when it has none).
        /// </summary>
        public delegate string SignatureCalculationDelegate(IEnumerable<KeyValuePair<string, string>> args);

        /// <summary>
        /// The file sent by UploadRequest, as a multipart form field.
        /// </summary>
        public class FileUploadArguments
        {
            public string ArgumentName { get; set; }
            public byte[] Contents { get; set; }
            public string ServerFileName { get; set; }
            public string MimeType { get; set; }
        }

        private const string SignatureArgumentName = "signature";

        private readonly string _hostName;
        private ServerRequest _serverRequest;
        private bool _isDisposed;

        public Server(string hostName)
        {
            _hostName = hostName.TrimEnd('/');
        }

        public Protocol Protocol { get; set; }

        public GetArgsEncoding GetArgsEncoding { get; set; }

        public SignatureCalculationDelegate SignatureCalculation { get; set; }

        private ServerRequest ServerRequest
        {
            get
            {
                if (_serverRequest == null)
                {
                    _serverRequest = CoroutineStarter.Instance.gameObject.AddComponent<ServerRequest>();
                }
                return _serverRequest;
            }
        }

        /// <summary>
        /// The lowercase hexadecimal MD5 hash of the UTF-8 bytes of input.
        /// </summary>
        public static string CreateMd5Hash(string input)
        {
            var builder = new StringBuilder();
            foreach (byte b in MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(input)))
            {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Sends a GET request. Returns false, without calling back, once the server is disposed.
        /// </summary>
        public bool GetRequest(string path, Dictionary<string, string> args, ServerResponseCallback callback, params object[] values)
        {
            if (_isDisposed)
            {
                return false;
            }

            ServerRequest.GetRequest(Protocol, BuildUrl(path, args), callback, values);
            return true;
        }

        /// <summary>
        /// Posts the file as a multipart form; the arguments and the signature go in the URL as
        /// for a GET request. Returns false, without calling back, once the server is disposed.
        /// </summary>
        public bool UploadRequest(string path, Dictionary<string, string> args, FileUploadArguments fileUploadArguments, ServerResponseCallback callback, params object[] values)
        {
            if (_isDisposed)
            {
                return false;
            }

            var form = new WWWForm();
            form.AddBinaryData(fileUploadArguments.ArgumentName, fileUploadArguments.Contents, fileUploadArguments.ServerFileName, fileUploadArguments.MimeType);
            ServerRequest.PostRequest(Protocol, BuildUrl(path, args), form, callback, values);
            return true;
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // Destroying the component disposes the requests still in flight.
            if (_serverRequest != null)
            {
                UnityEngine.Object.Destroy(_serverRequest);
                _serverRequest = null;
            }

            _isDisposed = true;
        }

        /// <summary>
        /// host/path followed by "?k=v&amp;k=v" (Query) or "/v/v" (Path), each part URL-escaped;
        /// the signature comes last, as argument "signature" or as the last path segment.
        /// </summary>
        private string BuildUrl(string path, Dictionary<string, string> args)
        {
            var arguments = new List<KeyValuePair<string, string>>();
            if (args != null)
            {
                arguments.AddRange(args);
            }

            if (SignatureCalculation != null)
            {
                arguments.Add(new KeyValuePair<string, string>(SignatureArgumentName, SignatureCalculation(args)));
            }

            var url = new StringBuilder(_hostName);
            url.Append('/').Append(path.Trim('/'));

            if (GetArgsEncoding == GetArgsEncoding.Path)
            {
                foreach (var argument in arguments)
                {
                    url.Append('/').Append(Uri.EscapeDataString(argument.Value ?? string.Empty));
                }
            }
            else
            {
                var separator = '?';
                foreach (var argument in arguments)
                {
                    url.Append(separator).Append(Uri.EscapeDataString(argument.Key)).Append('=').Append(Uri.EscapeDataString(argument.Value ?? string.Empty));
                    separator = '&';
                }
            }

            return url.ToString();
        }
    }
}
