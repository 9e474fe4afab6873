// Part of the stand-in server (see Server.cs): the requests it reads and the answers it writes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace StandInServer
{
    public sealed class Request
    {
        public string Method { get; private set; }

        /// <summary>
        /// The site's host for a request that came as a proxy, or null for one made to the server
        /// itself (the online service).
        /// </summary>
        public string Host { get; private set; }

        /// <summary>
        /// The path as sent (still escaped), without the query.
        /// </summary>
        public string Path { get; private set; }

        public Dictionary<string, string> Query { get; private set; }

        public Dictionary<string, string> Headers { get; private set; }

        public string Body { get; private set; }

        /// <summary>
        /// The route's match of the path; see Segment.
        /// </summary>
        public Match Match { get; internal set; }

        /// <summary>
        /// A named group of the route's pattern, unescaped.
        /// </summary>
        public string Segment(string name)
        {
            return Uri.UnescapeDataString(Match.Groups[name].Value);
        }

        public string QueryValue(string name)
        {
            string value;
            return Query.TryGetValue(name, out value) ? value : null;
        }

        public T BodyAs<T>()
        {
            return JsonConvert.DeserializeObject<T>(Body);
        }

        internal static Request Read(Stream stream)
        {
            var head = ReadHead(stream);
            if (head == null)
            {
                return null;
            }
            var lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
            var requestLine = lines[0].Split(' ');
            var request = new Request
            {
                Method = requestLine[0].ToUpperInvariant(),
                Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            };
            foreach (var line in lines.Skip(1).Where(l => l.Contains(':')))
            {
                var colon = line.IndexOf(':');
                request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }

            // A proxy request names the whole URL; one for the server itself names only the path.
            var target = requestLine[1];
            var scheme = target.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                var hostStart = scheme + 3;
                var pathStart = target.IndexOf('/', hostStart);
                var authority = pathStart < 0 ? target.Substring(hostStart) : target.Substring(hostStart, pathStart - hostStart);
                var host = authority.Split(':')[0];
                if (host != "127.0.0.1" && !host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                {
                    request.Host = host;
                }
                target = pathStart < 0 ? "/" : target.Substring(pathStart);
            }
            var question = target.IndexOf('?');
            request.Path = question < 0 ? target : target.Substring(0, question);
            request.Query = ParseQuery(question < 0 ? "" : target.Substring(question + 1));

            string expect, length;
            if (request.Headers.TryGetValue("Expect", out expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
            {
                var proceed = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(proceed, 0, proceed.Length);
            }
            // Only a Content-Length body is read, so a request sent with chunked transfer encoding
            // gets an empty body here, where an HTTP/1.1 server must decode chunked bodies.
            var body = new byte[request.Headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
            for (var read = 0; read < body.Length;)
            {
                var count = stream.Read(body, read, body.Length - read);
                if (count == 0)
                {
                    throw new IOException("The request ended early.");
                }
                read += count;
            }
            request.Body = Encoding.UTF8.GetString(body);
            return request;
        }

        /// <summary>
        /// The request line and headers, read a byte at a time so that nothing of the body is taken.
        /// </summary>
        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (head.Length < 4 || head[head.Length - 1] != '\n' || head[head.Length - 3] != '\n')
            {
                var b = stream.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                head.Append((char)b);
            }
            return head.ToString(0, head.Length - 4);
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in query.Split('&').Where(p => p.Length > 0))
            {
                var equals = pair.IndexOf('=');
                var name = equals < 0 ? pair : pair.Substring(0, equals);
                var value = equals < 0 ? "" : pair.Substring(equals + 1);
                values[Uri.UnescapeDataString(name.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
            return values;
        }
    }

    public sealed class Response
    {
        private int m_status;
        private string m_contentType;
        private byte[] m_body;

        public static Response Bytes(byte[] body, string contentType)
        {
            return new Response { m_status = 200, m_contentType = contentType, m_body = body };
        }

        public static Response Text(string body, string contentType = "text/plain; charset=utf-8")
        {
            return Bytes(Encoding.UTF8.GetBytes(body), contentType);
        }

        public static Response Xml(string body)
        {
            return Text(body, "text/xml; charset=utf-8");
        }

        public static Response Json(object value)
        {
            return Text(JsonConvert.SerializeObject(value), "application/json; charset=utf-8");
        }

        public static Response Status(int status, string message)
        {
            var response = Text(message);
            response.m_status = status;
            return response;
        }

        internal void Write(Stream stream)
        {
            // Every status other than 200 carries the reason phrase "Error" whatever its code, and
            // "Connection: close" means each connection serves one request, with no keep-alive as
            // a full HTTP/1.1 server offers.
            var head = "HTTP/1.1 " + m_status + " " + (m_status == 200 ? "OK" : "Error") + "\r\n"
                       + "Content-Type: " + m_contentType + "\r\n"
                       + "Content-Length: " + m_body.Length + "\r\n"
                       + "Connection: close\r\n\r\n";
            var headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(m_body, 0, m_body.Length);
        }
    }
}
