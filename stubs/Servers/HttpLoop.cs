// Stand-in for the servers that are not here: a plain HTTP/1.1 loop on 127.0.0.1, one request per
// connection (HttpListener would refuse the Host headers of the hosts it stands in for).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Servers
{
    public sealed class Request
    {
        public string Method;
        public string Host;
        public string Path;
        public string RawQuery;
        public Dictionary<string, string> Query;
        public Dictionary<string, string> Form;

        public string Arg(string name)
        {
            return Form.TryGetValue(name, out string value) || Query.TryGetValue(name, out value) ? value : null;
        }

        internal static Dictionary<string, string> ParsePairs(string text)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            foreach (string part in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = part.Split('=', 2);
                pairs[Decode(pair[0])] = pair.Length > 1 ? Decode(pair[1]) : string.Empty;
            }
            return pairs;
        }

        private static string Decode(string text)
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

        public int Port { get; private set; }

        public HttpLoop(int port, Func<Request, Reply> handler)
        {
            this.handler = handler;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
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
                catch (Exception)
                {
                    // A connection closed or timed out early, or not HTTP: no reply.
                }
            }
        }

        private static Request Read(Stream stream)
        {
            StringBuilder head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new IOException("closed before the end of the head");
                }
                head.Append((char)b);
            }
            string[] lines = head.ToString().Split("\r\n");
            string[] start = lines[0].Split(' ');
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in lines[1..])
            {
                string[] header = line.Split(':', 2);
                if (header.Length == 2)
                {
                    headers[header[0].Trim()] = header[1].Trim();
                }
            }
            headers.TryGetValue("Content-Length", out string length);
            // Only Content-Length frames a request body here. A chunked body, which HTTP/1.1
            // allows in its place, is left unread, so Form comes out empty.
            byte[] body = new byte[length == null ? 0 : int.Parse(length)];
            stream.ReadExactly(body, 0, body.Length);
            string target = start[1];
            int question = target.IndexOf('?');
            Request request = new Request();
            request.Method = start[0];
            // A request with no Host header throws here, and the connection closes with no reply,
            // where HTTP/1.1 has a server answer such a request with 400.
            request.Host = headers["Host"].Split(':')[0].ToLowerInvariant();
            request.Path = Uri.UnescapeDataString(question < 0 ? target : target.Substring(0, question));
            request.RawQuery = question < 0 ? string.Empty : target.Substring(question + 1);
            request.Query = Request.ParsePairs(request.RawQuery);
            request.Form = Request.ParsePairs(Encoding.UTF8.GetString(body));
            return request;
        }

        private static void Write(Stream stream, Reply reply)
        {
            byte[] body = Encoding.UTF8.GetBytes(reply.Body);
            string head = "HTTP/1.1 " + reply.Status + " " + Reason(reply.Status) + "\r\nContent-Type: " + reply.ContentType
                + "\r\nContent-Length: " + body.Length + (reply.Location == null ? "" : "\r\nLocation: " + reply.Location)
                + "\r\nConnection: close\r\n\r\n";
            stream.Write(Encoding.UTF8.GetBytes(head));
            stream.Write(body);
        }

        private static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 302: return "Found";
                case 404: return "Not Found";
                case 500: return "Internal Server Error";
                // Any status not listed here gets the reason phrase "Status" instead of its
                // standard phrase.
                default: return "Status";
            }
        }
    }
}
