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
    // The request runs on a worker thread; nothing of the game runs there.
    public class WWW : CustomYieldInstruction
    {
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false, UseCookies = false });
        private static readonly object completion = new object();
        private static int inFlight;

        private volatile bool done;
        private string responseText = "";
        private string errorText;

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            // Unity's own WWW reads no host-mapping setting; this stub reads UNITY_HOSTS when the
            // request is built, and a host that matches is sent over plain http to the mapped
            // address:port with the original name kept in the Host header.
            string setting = Environment.GetEnvironmentVariable("UNITY_HOSTS");
            lock (completion)
            {
                inFlight++;
            }
            Task.Run(() => Run(url, form, setting));
        }

        internal static int InFlight
        {
            get { lock (completion) { return inFlight; } }
        }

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

        public bool isDone
        {
            get { return done; }
        }

        public string error
        {
            get { return done ? errorText : null; }
        }

        public string text
        {
            get { return done ? responseText : ""; }
        }

        public override bool keepWaiting
        {
            get { return !done; }
        }

        public static string UnEscapeURL(string s)
        {
            return WebUtility.UrlDecode(s);
        }

        // UNITY_HOSTS: comma-separated "pattern=address:port", the pattern a host name or "*.suffix".
        private static Uri Map(Uri uri, string setting, out string host)
        {
            foreach (string entry in (setting ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] pair = entry.Split('=', 2);
                if (pair[0].StartsWith("*.") ? uri.Host.EndsWith(pair[0].Substring(1), StringComparison.OrdinalIgnoreCase) : uri.Host.Equals(pair[0], StringComparison.OrdinalIgnoreCase))
                {
                    host = uri.Host;
                    return new Uri("http://" + pair[1] + uri.PathAndQuery);
                }
            }
            host = null;
            return uri;
        }

        private async Task Run(string url, WWWForm form, string setting)
        {
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, Map(new Uri(url), setting, out string host)))
                {
                    request.Headers.Host = host;
                    if (form != null)
                    {
                        request.Content = new FormUrlEncodedContent(form.fields);
                    }
                    using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                    {
                        responseText = new UTF8Encoding(false).GetString(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false)).TrimStart('\uFEFF');
                        if (!response.IsSuccessStatusCode)
                        {
                            errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                errorText = (e.InnerException ?? e).Message;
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
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }
    }
}
