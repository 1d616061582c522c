// Stand-in for the studio's PHP game server: one HTTP/1.1 request read off a connection (proxy or origin form).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace StudioServer
{
    internal sealed class HttpRequest
    {
        private static readonly byte[] HeaderEnd = Encoding.ASCII.GetBytes("\r\n\r\n");

        public string Method { get; private set; }

        /// <summary>
        /// The path without the leading slash, e.g. "challenge/get_challenges".
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// The query string arguments and the plain multipart form fields.
        /// </summary>
        public Dictionary<string, string> Arguments { get; private set; }

        public List<UploadedFile> Files { get; private set; }

        /// <summary>
        /// Reads the request line, the headers and a Content-Length body. Returns null when the
        /// connection closes before the headers end.
        /// </summary>
        public static HttpRequest Read(Stream stream)
        {
            MemoryStream received = new MemoryStream();
            byte[] chunk = new byte[8192];
            int headerEnd = -1;
            while (headerEnd < 0)
            {
                int read = stream.Read(chunk, 0, chunk.Length);
                if (read == 0)
                {
                    return null;
                }

                received.Write(chunk, 0, read);
                headerEnd = IndexOf(received.GetBuffer(), (int)received.Length, HeaderEnd, 0);
            }

            byte[] data = received.ToArray();
            string[] lines = Encoding.ASCII.GetString(data, 0, headerEnd).Split("\r\n");
            string[] requestLine = lines[0].Split(' ');

            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }

            string contentLength;
            int length = headers.TryGetValue("Content-Length", out contentLength) ? int.Parse(contentLength) : 0;
            byte[] body = new byte[length];
            int have = Math.Min(length, data.Length - headerEnd - HeaderEnd.Length);
            Array.Copy(data, headerEnd + HeaderEnd.Length, body, 0, have);
            while (have < length)
            {
                int read = stream.Read(body, have, length - have);
                if (read == 0)
                {
                    return null;
                }

                have += read;
            }

            HttpRequest request = new HttpRequest
            {
                Method = requestLine[0],
                Arguments = new Dictionary<string, string>(),
                Files = new List<UploadedFile>()
            };

            // A proxy-form target ("http://host/path?query") loses its scheme and host.
            string target = requestLine[1];
            int scheme = target.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                int slash = target.IndexOf('/', scheme + 3);
                target = slash < 0 ? "/" : target.Substring(slash);
            }

            int question = target.IndexOf('?');
            request.Path = WebUtility.UrlDecode(question < 0 ? target : target.Substring(0, question)).TrimStart('/');
            if (question >= 0)
            {
                request.ReadQuery(target.Substring(question + 1));
            }

            string contentType;
            if (headers.TryGetValue("Content-Type", out contentType) && contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                request.ReadMultipart(body, HeaderParameter(contentType, "boundary"));
            }

            return request;
        }

        private void ReadQuery(string query)
        {
            foreach (string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                if (equals < 0)
                {
                    Arguments[WebUtility.UrlDecode(pair)] = string.Empty;
                }
                else
                {
                    Arguments[WebUtility.UrlDecode(pair.Substring(0, equals))] = WebUtility.UrlDecode(pair.Substring(equals + 1));
                }
            }
        }

        /// <summary>
        /// Splits a multipart/form-data body into its parts: parts with a file name become files,
        /// the others arguments.
        /// </summary>
        private void ReadMultipart(byte[] body, string boundary)
        {
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] partEnd = Encoding.ASCII.GetBytes("\r\n--" + boundary);

            int position = IndexOf(body, body.Length, delimiter, 0) + delimiter.Length;
            // After each delimiter comes "--" (the end) or the line break that opens a part.
            while (position + 2 <= body.Length && !(body[position] == '-' && body[position + 1] == '-'))
            {
                int headersStart = position + 2;
                int headersEnd = IndexOf(body, body.Length, HeaderEnd, headersStart);
                int contentStart = headersEnd + HeaderEnd.Length;
                int contentEnd = IndexOf(body, body.Length, partEnd, contentStart);

                string name = null;
                string fileName = null;
                foreach (string line in Encoding.UTF8.GetString(body, headersStart, headersEnd - headersStart).Split("\r\n"))
                {
                    if (line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                    {
                        name = HeaderParameter(line, "name");
                        fileName = HeaderParameter(line, "filename");
                    }
                }

                byte[] contents = new byte[contentEnd - contentStart];
                Array.Copy(body, contentStart, contents, 0, contents.Length);
                if (fileName == null)
                {
                    Arguments[name] = Encoding.UTF8.GetString(contents);
                }
                else
                {
                    Files.Add(new UploadedFile { ArgumentName = name, FileName = fileName, Contents = contents });
                }

                position = contentEnd + partEnd.Length;
            }
        }

        /// <summary>
        /// The value of a "key=value" parameter of a header such as Content-Type or
        /// Content-Disposition, without quotes; null when absent.
        /// </summary>
        private static string HeaderParameter(string header, string key)
        {
            foreach (string parameter in header.Split(';'))
            {
                int equals = parameter.IndexOf('=');
                if (equals >= 0 && string.Equals(parameter.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return parameter.Substring(equals + 1).Trim().Trim('"');
                }
            }

            return null;
        }

        private static int IndexOf(byte[] data, int length, byte[] pattern, int start)
        {
            for (int i = start; i <= length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }

                if (j == pattern.Length)
                {
                    return i;
                }
            }

            return -1;
        }
    }

    internal sealed class UploadedFile
    {
        public string ArgumentName { get; set; }

        public string FileName { get; set; }

        public byte[] Contents { get; set; }
    }
}
