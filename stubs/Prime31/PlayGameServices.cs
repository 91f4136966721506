// Stands in for Prime31's Play Games plug-in: sign-in, achievements, leaderboard and toast settings.
// Sign-in succeeds unless a test sets AuthenticationFails; FailureMessage, if set, is the message it fails with.
using System.Collections.Generic;
using UnityEngine;

public static class PlayGameServices
{
	public static bool AuthenticationFails;
	public static string FailureMessage;
	public static List<string> UnlockedAchievements = new List<string>();
	public static List<long> SubmittedScores = new List<long>();
	public static GPGToastPlacement WelcomeBackToastPlacement, AchievementToastPlacement;
	public static int WelcomeBackToastOffset, AchievementToastOffset;
	static bool signedIn;

	/// <summary>
	/// The real plug-in shows Google's sign-in screen and reports later; here the result is decided
	/// and raised at once.
	/// </summary>
	public static void authenticate()
	{
		signedIn = !AuthenticationFails;
		if (signedIn) GPGManager.AuthenticationSucceeded("Signed in");
		else GPGManager.AuthenticationFailed(FailureMessage ?? "Sign-in failed: no connection to Play Games");
	}

	public static bool isSignedIn() { return signedIn; }

	/// <summary>
	/// showsCompletionNotification is ignored: no notification is shown, even when it is true.
	/// </summary>
	public static void unlockAchievement(string id, bool showsCompletionNotification)
	{
		bool isNew = !UnlockedAchievements.Contains(id);
		if (isNew) UnlockedAchievements.Add(id);
		GPGManager.UnlockAchievementSucceeded(id, isNew);
	}

	public static void submitScore(string leaderboardId, long score)
	{
		SubmittedScores.Add(score);
		GPGManager.SubmitScoreSucceeded(leaderboardId, new Dictionary<string, object> {
			{ "leaderboardId", leaderboardId }, { "score", score } });
	}

	public static void showAchievements()
	{
		Debug.Log("PlayGameServices: achievements: " + string.Join(", ", UnlockedAchievements));
	}

	public static void showLeaderboard(string leaderboardId, GPGLeaderboardTimeScope scope)
	{
		Debug.Log("PlayGameServices: leaderboard " + leaderboardId + " (" + scope + "): " + string.Join(", ", SubmittedScores));
	}

	public static void setWelcomeBackToastSettings(GPGToastPlacement placement, int offset)
	{
		WelcomeBackToastPlacement = placement;
		WelcomeBackToastOffset = offset;
	}

	public static void setAchievementToastSettings(GPGToastPlacement placement, int offset)
	{
		AchievementToastPlacement = placement;
		AchievementToastOffset = offset;
	}

	public static void Reset()
	{
		AuthenticationFails = signedIn = false;
		FailureMessage = null;
		UnlockedAchievements.Clear();
		SubmittedScores.Clear();
		WelcomeBackToastPlacement = AchievementToastPlacement = default;
		WelcomeBackToastOffset = AchievementToastOffset = 0;
		GPGManager.Reset();
	}
}
