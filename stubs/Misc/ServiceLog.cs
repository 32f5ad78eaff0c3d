// Stand-in helpers shared by the SDK stand-ins: the one-line log on standard output, and a test-only reset of their state.
using System.Collections.Generic;
using Newtonsoft.Json;

internal static class ServiceLog
{
    static readonly object Gate = new object();

    public static void Write(string tag, string text)
    {
        lock (Gate) System.Console.WriteLine("[" + tag + "] " + text);
    }

    /// <summary>`[analytics] name {params}`; valueToSum, when given, goes in as "_valueToSum".</summary>
    public static void Event(string name, IDictionary<string, object> parameters, double? valueToSum = null)
    {
        var all = new Dictionary<string, object>();
        if (parameters != null) foreach (var kv in parameters) all[kv.Key] = kv.Value;
        if (valueToSum.HasValue) all["_valueToSum"] = valueToSum.Value;
        Write("analytics", name + " " + JsonConvert.SerializeObject(all));
    }
}

/// <summary>TEST ONLY: puts the sign-in, ads, billing and notification stand-ins back to their start state
/// (logged out, seeded app requests, fresh ad and notification managers, no paid purchase pending).
/// Call it next to EngineLoop.Reset(); no game or host code calls it.</summary>
public static class ServiceStandIns
{
    public static void ResetForTest()
    {
        Facebook.Unity.FB.ResetState();
        GoogleMobileAds.Api.RewardBasedVideoAd.ResetState();
        UTNotifications.Manager.ResetState();
        UnityEngine.Purchasing.StandardPurchasingModule.paidPurchasesForTest = 0;
    }
}
