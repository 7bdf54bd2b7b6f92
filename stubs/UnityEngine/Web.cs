// Stand-in for the Unity engine (not rebuilt): WWW and WWWForm over real HTTP (HttpClient), with a
// hosts-file-like setting, UNITY_HOSTS, that sends named hosts to a local address.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// The request starts at once on a worker thread; nothing of the game runs there. Yielding a
    /// WWW waits until isDone. error is null on success, else a transport message or the status
    /// ("404 Not Found"), with text still holding the body.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient direct = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false })
        {
            Timeout = TimeSpan.FromSeconds(30)
        };
        private static readonly HttpClient mapped = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false, UseProxy = false })
        {
            Timeout = TimeSpan.FromSeconds(30)
        };
        private static readonly object completion = new object();
        private static int inFlight;

        private volatile bool done;
        private byte[] responseBytes = new byte[0];
        private string errorText;

        public WWW(string url)
        {
            this.url = url;
            Begin(HttpMethod.Get, null);
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            Begin(HttpMethod.Post, form.data);
        }

        internal static int InFlight
        {
            get { lock (completion) { return inFlight; } }
        }

        /// <summary>While a request is in flight, waits until one finishes, at most the given real time.</summary>
        internal static void AwaitAny(int milliseconds)
        {
            lock (completion)
            {
                if (inFlight > 0)
                {
                    Monitor.Wait(completion, milliseconds);
                }
            }
        }

        public string url { get; private set; }

        public bool isDone
        {
            get { return done; }
        }

        public string error
        {
            get { return done ? errorText : null; }
        }

        public byte[] bytes
        {
            get { return done ? responseBytes : new byte[0]; }
        }

        public string text
        {
            get { return done ? new UTF8Encoding(false).GetString(responseBytes).TrimStart('\uFEFF') : ""; }
        }

        public override bool keepWaiting
        {
            get { return !done; }
        }

        public void Dispose()
        {
        }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        public static string UnEscapeURL(string s)
        {
            return WebUtility.UrlDecode(s);
        }

        private void Begin(HttpMethod method, byte[] body)
        {
            string setting = Environment.GetEnvironmentVariable("UNITY_HOSTS");
            lock (completion)
            {
                inFlight++;
            }
            Task.Run(() => Run(method, body, setting));
        }

        private async Task Run(HttpMethod method, byte[] body, string setting)
        {
            try
            {
                Uri target = new Uri(url);
                for (int hop = 0; ; hop++)
                {
                    string hostHeader;
                    Uri sendTo = Hosts.Map(target, setting, out hostHeader);
                    using (HttpRequestMessage request = new HttpRequestMessage(method, sendTo))
                    {
                        if (hostHeader != null)
                        {
                            request.Headers.Host = hostHeader;
                        }
                        if (body != null)
                        {
                            request.Content = new ByteArrayContent(body);
                            request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                        }
                        HttpClient client = hostHeader != null ? mapped : direct;
                        using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                        {
                            int code = (int)response.StatusCode;
                            if (code >= 300 && code < 400 && code != 304 && response.Headers.Location != null && hop < 10)
                            {
                                target = new Uri(target, response.Headers.Location);
                                if (code != 307 && code != 308)
                                {
                                    method = HttpMethod.Get;
                                    body = null;
                                }
                                continue;
                            }
                            responseBytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                            if (!response.IsSuccessStatusCode)
                            {
                                errorText = code + " " + response.ReasonPhrase;
                            }
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Exception inner = e is HttpRequestException && e.InnerException != null ? e.InnerException : e;
                errorText = string.IsNullOrEmpty(inner.Message) ? e.GetType().Name : inner.Message;
            }
            finally
            {
                done = true;
                lock (completion)
                {
                    inFlight--;
                    Monitor.PulseAll(completion);
                }
            }
        }
    }

    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        /// <summary>The fields, form-urlencoded.</summary>
        public byte[] data
        {
            get
            {
                StringBuilder body = new StringBuilder();
                foreach (KeyValuePair<string, string> pair in fields)
                {
                    body.Append(body.Length == 0 ? "" : "&");
                    body.Append(WebUtility.UrlEncode(pair.Key)).Append('=').Append(WebUtility.UrlEncode(pair.Value));
                }
                return Encoding.UTF8.GetBytes(body.ToString());
            }
        }
    }

    /// <summary>
    /// UNITY_HOSTS: comma-separated "hostpattern=address:port", the pattern a host name or
    /// "*.suffix". A matching request goes over plain http to address:port, same path and query,
    /// with the Host header kept as the original host name. Read at each request.
    /// </summary>
    internal static class Hosts
    {
        internal static Uri Map(Uri uri, string setting, out string hostHeader)
        {
            hostHeader = null;
            if (string.IsNullOrEmpty(setting))
            {
                return uri;
            }
            foreach (string entry in setting.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                int equals = entry.IndexOf('=');
                if (equals <= 0)
                {
                    continue;
                }
                string pattern = entry.Substring(0, equals).Trim();
                string address = entry.Substring(equals + 1).Trim();
                bool matches = pattern.StartsWith("*.")
                    ? uri.Host.EndsWith(pattern.Substring(1), StringComparison.OrdinalIgnoreCase)
                    : string.Equals(uri.Host, pattern, StringComparison.OrdinalIgnoreCase);
                if (!matches || address.Length == 0)
                {
                    continue;
                }
                if (address.LastIndexOf(':') < 0)
                {
                    address += ":80";
                }
                hostHeader = uri.Host;
                return new Uri("http://" + address + uri.PathAndQuery);
            }
            return uri;
        }
    }
}
