// Stand-in for the AppsFlyer SDK (attribution analytics, global class): calls are logged.
using System.Collections.Generic;
using System.Linq;

public static class AppsFlyer
{
    public static void setCustomerUserID(string id) { ServiceLog.Write("appsflyer", "customer user id " + id); }
    public static void setIsDebug(bool shouldEnable) { }
    public static void initSDK(string devKey, string appID) { ServiceLog.Write("appsflyer", "init"); }
    public static void startSDK() { ServiceLog.Write("appsflyer", "start"); }
    /// <summary>
    /// Returns a fixed id, while the real SDK returns this install's own AppsFlyer id.
    /// </summary>
    public static string getAppsFlyerId() { return "local-appsflyer-id"; }
    public static void sendEvent(string eventName, Dictionary<string, string> eventValues) { ServiceLog.Event(eventName, eventValues?.ToDictionary(kv => kv.Key, kv => (object)kv.Value)); }
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) { sendEvent(eventName, eventValues); }
}
