// Stand-in for the BestHTTP plug-in: HTTPRequest/HTTPResponse handed on to System.Net.Http.HttpClient; callbacks run on the main loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch, Merge, Options }

    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPRequest
    {
        static readonly Dictionary<TimeSpan, HttpClient> Clients = new Dictionary<TimeSpan, HttpClient>();

        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        CancellationTokenSource abort;
        bool offline;

        public Uri Uri { get; set; }
        public HTTPMethods MethodType { get; set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        /// <summary>Body sent as is; when set, form fields are not sent.</summary>
        public byte[] RawData { get; set; }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public bool DisableCache { get; set; }
        public bool IsKeepAlive { get; set; } = true;
        public object Tag { get; set; }
        public HTTPRequestStates State { get; private set; } = HTTPRequestStates.Initial;
        public Exception Exception { get; private set; }
        public HTTPResponse Response { get; private set; }

        public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, true, false, null) { }
        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, true, false, callback) { }
        public HTTPRequest(Uri uri, HTTPMethods method) : this(uri, method, true, false, null) { }
        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback) : this(uri, method, true, false, callback) { }
        public HTTPRequest(Uri uri, HTTPMethods method, bool isKeepAlive, OnRequestFinishedDelegate callback) : this(uri, method, isKeepAlive, false, callback) { }
        public HTTPRequest(Uri uri, HTTPMethods method, bool isKeepAlive, bool disableCache, OnRequestFinishedDelegate callback)
        {
            Uri = uri; MethodType = method; IsKeepAlive = isKeepAlive; DisableCache = disableCache; Callback = callback;
        }

        /// <summary>A form field; the form goes out as application/x-www-form-urlencoded.</summary>
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }

        public void AddHeader(string name, string value) { headers.Add(new KeyValuePair<string, string>(name, value)); }

        public void SetHeader(string name, string value)
        {
            headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            AddHeader(name, value);
        }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Queued;
            abort = new CancellationTokenSource();
            offline = Application.internetReachability == NetworkReachability.NotReachable;
            EngineLoop.Track(Task.Run(Run));
            return this;
        }

        public void Abort() { abort?.Cancel(); }

        async Task Run()
        {
            State = HTTPRequestStates.Processing;
            HTTPResponse response = null;
            var timeout = new CancellationTokenSource(Timeout > TimeSpan.Zero ? Timeout : System.Threading.Timeout.InfiniteTimeSpan);
            try
            {
                // The phone's connection was off (`network off`) when it was sent: it fails, as on a phone without one.
                if (offline) throw new HttpRequestException("No connection");
                if (string.Equals(Uri.Host, "graph.facebook.com", StringComparison.OrdinalIgnoreCase))
                {
                    // Facebook's graph host belongs to the sign-in stand-in, so it is answered here.
                    Facebook.Unity.FB.AnswerHttp(Uri, MethodType == HTTPMethods.Delete, out int status, out byte[] body, out string type);
                    var h = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase) { { "Content-Type", new List<string> { type } } };
                    response = new HTTPResponse(status, status == 200 ? "OK" : "Bad Request", body, h);
                    State = HTTPRequestStates.Finished;
                }
                else if (string.Equals(Uri.Host, "wh.jandi.com", StringComparison.OrdinalIgnoreCase))
                {
                    // The team chat's webhook is never called: the message is logged and answered here.
                    ServiceLog.Write("jandi", RawData == null ? "" : System.Text.Encoding.UTF8.GetString(RawData));
                    response = new HTTPResponse(200, "OK", new byte[0], new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase));
                    State = HTTPRequestStates.Finished;
                }
                else
                using (var linked = CancellationTokenSource.CreateLinkedTokenSource(timeout.Token, abort.Token))
                using (var message = BuildMessage())
                using (var answer = await Client(ConnectTimeout).SendAsync(message, linked.Token).ConfigureAwait(false))
                {
                    var data = await answer.Content.ReadAsByteArrayAsync(linked.Token).ConfigureAwait(false);
                    var heads = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in answer.Headers.Concat(answer.Content.Headers)) heads[h.Key] = h.Value.ToList();
                    response = new HTTPResponse((int)answer.StatusCode, answer.ReasonPhrase ?? "", data, heads);
                    State = HTTPRequestStates.Finished;
                }
            }
            catch (Exception e)
            {
                Exception = e;
                if (abort.IsCancellationRequested) State = HTTPRequestStates.Aborted;
                else if (timeout.IsCancellationRequested) State = HTTPRequestStates.TimedOut;
                else if (HasTimeout(e)) State = HTTPRequestStates.ConnectionTimedOut;
                else State = HTTPRequestStates.Error;
            }
            finally { timeout.Dispose(); }
            Response = response;
            var callback = Callback;
            if (callback != null) EngineLoop.Post(() => callback(this, response));
        }

        HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
            string contentType = null;
            foreach (var h in headers)
            {
                if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                else message.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            if (RawData != null)
            {
                message.Content = new ByteArrayContent(RawData);
                if (contentType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            else if (fields.Count > 0)
                message.Content = new FormUrlEncodedContent(fields);
            if (DisableCache) message.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };
            if (!IsKeepAlive) message.Headers.ConnectionClose = true;
            return message;
        }

        static bool HasTimeout(Exception e)
        {
            for (; e != null; e = e.InnerException) if (e is TimeoutException) return true;
            return false;
        }

        static HttpClient Client(TimeSpan connectTimeout)
        {
            if (connectTimeout <= TimeSpan.Zero) connectTimeout = System.Threading.Timeout.InfiniteTimeSpan;
            lock (Clients)
            {
                if (!Clients.TryGetValue(connectTimeout, out var client))
                {
                    // Cookies are off for every request here, while BestHTTP keeps a cookie jar by
                    // default and sends stored cookies back on later requests.
                    var handler = new SocketsHttpHandler { ConnectTimeout = connectTimeout, UseCookies = false };
                    Clients[connectTimeout] = client = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
                }
                return client;
            }
        }
    }

    public class HTTPResponse
    {
        string text;
        Texture2D texture;

        public int StatusCode { get; }
        public string Message { get; }
        public byte[] Data { get; }
        public Dictionary<string, List<string>> Headers { get; }
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
        public string DataAsText => text ?? (text = Data == null ? "" : Encoding.UTF8.GetString(Data));

        /// <summary>A texture made from the body (its size read from the image; nothing is drawn).</summary>
        public Texture2D DataAsTexture2D
        {
            get
            {
                if (texture == null) { texture = new Texture2D(2, 2); if (Data != null) texture.LoadImage(Data); }
                return texture;
            }
        }

        public HTTPResponse(int statusCode, string message, byte[] data, Dictionary<string, List<string>> headers)
        {
            StatusCode = statusCode; Message = message; Data = data; Headers = headers;
        }

        public string GetFirstHeaderValue(string name)
        {
            return Headers != null && Headers.TryGetValue(name, out var v) && v.Count > 0 ? v[0] : null;
        }
    }
}
