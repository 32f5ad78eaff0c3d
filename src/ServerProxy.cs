using System;
using BestHTTP;
using UniRx;
using UnityEngine;

/// <summary>
/// Sends one command (or a command batch) to the game server as the form field "commands" and
/// retries a failed send up to retry times. Also runs the start-up version check and the
/// account check that come before game init.
/// </summary>
public class ServerProxy
{
    public const int ERROR_CONNECTION = -1;
    public const int ERROR_SERVER = -2;
    public const int ERROR_TIMEOUT = -3;

    /// <summary>
    /// onSuccess gets the response, the tag (a log label) and the attempt number; onError gets one of
    /// the ERROR_* codes after the last attempt failed.
    /// </summary>
    public void SendMessage(string url, string message, int retry, double connectionTimeout, double timeout, Action<HTTPResponse, string, int> onSuccess, Action<int> onError = null, string cmdTag = "")
    {
        Send(url, message, 0, retry, connectionTimeout, timeout, onSuccess, onError, cmdTag ?? string.Empty);
    }

    void Send(string url, string message, int attempt, int retry, double connectionTimeout, double timeout, Action<HTTPResponse, string, int> onSuccess, Action<int> onError, string cmdTag)
    {
        bool finished = false;
        Action<int> fail = code =>
        {
            if (attempt < retry)
            {
                Send(url, message, attempt + 1, retry, connectionTimeout, timeout, onSuccess, onError, cmdTag);
                return;
            }
            Debug.LogWarningFormat("[ServerProxy] {0} failed ({1})", cmdTag, code);
            if (!string.IsNullOrEmpty(cmdTag) && NetworkManager.Instance != null)
            {
                NetworkManager.Instance.SendNetworkLog(string.Format("[{0}]_{1}_Error_{2}", cmdTag, code, attempt), "0");
            }
            if (onError != null) onError(code);
        };

        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Post, (req, resp) =>
        {
            if (finished) return;
            finished = true;
            if (resp != null && resp.IsSuccess)
            {
                if (onSuccess != null) onSuccess(resp, cmdTag, attempt);
            }
            else
            {
                fail(resp == null ? ERROR_CONNECTION : ERROR_SERVER);
            }
        });
        request.ConnectTimeout = TimeSpan.FromSeconds(connectionTimeout);
        request.Timeout = TimeSpan.FromSeconds(connectionTimeout + timeout);
        request.AddField("commands", message);
        request.Send();
    }

    /// <summary>
    /// Start-up version check: stores the update notice and the server options, then starts loading
    /// the texts and, for a returning player, the account check and game init.
    /// </summary>
    public void SendCheckVersion()
    {
        NetworkManager nm = NetworkManager.Instance;
        JSONObject param = new JSONObject();
        param.AddField("device", Version_TP.Instance.Device_Text);
        param.AddField("version", Version_TP.Instance.versionAndroid);
        SendMessage(nm.ServerURL, Command("check_version", param), nm.retry, nm.connectionTimeout, nm.timeout, (response, cmd, retry) =>
        {
            JSONObject entry = FirstEntry(response.DataAsText);
            if (!IsSuccess(entry) || entry["result"] == null)
            {
                return;
            }
            JSONObject result = entry["result"];
            nm.forceUpdate = JsonUtility.FromJson<ForceUpdate>(result.ToString());
            JSONObject options = result["options"];
            if (options != null && options.list != null)
            {
                for (int i = 0; i < options.list.Count; i++)
                {
                    nm.OptionList[options.keys[i]] = options.list[i].IsString ? options.list[i].str : options.list[i].ToString();
                }
                GameDataManager.ApplyGlobalOptions(options);
            }
            nm.InitialVersionCheckSuccessed = true;

            if (!Singleton<LocaleManager>.Instance.Loaded && !Singleton<LocaleManager>.Instance.InProgress)
            {
                Singleton<LocaleManager>.Instance.Initialize();
            }
            // A returning player enters without a button, so the login goes on from here.
            if (LocalDataManager.Instance.GetFirstTitleShow() != 0 && GameGlobalData.CURRENT_SCENE <= GameGlobalData.MAIN_SCENE)
            {
                SetGameInitDataAfterSendAuth(null);
            }
        }, null, "8888_CHECK_VERSION");
    }

    /// <summary>
    /// Account check: sends the stored account id (and the Facebook token when logged in) and
    /// stores the account id the server answers with.
    /// </summary>
    public void SendCheckAuth(Action<bool> onResult)
    {
        NetworkManager nm = NetworkManager.Instance;
        JSONObject param = new JSONObject();
        param.AddField("ca_uid", LocalDataManager.Instance.GetCAUID());
        param.AddField("device", Version_TP.Instance.Device_Text);
        param.AddField("version", Version_TP.Instance.versionAndroid);
        if (Singleton<FacebookManager>.Instance.isFBLogin && !string.IsNullOrEmpty(Singleton<FacebookManager>.Instance.fbAccessToken))
        {
            param.AddField("access_token", Singleton<FacebookManager>.Instance.fbAccessToken);
        }
        SendMessage(nm.ServerURL, Command("check_auth", param), nm.retry, nm.connectionTimeout, nm.timeout, (response, cmd, retry) =>
        {
            JSONObject entry = FirstEntry(response.DataAsText);
            bool success = IsSuccess(entry) && entry["result"] != null && entry["result"]["ca_uid"] != null;
            if (success)
            {
                string caUID = entry["result"]["ca_uid"].str;
                LocalDataManager.Instance.SetCAUID(caUID);
                GameGlobalData.SetCAUID(caUID);
                AppsFlyer.setCustomerUserID(caUID);
            }
            FinishAuth(success, onResult);
        }, errorCode => FinishAuth(false, onResult), "8888_CHECK_AUTH");
    }

    void FinishAuth(bool success, Action<bool> onResult)
    {
        NetworkManager nm = NetworkManager.Instance;
        nm.CheckAuthSuccessed = success;
        nm.checkAuthFinished = true;
        nm.authFinishNotification.OnNext(Unit.Default);
        if (onResult != null) onResult(success);
    }

    /// <summary>
    /// Account check followed by game init; the login scene waits for the game data. onComplete
    /// gets whether the game data arrived.
    /// </summary>
    public void SetGameInitDataAfterSendAuth(Action<bool> onComplete)
    {
        SendCheckAuth(isSuccess =>
        {
            if (!isSuccess)
            {
                if (onComplete != null) onComplete(false);
                return;
            }
            NetworkManager.Instance.SendGameInit(string.Empty, false, 0, onComplete);
        });
    }

    static string Command(string cmd, JSONObject param)
    {
        JSONObject json = new JSONObject();
        json.AddField("cmd", cmd);
        json.AddField("id", 0);
        json.AddField("params", param);
        return json.ToString();
    }

    static bool IsSuccess(JSONObject entry)
    {
        return entry != null && entry["success"] != null && entry["success"].b;
    }

    // Replies are an array with one entry per command; a single object is taken as it is.
    static JSONObject FirstEntry(string text)
    {
        if (string.IsNullOrEmpty(text)) return null;
        JSONObject json = new JSONObject(text);
        if (json.IsArray) return json.list.Count > 0 ? json.list[0] : null;
        return json.IsObject ? json : null;
    }
}
