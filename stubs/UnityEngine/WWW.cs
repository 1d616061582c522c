// Stand-in for UnityEngine's WWW and WWWForm: real HTTP through .NET's HttpClient (which follows HTTP_PROXY), file:// from the disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly MultipartFormDataContent _content = new MultipartFormDataContent();

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            ByteArrayContent part = new ByteArrayContent(contents);
            part.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
            _content.Add(part, fieldName, fileName);
        }

        internal HttpContent Content
        {
            get { return _content; }
        }
    }

    /// <summary>
    /// The request starts at construction and completes in the background; a coroutine that yields
    /// it goes on once isDone.
    /// </summary>
    public class WWW : IDisposable
    {
        private static readonly HttpClient _client = new HttpClient();

        private byte[] _bytes = new byte[0];
        private string _error;
        private readonly Dictionary<string, string> _responseHeaders = new Dictionary<string, string>();
        private volatile bool _isDone;

        public WWW(string url)
        {
            Send(HttpMethod.Get, url, null);
        }

        public WWW(string url, WWWForm form)
        {
            Send(HttpMethod.Post, url, form.Content);
        }

        public bool isDone
        {
            get { return _isDone; }
        }

        public byte[] bytes
        {
            get { return _bytes; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(_bytes); }
        }

        /// <summary>
        /// Null on success; the status ("404 Not Found") or the connection failure otherwise.
        /// </summary>
        public string error
        {
            get { return _error; }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { return _responseHeaders; }
        }

        /// <summary>
        /// A new texture of the PNG's size; anything else gives Unity's 8x8 placeholder.
        /// </summary>
        public Texture2D texture
        {
            get
            {
                if (!_isDone || _error != null)
                {
                    return null;
                }
                bool png = _bytes.Length >= 24 && _bytes[1] == 'P' && _bytes[2] == 'N' && _bytes[3] == 'G';
                return png ? new Texture2D(BigEndian(16), BigEndian(20)) : new Texture2D(8, 8);
            }
        }

        /// <summary>
        /// No bundle format is read here: the data never makes a bundle (Unity's answer for data that
        /// is not one).
        /// </summary>
        public AssetBundle assetBundle
        {
            get { return null; }
        }

        public void Dispose()
        {
        }

        private int BigEndian(int offset)
        {
            return (_bytes[offset] << 24) | (_bytes[offset + 1] << 16) | (_bytes[offset + 2] << 8) | _bytes[offset + 3];
        }

        /// <summary>
        /// A file:// URL reads the local file at once; other URLs go through HttpClient.
        /// </summary>
        private async void Send(HttpMethod method, string url, HttpContent content)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    _bytes = File.ReadAllBytes(new Uri(url).LocalPath);
                    _isDone = true;
                    return;
                }
                HttpRequestMessage request = new HttpRequestMessage(method, url) { Content = content };
                using (HttpResponseMessage response = await _client.SendAsync(request).ConfigureAwait(false))
                {
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                    {
                        _responseHeaders[header.Key] = string.Join(", ", header.Value);
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                    {
                        _responseHeaders[header.Key] = string.Join(", ", header.Value);
                    }
                    _bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                _error = e.Message;
            }
            _isDone = true;
        }
    }
}
