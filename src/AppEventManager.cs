/*
 * Sends analytics events to AppsFlyer, Firebase and Facebook. LogAdTrackerEvent always reports to
 * AppsFlyer with string values, and can also send Firebase or Facebook a copy whose values are
 * boxed as objects. The other two Log methods start at Facebook or Firebase and can mirror to the
 * other. SendFirebase turns each payload entry into a Firebase Parameter chosen by the value's
 * runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Firebase.Analytics;
using UnityEngine;

/// <summary>
/// 분석 이벤트를 애드 트래커(AppsFlyer), Firebase, Facebook 으로 나눠 보낸다.
/// </summary>
public class AppEventManager : Singleton<AppEventManager>
{
	public void LogAdTrackerEvent(string eventName, Dictionary<string, string> eventValues = null, bool toFirebase = false, bool toFacebook = false)
	{
		// A null eventValues becomes an empty dictionary, so both AppsFlyer and the boxed copy get
		// a dictionary.
		Dictionary<string, string> values = eventValues ?? new Dictionary<string, string>();
		AppsFlyer.sendEvent(eventName, values);
		// Firebase and Facebook take object values, so each string is boxed into a new dictionary.
		Dictionary<string, object> payload = values.ToDictionary(kv => kv.Key, kv => (object)kv.Value);
		if (toFirebase)
			SendFirebase(eventName, payload);
		if (toFacebook)
			FB.LogAppEvent(eventName, null, payload);
	}

	public void LogFirebaseEvent(string eventName, Dictionary<string, object> payload, bool toFacebook)
	{
		SendFirebase(eventName, payload);
		if (toFacebook)
			FB.LogAppEvent(eventName, null, payload);
	}

	public void LogFacebookEvent(string eventName, float valueToSum, Dictionary<string, object> payload, bool toFirebase)
	{
		FB.LogAppEvent(eventName, valueToSum, payload);
		if (toFirebase)
			SendFirebase(eventName, payload);
	}

	/// <summary>구매는 CRM(Braze)으로 간다. 이 빌드에는 SDK 가 없어 로그로 남긴다</summary>
	public void LogPurchaseToBraze(string productId, string currencyCode, decimal price)
	{
		Debug.Log(string.Format("[Braze] purchase {0} {1} {2}", productId, price, currencyCode));
	}

	public void SetUserCountryProperty(string countryCode)
	{
		FirebaseAnalytics.SetUserProperty("country", countryCode);
	}

	private static void SendFirebase(string eventName, Dictionary<string, object> payload)
	{
		// A null payload logs the bare event name with no parameters.
		if (payload == null)
		{
			FirebaseAnalytics.LogEvent(eventName);
			return;
		}
		FirebaseAnalytics.LogEvent(eventName, payload.Select(kv => ToParameter(kv.Key, kv.Value)).ToArray());
	}

	private static Parameter ToParameter(string name, object value)
	{
		// Integers and bools become long parameters, e.g. true becomes 1.
		if (value is int || value is long || value is short || value is bool)
			return new Parameter(name, Convert.ToInt64(value));
		// float, double and decimal become double, e.g. 4.99m becomes 4.99.
		if (value is float || value is double || value is decimal)
			return new Parameter(name, Convert.ToDouble(value));
		// Any other value is sent as text, and null becomes an empty string.
		return new Parameter(name, value == null ? string.Empty : value.ToString());
	}
}
