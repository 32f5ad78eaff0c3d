// Stand-in for the Facebook SDK for Unity (Facebook.Unity): one local user with a few made-up friends and app requests; callbacks run on the main loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }
    public enum OGActionType { SEND, ASKFOR, TURN }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }
    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { IList<object> ResultList { get; } Texture2D Texture { get; } }
    public interface IAppRequestResult : IResult { string RequestID { get; } IEnumerable<string> To { get; } }
    public interface IAppLinkResult : IResult { string Url { get; } string TargetUrl { get; } string Ref { get; } IDictionary<string, object> Extras { get; } }
    public interface IShareResult : IResult { string PostId { get; } }

    sealed class Result : ILoginResult, IGraphResult, IAppRequestResult, IAppLinkResult, IShareResult
    {
        public Result(object body, string error = null)
        {
            RawResult = JsonConvert.SerializeObject(body);
            ResultDictionary = Facebook.MiniJSON.Json.Deserialize(RawResult) as IDictionary<string, object>;
            Error = error;
        }
        public string Error { get; }
        public IDictionary<string, object> ResultDictionary { get; }
        public string RawResult { get; }
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
        public IList<object> ResultList { get; set; }
        public Texture2D Texture { get; set; }
        public string RequestID { get; set; }
        public IEnumerable<string> To { get; set; }
        public string Url { get; set; }
        public string TargetUrl { get; set; }
        public string Ref { get; set; }
        public IDictionary<string, object> Extras { get; set; }
        public string PostId { get; set; }
    }

    public class AccessToken
    {
        public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions, DateTime? lastRefresh)
        {
            TokenString = tokenString; UserId = userId; ExpirationTime = expirationTime;
            Permissions = permissions.ToList(); LastRefresh = lastRefresh;
        }
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; }
        public string UserId { get; }
        public DateTime ExpirationTime { get; }
        public IEnumerable<string> Permissions { get; }
        public DateTime? LastRefresh { get; }
    }

    public static class AppEventName
    {
        public const string AchievedLevel = "fb_mobile_level_achieved";
        public const string ActivatedApp = "fb_mobile_activate_app";
        public const string CompletedTutorial = "fb_mobile_tutorial_completion";
        public const string CompletedRegistration = "fb_mobile_complete_registration";
        public const string Purchased = "fb_mobile_purchase";
        public const string SpentCredits = "fb_mobile_spent_credits";
        public const string UnlockedAchievement = "fb_mobile_achievement_unlocked";
        public const string ViewedContent = "fb_mobile_content_view";
    }

    public static class AppEventParameterName
    {
        public const string ContentID = "fb_content_id";
        public const string ContentType = "fb_content_type";
        public const string Currency = "fb_currency";
        public const string Description = "fb_description";
        public const string Level = "fb_level";
        public const string NumItems = "fb_num_items";
        public const string RegistrationMethod = "fb_registration_method";
        public const string Success = "fb_success";
    }

    public static class FB
    {
        /// <summary>
        /// A fixed placeholder id, whereas the SDK gives the app id set in the project's Facebook
        /// settings.
        /// </summary>
        public static string AppId => "000000000000000";
        // The local user and the made-up friends (installed = also plays the game).
        const string MeId = "100000000000001", MeName = "Local Player";
        static readonly (string id, string first, string last, bool installed)[] Friends =
        {
            ("100000000000011", "Alex", "Kim", true),
            ("100000000000012", "Brooke", "Lee", true),
            ("100000000000013", "Chris", "Park", true),
            ("100000000000014", "Dana", "Choi", false),
        };
        static readonly List<Dictionary<string, object>> Inbox = Seed();
        static List<Dictionary<string, object>> Seed() => new List<Dictionary<string, object>>
        {
            Request("5000000000001", Friends[0].id, Friends[0].first + " " + Friends[0].last, MeId, MeName, "Could you send me a life?", "request_life"),
            Request("5000000000002", Friends[2].id, Friends[2].first + " " + Friends[2].last, MeId, MeName, "Come and play with me!", "invite"),
        };
        static readonly List<Dictionary<string, object>> Sent = new List<Dictionary<string, object>>();
        static readonly HashSet<string> Granted = new HashSet<string>();
        static long nextRequestId = 7000000000001;

        internal static void ResetState()
        {
            Forget(); IsInitialized = false; nextRequestId = 7000000000001;
            lock (Inbox) { Inbox.Clear(); Inbox.AddRange(Seed()); Sent.Clear(); }
        }

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;
        public static string GraphApiVersion { get; set; } = "v3.2";

        /// <summary>
        /// onHideUnity and authResponse are ignored. With no Facebook dialogs here, onHideUnity is
        /// never called, whereas the SDK calls it when its UI covers or uncovers the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            // As the SDK does, the access token of an earlier login is back at the next start (until it expires).
            try
            {
                var kept = File.Exists(TokenFile) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(TokenFile)) : null;
                if (kept != null && (DateTime)kept["expires"] > DateTime.UtcNow)
                {
                    Granted.UnionWith(((Newtonsoft.Json.Linq.JArray)kept["permissions"]).Select(p => (string)p));
                    AccessToken.CurrentAccessToken = new AccessToken((string)kept["token"], MeId, (DateTime)kept["expires"], Granted.OrderBy(p => p, StringComparer.Ordinal), (DateTime)kept["refreshed"]);
                }
            }
            catch (Exception e) { Debug.LogWarning("FB: unreadable kept login, logged out: " + e.Message); }
            if (onInitComplete != null) EngineLoop.Post(() => onInitComplete());
        }

        public static void ActivateApp() { LogAppEvent(AppEventName.ActivatedApp); }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) { LogIn(permissions, callback); }
        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) { LogIn(permissions, callback); }

        /// <summary>
        /// No login dialog opens, so nothing can be declined or cancelled: every permission asked
        /// for is granted at once and Cancelled stays false. The SDK shows a dialog where the user
        /// may decline or cancel. Nothing here checks IsInitialized either, while the SDK throws
        /// when FB calls come before FB.Init.
        /// </summary>
        static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Granted.Add("public_profile");
            if (permissions != null) Granted.UnionWith(permissions);
            var token = new AccessToken("local-user-token-" + MeId, MeId, DateTime.UtcNow.AddDays(60), Granted.OrderBy(p => p, StringComparer.Ordinal), DateTime.UtcNow);
            AccessToken.CurrentAccessToken = token;
            File.WriteAllText(TokenFile, JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "token", token.TokenString }, { "expires", token.ExpirationTime }, { "refreshed", token.LastRefresh }, { "permissions", token.Permissions },
            }));
            var result = new Result(new Dictionary<string, object>
            {
                { "access_token", token.TokenString }, { "user_id", MeId },
                { "expiration_timestamp", ((DateTimeOffset)token.ExpirationTime).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture) },
                { "granted_permissions", token.Permissions.ToList() }, { "declined_permissions", new List<string>() },
            }) { AccessToken = token };
            Answer(callback, result);
        }

        public static void LogOut() { Forget(); File.Delete(TokenFile); }

        /// <summary>The login kept between starts, in the app's data folder.</summary>
        static string TokenFile => Path.Combine(Application.persistentDataPath, "facebook_login.json");
        static void Forget() { AccessToken.CurrentAccessToken = null; Granted.Clear(); }

        /// <summary>Answers the graph queries the game makes: me, me/friends, me/invitable_friends, me/apprequests,
        /// me/permissions, {id}/picture, {request id} (GET and DELETE).</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            // Only the query shapes listed above are answered, and only from the local made-up
            // data. POST, formData and every other path get a Graph-style error with code 100
            // instead of going to the Graph API as in the SDK.
            object body = Graph(query ?? "", method, out string error);
            var result = new Result(body, error);
            if (body is Dictionary<string, object> d && d.TryGetValue("data", out var data) && data is List<Dictionary<string, object>> items)
                result.ResultList = items.Cast<object>().ToList();
            Answer(callback, result);
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            SendRequest(message, to, data, maxRecipients, callback);
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            SendRequest(message, to, data, null, callback);
        }

        /// <summary>
        /// No request dialog opens. The request goes at once to the given ids, or to every made-up
        /// friend when to is null, and filters, excludeIds and title are ignored. The SDK lets the
        /// user pick recipients in a dialog that can be cancelled.
        /// </summary>
        static void SendRequest(string message, IEnumerable<string> to, string data, int? max, FacebookDelegate<IAppRequestResult> callback)
        {
            if (!IsLoggedIn) { Answer(callback, new Result(Error("An active access token must be used.", 2500), "An active access token must be used.")); return; }
            var ids = (to ?? Friends.Select(f => f.id)).Where(id => !string.IsNullOrEmpty(id)).Distinct().Take(max ?? 50).ToList();
            string requestId = (nextRequestId++).ToString(CultureInfo.InvariantCulture);
            lock (Inbox) foreach (var id in ids)
                Sent.Add(Request(requestId, MeId, MeName, id, FriendName(id), message, data));
            ServiceLog.Write("facebook", "app request " + requestId + " to " + string.Join(",", ids) + " data=" + data + " message=" + message);
            Answer(callback, new Result(new Dictionary<string, object> { { "request", requestId }, { "to", string.Join(",", ids) } }) { RequestID = requestId, To = ids });
        }

        /// <summary>
        /// Always an empty link, as for a start that was not opened from a link. The SDK reports
        /// the link the app was actually opened with.
        /// </summary>
        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            Answer(callback, new Result(new Dictionary<string, object> { { "url", "" }, { "did_complete", true } })
            { Url = "", TargetUrl = "", Ref = "", Extras = new Dictionary<string, object>() });
        }

        /// <summary>
        /// No share dialog opens, and photoURL and contentDescription are ignored. Every share
        /// succeeds with the same post id, whereas the SDK's dialog may be cancelled or fail.
        /// </summary>
        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            ServiceLog.Write("share", "facebook link " + contentURL + " title=" + contentTitle);
            Answer(callback, new Result(new Dictionary<string, object> { { "postId", MeId + "_1" } }) { PostId = MeId + "_1" });
        }

        /// <summary>
        /// Events only go to ServiceLog, whereas the SDK sends them to Facebook.
        /// </summary>
        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            ServiceLog.Event(logEvent, parameters, valueToSum);
        }

        public static void LogPurchase(decimal logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            var all = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
            all[AppEventParameterName.Currency] = currency ?? "USD";
            ServiceLog.Event(AppEventName.Purchased, all, (double)logPurchase);
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null) { LogPurchase((decimal)logPurchase, currency, parameters); }

        public static class Mobile
        {
            /// <summary>
            /// Gives the same empty link as GetAppLink, whereas the SDK asks Facebook for the link
            /// tied to the install.
            /// </summary>
            public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback = null) { GetAppLink(callback); }
        }

        const string PicturePng = "iVBORw0KGgoAAAANSUhEUgAAADIAAAAyCAIAAACRXR/mAAAAI3RFWHRDb21tZW50AHBsYWNlaG9sZGVyIHByb2ZpbGUgcGljdHVyZYWztYkAAAA9SURBVHja7c5BCQAACASw6x/CrxWMZw2FwQIs1XNQtLS0tLS0tLS0tLS0tLS0tLS0tLS0tLS0tLS0tH61Fluga9JQp+WJAAAAAElFTkSuQmCC";

        /// <summary>Graph over plain HTTP (the BestHTTP stand-in hands graph.facebook.com here): {id}/picture is a
        /// 50x50 placeholder PNG; other paths answer as FB.API does.</summary>
        internal static void AnswerHttp(Uri uri, bool delete, out int status, out byte[] body, out string contentType)
        {
            var parts = uri.AbsolutePath.Trim('/').Split('/');
            if (parts.Length >= 2 && parts[parts.Length - 1] == "picture")
            {
                status = 200; contentType = "image/png"; body = Convert.FromBase64String(PicturePng);
                return;
            }
            object answer = Graph(uri.PathAndQuery, delete ? HttpMethod.DELETE : HttpMethod.GET, out string error);
            status = error == null ? 200 : 400; contentType = "application/json";
            body = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
        }

        static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
        {
            if (callback != null) EngineLoop.Post(() => callback(result));
        }

        static object Graph(string query, HttpMethod method, out string error)
        {
            lock (Inbox) return GraphLocked(query, method, out error);
        }

        static object GraphLocked(string query, HttpMethod method, out string error)
        {
            error = null;
            if (!IsLoggedIn) { error = "An active access token must be used to query information about the current user."; return Error(error, 2500); }
            string path = query.Split('?')[0].Trim('/');
            var args = new Dictionary<string, string>();
            if (query.Contains("?"))
                foreach (var pair in query.Substring(query.IndexOf('?') + 1).Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0) args[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
            var parts = path.Split('/').Where(p => p.Length > 0).ToList();
            if (parts.Count > 0 && parts[0].StartsWith("v") && parts[0].Contains(".")) parts.RemoveAt(0);
            if (parts.Count > 0 && parts[0] == "me") parts[0] = MeId;
            args.TryGetValue("fields", out string fields);
            int limit = args.TryGetValue("limit", out string l) && int.TryParse(l, out int n) ? n : 5000;

            if (method == HttpMethod.DELETE && parts.Count == 1)
            {
                int removed = Inbox.RemoveAll(r => (string)r["id"] == parts[0] || ((string)r["id"]).StartsWith(parts[0] + "_"));
                if (removed > 0) return new Dictionary<string, object> { { "success", true } };
            }
            else if (method == HttpMethod.GET && parts.Count == 1)
            {
                if (parts[0] == MeId || Friends.Any(f => f.id == parts[0])) return Fields(User(parts[0]), fields, "id,name");
                var req = Inbox.Concat(Sent).FirstOrDefault(r => (string)r["id"] == parts[0]);
                if (req != null) return req;
            }
            else if (method == HttpMethod.GET && parts.Count == 2)
            {
                if (parts[1] == "picture") return new Dictionary<string, object> { { "data", Picture(parts[0]) } };
                if (parts[0] == MeId)
                    switch (parts[1])
                    {
                        case "friends": return Page(Friends.Where(f => f.installed).Select(f => Fields(User(f.id), fields, "id,name")), limit);
                        case "invitable_friends": return Page(Friends.Where(f => !f.installed).Select(f => Fields(User(f.id), fields, "id,name,picture")), limit);
                        case "apprequests": return Page(Inbox, limit);
                        case "permissions":
                            return Page(Granted.OrderBy(p => p, StringComparer.Ordinal).Select(p => new Dictionary<string, object> { { "permission", p }, { "status", "granted" } }), limit);
                    }
            }
            error = "Unsupported " + method.ToString().ToLowerInvariant() + " request: " + query;
            return Error(error, 100);
        }

        static Dictionary<string, object> Error(string message, int code)
        {
            return new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", message }, { "type", "OAuthException" }, { "code", code } } } };
        }

        static string FriendName(string id)
        {
            var f = Friends.FirstOrDefault(x => x.id == id);
            return f.id == null ? "" : f.first + " " + f.last;
        }

        static Dictionary<string, object> User(string id)
        {
            var f = Friends.FirstOrDefault(x => x.id == id);
            string first = f.id == null ? "Local" : f.first, last = f.id == null ? "Player" : f.last;
            return new Dictionary<string, object>
            {
                { "id", id }, { "name", first + " " + last }, { "first_name", first }, { "last_name", last },
                { "installed", f.id == null || f.installed }, { "picture", new Dictionary<string, object> { { "data", Picture(id) } } },
            };
        }

        static Dictionary<string, object> Picture(string id)
        {
            return new Dictionary<string, object>
            {
                { "height", 50 }, { "width", 50 }, { "is_silhouette", false },
                { "url", "https://graph.facebook.com/" + id + "/picture?width=50&height=50" },
            };
        }

        // Keeps the top-level fields asked for, e.g. "id,name,picture.width(100){url}".
        static Dictionary<string, object> Fields(Dictionary<string, object> item, string fields, string defaults)
        {
            var wanted = new List<string>();
            int depth = 0; var name = new System.Text.StringBuilder(); bool inName = true;
            foreach (char c in (string.IsNullOrEmpty(fields) ? defaults : fields) + ",")
            {
                if (c == '(' || c == '{') depth++;
                if (c == ')' || c == '}') depth--;
                if (depth == 0 && c == ',') { if (name.Length > 0) wanted.Add(name.ToString().Trim()); name.Clear(); inName = true; continue; }
                if (c == '.' || c == '(' || c == '{') inName = false;
                if (inName && depth == 0) name.Append(c);
            }
            return item.Where(kv => wanted.Contains(kv.Key)).ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        static Dictionary<string, object> Page(IEnumerable<Dictionary<string, object>> items, int limit)
        {
            var all = items.ToList();
            return new Dictionary<string, object>
            {
                { "data", all.Take(limit).ToList() },
                { "paging", new Dictionary<string, object> { { "cursors", new Dictionary<string, object> { { "before", "QVFI0" }, { "after", "QVFI1" } } } } },
                { "summary", new Dictionary<string, object> { { "total_count", all.Count } } },
            };
        }

        static Dictionary<string, object> Request(string id, string fromId, string fromName, string toId, string toName, string message, string data)
        {
            return new Dictionary<string, object>
            {
                { "id", id + "_" + toId }, { "application", new Dictionary<string, object> { { "name", "Game" }, { "id", AppId } } },
                { "created_time", "2024-01-01T00:00:00+0000" }, { "data", data ?? "" }, { "message", message ?? "" },
                { "from", new Dictionary<string, object> { { "id", fromId }, { "name", fromName } } },
                { "to", new Dictionary<string, object> { { "id", toId }, { "name", toName } } },
            };
        }
    }
}

namespace Facebook.MiniJSON
{
    /// <summary>JSON text to Dictionary&lt;string, object&gt; / List&lt;object&gt; / long / double / bool / string, and back.</summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None })
                    return Plain(Newtonsoft.Json.Linq.JToken.ReadFrom(reader));
            }
            catch (JsonException) { return null; }
        }

        public static string Serialize(object obj) { return JsonConvert.SerializeObject(obj); }

        static object Plain(Newtonsoft.Json.Linq.JToken t)
        {
            switch (t.Type)
            {
                case Newtonsoft.Json.Linq.JTokenType.Object:
                    return ((Newtonsoft.Json.Linq.JObject)t).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case Newtonsoft.Json.Linq.JTokenType.Array: return t.Select(Plain).ToList();
                case Newtonsoft.Json.Linq.JTokenType.Integer: return ((Newtonsoft.Json.Linq.JValue)t).Value is long l ? l : (object)(double)t;
                case Newtonsoft.Json.Linq.JTokenType.Float: return (double)t;
                case Newtonsoft.Json.Linq.JTokenType.Boolean: return (bool)t;
                case Newtonsoft.Json.Linq.JTokenType.String: return (string)t;
                default: return null;
            }
        }
    }
}
