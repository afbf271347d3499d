// Stand-in for the engine's web client (UnityWebRequest, WWWForm), written from what src/ calls.
// It does real HTTP. The setting GAME_SERVER (host:port, default 127.0.0.1:8610) points the host
// game-server.example at the game-server stand-in; src/ keeps its URLs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
        public byte[] data { get; internal set; } = new byte[0];
    }
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public override bool isDone { get { return task != null && task.IsCompleted; } }
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Requests in this stub share one HttpClient that gives up after 30 seconds and then sets
        /// error to "Request timeout". UnityWebRequest's own timeout defaults to 0, which means it
        /// never times out.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = true }) { Timeout = TimeSpan.FromSeconds(30) };
        readonly HttpMethod method;
        readonly WWWForm form;
        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        Dictionary<string, string> responseHeaders;
        public string url { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        UnityWebRequest(string url, HttpMethod method, WWWForm form) { this.url = url; this.method = method; this.form = form; }
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, HttpMethod.Get, null); }
        public static UnityWebRequest Post(string uri, WWWForm formData) { return new UnityWebRequest(uri, HttpMethod.Post, formData); }
        public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }
        public Dictionary<string, string> GetResponseHeaders() { return responseHeaders; }

        /// <summary>The address actually asked: game-server.example goes to the stand-in.</summary>
        public static string Resolve(string address)
        {
            var uri = new Uri(address);
            if (uri.Host != "game-server.example") return address;
            string target = Environment.GetEnvironmentVariable("GAME_SERVER");
            if (string.IsNullOrEmpty(target)) target = "127.0.0.1:8610";
            return "http://" + target + uri.PathAndQuery;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation { task = Run() };
        }

        async Task Run()
        {
            try
            {
                var msg = new HttpRequestMessage(method, Resolve(url));
                if (form != null) msg.Content = new FormUrlEncodedContent(form.fields);
                foreach (var h in requestHeaders) msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (HttpResponseMessage resp = await client.SendAsync(msg).ConfigureAwait(false))
                {
                    responseCode = (long)resp.StatusCode;
                    downloadHandler.data = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    downloadHandler.text = System.Text.Encoding.UTF8.GetString(downloadHandler.data);
                    responseHeaders = new Dictionary<string, string>();
                    foreach (var h in resp.Headers.Concat(resp.Content.Headers)) responseHeaders[h.Key] = string.Join(", ", h.Value);
                    if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub. In Unity it releases the request's native resources.
        /// </summary>
        public void Dispose() { }
    }
}
