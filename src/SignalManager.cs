/*
 * One multicast delegate per signal name; each closed type T gets its own dictionary.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Static named signals: listeners registered under a name are called by Notify with that name.
/// </summary>
public static class SignalManager<T>
{
	private static Dictionary<string, Action<SignalData<T>>> _listeners = new Dictionary<string, Action<SignalData<T>>>();

	public static void AddListener(string type, Action<SignalData<T>> listener)
	{
		Action<SignalData<T>> current;
		_listeners.TryGetValue(type, out current);
		// A missing name leaves current null, and null plus listener is the listener; adding one
		// twice calls it twice.
		_listeners[type] = current + listener;
	}

	public static void RemoveListener(string type, Action<SignalData<T>> listener)
	{
		Action<SignalData<T>> current;
		if (_listeners.TryGetValue(type, out current))
		{
			_listeners[type] = current - listener;
		}
	}

	public static void Notify(string type, SignalData<T> data)
	{
		Action<SignalData<T>> current;
		// Removing the last listener stores null, hence the check.
		if (_listeners.TryGetValue(type, out current) && current != null)
		{
			current(data);
		}
	}
}
