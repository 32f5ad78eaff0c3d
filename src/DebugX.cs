/*
 * Thin wrappers that pass log messages on to Unity's Debug.Log.
 */
using UnityEngine;

public static class DebugX
{
	public static void Log(object obj)
	{
		Debug.Log(obj.ToString());
	}

	public static void Log(string log)
	{
		Debug.Log(log);
	}
}
