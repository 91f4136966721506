// Stands in for Prime31's Play Games plug-in: the events that PlayGameServices reports.
using System;
using System.Collections.Generic;

#pragma warning disable CS0414 // events the game subscribes to but this stand-in never raises

public static class GPGManager
{
	public static event Action<string> authenticationSucceededEvent;
	public static event Action<string> authenticationFailedEvent;
	public static event Action<string, bool> unlockAchievementSucceededEvent;
	public static event Action<string, string> unlockAchievementFailedEvent;
	public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
	public static event Action<string, string> submitScoreFailedEvent;

	/// <summary>
	/// The real plug-in raises these from the phone's callbacks later; here PlayGameServices calls
	/// them at once, inside its own methods.
	/// </summary>
	internal static void AuthenticationSucceeded(string msg) { authenticationSucceededEvent?.Invoke(msg); }
	internal static void AuthenticationFailed(string msg) { authenticationFailedEvent?.Invoke(msg); }
	internal static void UnlockAchievementSucceeded(string id, bool newlyUnlocked) { unlockAchievementSucceededEvent?.Invoke(id, newlyUnlocked); }
	internal static void SubmitScoreSucceeded(string id, Dictionary<string, object> data) { submitScoreSucceededEvent?.Invoke(id, data); }

	internal static void Reset()
	{
		authenticationSucceededEvent = null;
		authenticationFailedEvent = null;
		unlockAchievementSucceededEvent = null;
		unlockAchievementFailedEvent = null;
		submitScoreSucceededEvent = null;
		submitScoreFailedEvent = null;
	}
}
