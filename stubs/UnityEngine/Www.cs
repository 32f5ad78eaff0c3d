// Stand-in for the Unity engine (UnityEngine core): WWW and WWWForm over HttpClient (and the app's own assets); answers land on the frame after the request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(25) };
        /// <summary>Not Unity API: when false (default) only loopback hosts, the host of GAME_SERVER_URL and file:// are
        /// reached; other hosts fail as if offline, so runs never depend on the internet.</summary>
        public static bool allowRemoteHosts = false;
        static readonly byte[] s_blankImage = new Texture2D(4, 4).EncodeToPNG();

        readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        readonly bool m_offline = Application.internetReachability == NetworkReachability.NotReachable; // `network off`: no host is reached
        volatile bool m_done;
        byte[] m_bytes = new byte[0];
        string m_error;
        Dictionary<string, string> m_headers = new Dictionary<string, string>();

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form?.data, form?.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var task = Task.Run(() => Fetch(url, postData, headers, m_cancel.Token));
            EngineLoop.Track(task);
        }

        async Task Fetch(string url, byte[] post, Dictionary<string, string> headers, CancellationToken token)
        {
            byte[] bytes = null; string error = null; var got = new Dictionary<string, string>();
            try
            {
                if (url != null && url.StartsWith(Application.streamingAssetsPath + "/", StringComparison.OrdinalIgnoreCase))
                {
                    // The app's own assets, from its StreamingAssets folder; missing art is a blank image.
                    var p = Path.Combine(Application.dataPath, "StreamingAssets", url.Substring(Application.streamingAssetsPath.Length + 1));
                    if (File.Exists(p)) bytes = await File.ReadAllBytesAsync(p, token);
                    else if (Path.GetExtension(p).ToLowerInvariant() is ".png" or ".jpg" or ".jpeg") bytes = s_blankImage;
                    else error = "Couldn't open file " + url;
                }
                else if (url != null && url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    var p = url.Substring(5);
                    while (p.StartsWith("//")) p = p.Substring(1);
                    p = Uri.UnescapeDataString(p);
                    if (File.Exists(p)) bytes = await File.ReadAllBytesAsync(p, token);
                    else error = "Couldn't open file " + p;
                }
                else if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https")) error = "<url> malformed";
                else if (m_offline) error = "Cannot resolve destination host";
                else if (!allowRemoteHosts && !uri.IsLoopback && !SameHost(uri, Environment.GetEnvironmentVariable("GAME_SERVER_URL"))) error = "Cannot resolve destination host";
                else
                {
                    using var req = new HttpRequestMessage(post != null ? HttpMethod.Post : HttpMethod.Get, uri);
                    if (post != null) req.Content = new ByteArrayContent(post);
                    if (headers != null)
                        foreach (var kv in headers)
                            if (!req.Headers.TryAddWithoutValidation(kv.Key, kv.Value)) req.Content?.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                    using var resp = await s_client.SendAsync(req, token);
                    bytes = await resp.Content.ReadAsByteArrayAsync(token);
                    foreach (var h in resp.Headers) got[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                    foreach (var h in resp.Content.Headers) got[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                    got["STATUS"] = $"HTTP/1.1 {(int)resp.StatusCode} {resp.ReasonPhrase}";
                    if (!resp.IsSuccessStatusCode) error = $"{(int)resp.StatusCode} {resp.ReasonPhrase}";
                }
            }
            catch (OperationCanceledException) { error = token.IsCancellationRequested ? "Request aborted" : "Request timeout"; }
            catch (Exception e) { error = e.InnerException?.Message ?? e.Message; }
            EngineLoop.Post(() => { m_bytes = bytes ?? new byte[0]; m_error = error; m_headers = got; m_done = true; });
        }

        static bool SameHost(Uri uri, string allowed) => Uri.TryCreate(allowed, UriKind.Absolute, out var a) && string.Equals(a.Host, uri.Host, StringComparison.OrdinalIgnoreCase);

        public string url { get; }
        public bool isDone => m_done;
        /// <summary>
        /// This stub reports progress, and uploadProgress below, only as 0 until the answer is
        /// posted and then 1, unlike Unity, which reports partial progress during the transfer.
        /// </summary>
        public float progress => m_done ? 1f : 0f;
        public float uploadProgress => m_done ? 1f : 0f;
        public int bytesDownloaded => m_bytes.Length;
        public string error => m_error;
        public byte[] bytes => m_bytes;
        public string text
        {
            get
            {
                var s = Encoding.UTF8.GetString(m_bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }
        public Dictionary<string, string> responseHeaders => m_headers;
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(m_bytes); return t; } }
        /// <summary>
        /// In this stub this is the same readable texture that texture gives, unlike Unity, where
        /// textureNonReadable gives a texture whose pixels cannot be read back on the CPU.
        /// </summary>
        public Texture2D textureNonReadable => texture;
        public void LoadImageIntoTexture(Texture2D tex) { tex?.LoadImage(m_bytes); }
        public override bool keepWaiting => !m_done;
        public void Dispose() { if (!m_done) m_cancel.Cancel(); }
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
        public static string UnEscapeURL(string s) => WebUtility.UrlDecode(s);
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => m_fields.Add(new KeyValuePair<string, string>(fieldName ?? "", value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
        public byte[] data
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var kv in m_fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(WebUtility.UrlEncode(kv.Key)).Append('=').Append(WebUtility.UrlEncode(kv.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}
