// Stand-in for the servers that are not here: a plain HTTP/1.1 loop on 127.0.0.1, one request per
// connection. HttpListener is not used because it only answers requests whose Host header matches
// its prefix, and every request here carries the name of the host it stands in for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Servers
{
    /// <summary>A request as the stand-ins read it: host without port, path, decoded query and form.</summary>
    public sealed class Request
    {
        public string Method;
        public string Host;
        public string Path;
        public string RawQuery;
        public Dictionary<string, string> Query;
        public Dictionary<string, string> Form;

        /// <summary>Form field if present, else query value, else null.</summary>
        public string Arg(string name)
        {
            string value;
            if (Form.TryGetValue(name, out value) || Query.TryGetValue(name, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>Parses "a=1&amp;b=x%20y" ('+' is a space), later keys win.</summary>
        public static Dictionary<string, string> ParsePairs(string text)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(text))
            {
                return pairs;
            }
            foreach (string part in text.Split('&'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                int eq = part.IndexOf('=');
                string key = eq < 0 ? part : part.Substring(0, eq);
                string value = eq < 0 ? string.Empty : part.Substring(eq + 1);
                pairs[Decode(key)] = Decode(value);
            }
            return pairs;
        }

        public static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }

    public sealed class Reply
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public string Body = string.Empty;
        public string Location;

        public static Reply Json(object value, int status = 200)
        {
            return new Reply { Status = status, Body = Servers.Json.Write(value) };
        }

        public static Reply Text(string text, int status = 200)
        {
            return new Reply { Status = status, ContentType = "text/plain; charset=utf-8", Body = text };
        }

        public static Reply Html(string html, int status = 200)
        {
            return new Reply { Status = status, ContentType = "text/html; charset=utf-8", Body = html };
        }
    }

    internal sealed class HttpLoop
    {
        private readonly TcpListener listener;
        private readonly Func<Request, Reply> handler;
        private readonly Thread thread;

        public int Port { get; private set; }

        public HttpLoop(int port, Func<Request, Reply> handler)
        {
            this.handler = handler;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            thread = new Thread(AcceptLoop) { IsBackground = true, Name = "StandInServers:" + Port };
            thread.Start();
        }

        public void Stop()
        {
            listener.Stop();
            thread.Join(2000);
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    client.ReceiveTimeout = 10000;
                    NetworkStream stream = client.GetStream();
                    Request request = Read(stream);
                    if (request == null)
                    {
                        return;
                    }
                    Reply reply;
                    try
                    {
                        reply = handler(request);
                    }
                    catch (Exception e)
                    {
                        reply = Reply.Text("stand-in server error: " + e.Message, 500);
                    }
                    Write(stream, reply);
                }
                catch (IOException)
                {
                }
                catch (SocketException)
                {
                }
            }
        }

        private static Request Read(Stream stream)
        {
            string head = ReadHead(stream);
            if (head == null)
            {
                return null;
            }
            string[] lines = head.Split("\r\n");
            string[] start = lines[0].Split(' ');
            if (start.Length < 2)
            {
                return null;
            }
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0)
                {
                    headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                }
            }

            string target = start[1];
            string host;
            headers.TryGetValue("Host", out host);
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                Uri absolute = new Uri(target);
                host = absolute.Host;
                target = absolute.PathAndQuery;
            }

            string expect;
            if (headers.TryGetValue("Expect", out expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
            {
                byte[] go = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(go, 0, go.Length);
            }
            byte[] body = ReadBody(stream, headers);

            int question = target.IndexOf('?');
            Request request = new Request();
            request.Method = start[0].ToUpperInvariant();
            request.Host = StripPort(host ?? string.Empty).ToLowerInvariant();
            request.Path = Uri.UnescapeDataString(question < 0 ? target : target.Substring(0, question));
            request.RawQuery = question < 0 ? string.Empty : target.Substring(question + 1);
            request.Query = Request.ParsePairs(request.RawQuery);
            string contentType;
            headers.TryGetValue("Content-Type", out contentType);
            bool isForm = contentType == null || contentType.IndexOf("x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) >= 0;
            request.Form = isForm ? Request.ParsePairs(Encoding.UTF8.GetString(body)) : new Dictionary<string, string>();
            return request;
        }

        private static string StripPort(string host)
        {
            if (host.StartsWith("["))
            {
                int close = host.IndexOf(']');
                return close < 0 ? host : host.Substring(0, close + 1);
            }
            int colon = host.LastIndexOf(':');
            return colon < 0 ? host : host.Substring(0, colon);
        }

        private static string ReadHead(Stream stream)
        {
            StringBuilder head = new StringBuilder();
            while (head.Length < 65536)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                head.Append((char)b);
                int n = head.Length;
                if (n >= 4 && head[n - 4] == '\r' && head[n - 3] == '\n' && head[n - 2] == '\r' && head[n - 1] == '\n')
                {
                    return head.ToString(0, n - 4);
                }
            }
            return null;
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString();
        }

        private static byte[] ReadBody(Stream stream, Dictionary<string, string> headers)
        {
            string value;
            if (headers.TryGetValue("Transfer-Encoding", out value) && value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                MemoryStream body = new MemoryStream();
                while (true)
                {
                    string sizeLine = ReadLine(stream).Split(';')[0].Trim();
                    int size = sizeLine.Length == 0 ? 0 : Convert.ToInt32(sizeLine, 16);
                    if (size == 0)
                    {
                        while (ReadLine(stream).Length > 0)
                        {
                        }
                        return body.ToArray();
                    }
                    byte[] chunk = new byte[size];
                    stream.ReadExactly(chunk, 0, size);
                    body.Write(chunk, 0, size);
                    ReadLine(stream);
                }
            }
            int length;
            if (headers.TryGetValue("Content-Length", out value) && int.TryParse(value, out length) && length > 0)
            {
                byte[] body = new byte[length];
                stream.ReadExactly(body, 0, length);
                return body;
            }
            return new byte[0];
        }

        private static void Write(Stream stream, Reply reply)
        {
            byte[] body = Encoding.UTF8.GetBytes(reply.Body ?? string.Empty);
            StringBuilder head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(reply.Status).Append(' ').Append(Reason(reply.Status)).Append("\r\n");
            head.Append("Content-Type: ").Append(reply.ContentType).Append("\r\n");
            head.Append("Content-Length: ").Append(body.Length).Append("\r\n");
            if (reply.Location != null)
            {
                head.Append("Location: ").Append(reply.Location).Append("\r\n");
            }
            head.Append("Connection: close\r\n\r\n");
            byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        private static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 302: return "Found";
                case 400: return "Bad Request";
                case 404: return "Not Found";
                case 500: return "Internal Server Error";
                default: return "Status";
            }
        }
    }
}
