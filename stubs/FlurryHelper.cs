// Stands in for the analytics service (Flurry): keeps the session, the events logged and the timed
// events still open, and logs each.
using System.Collections.Generic;
using UnityEngine;

public static class FlurryHelper
{
	public static bool InSession;
	public static List<string> Events = new List<string>();
	public static List<string> OpenTimedEvents = new List<string>();

	public static void StartSession() { InSession = true; Debug.Log("Flurry: session start"); }

	public static void EndSession() { InSession = false; Debug.Log("Flurry: session end"); }

	/// <summary>
	/// Flurry sends events to its servers; this stub only records the line in Events and the Unity
	/// log.
	/// </summary>
	public static void LogEvent(string name, string key, string value, bool timed = true)
	{
		Log(name, name + " " + key + "=" + value, timed);
	}

	public static void LogEvent(string name, string key1, string value1, string key2, string value2, bool timed = true)
	{
		Log(name, name + " " + key1 + "=" + value1 + " " + key2 + "=" + value2, timed);
	}

	static void Log(string name, string line, bool timed)
	{
		Events.Add(line);
		if (timed) OpenTimedEvents.Add(name);
		Debug.Log("Flurry: " + line + (timed ? " (timed)" : ""));
	}

	public static void EndTimedEvent(string name)
	{
		OpenTimedEvents.Remove(name);
		Debug.Log("Flurry: end timed " + name);
	}

	public static void Reset()
	{
		InSession = false;
		Events.Clear();
		OpenTimedEvents.Clear();
	}
}
