/*
 * Wraps Google Play Games sign-in, achievements and leaderboard behind static calls. The static
 * constructor fills a table from the game's achievement ids to platform ids. Init finds the UI and
 * the sign-in component, hooks the unlock and score result events, and starts sign-in.
 * ReportProgress and ReportScore send data only while signed in, and their results come back to
 * handlers that just log. GameSocialSignIn hides the UI object during sign-in and brings it back
 * from Update or from an alert's dismiss callback.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms.GameCenter;
using System.Collections;
using System.Collections.Generic;

using Prime31;

public static class GameSocial
{
	private static UIController m_UI;
	private static GameSocialSignIn m_SignInHandler;

	/// <summary>
	/// Keys are the ids callers pass to ReportProgress, and each maps to the id sent to Play Games.
	/// A new achievement needs an entry here, since a missing key throws KeyNotFoundException in
	/// ReportProgress.
	/// </summary>
	static Dictionary<string, string> m_Apple2AndroidAchievementDict;
	private static string m_AndroidLeaderboardId;

	static GameSocial()
	{
		m_Apple2AndroidAchievementDict = new Dictionary<string, string>();

		m_Apple2AndroidAchievementDict.Add("mult_1", "ACHIEVEMENT_ID_MULT_1");
		m_Apple2AndroidAchievementDict.Add("mult_2", "ACHIEVEMENT_ID_MULT_2");
		m_Apple2AndroidAchievementDict.Add("mult_3", "ACHIEVEMENT_ID_MULT_3");
		m_Apple2AndroidAchievementDict.Add("level_1", "ACHIEVEMENT_ID_LEVEL_1");
		m_Apple2AndroidAchievementDict.Add("level_2", "ACHIEVEMENT_ID_LEVEL_2");
		m_Apple2AndroidAchievementDict.Add("level_3", "ACHIEVEMENT_ID_LEVEL_3");
		m_Apple2AndroidAchievementDict.Add("level_4", "ACHIEVEMENT_ID_LEVEL_4");
		m_Apple2AndroidAchievementDict.Add("level_5", "ACHIEVEMENT_ID_LEVEL_5");
		m_Apple2AndroidAchievementDict.Add("level_6", "ACHIEVEMENT_ID_LEVEL_6");
		m_Apple2AndroidAchievementDict.Add("level_7", "ACHIEVEMENT_ID_LEVEL_7");
		m_Apple2AndroidAchievementDict.Add("level_8", "ACHIEVEMENT_ID_LEVEL_8");
		m_Apple2AndroidAchievementDict.Add("level_9", "ACHIEVEMENT_ID_LEVEL_9");
		m_Apple2AndroidAchievementDict.Add("level_10", "ACHIEVEMENT_ID_LEVEL_10");

		m_AndroidLeaderboardId = "LEADERBOARD_ID";
	}

	/// <summary>
	/// Needs scene objects named UI and GameSocialSignInObject; when one is absent, Globals.Find
	/// falls back to NullObject and the component lookup runs on that object instead. Each call
	/// attaches the result handlers again, so after a second Init every result is logged twice.
	/// </summary>
	public static void Init()
	{
		m_UI = Globals.Find("UI").GetComponent<UIController>();
		m_SignInHandler = Globals.Find("GameSocialSignInObject").GetComponent<GameSocialSignIn>();

		InitAndroid();

		m_SignInHandler.SignIn();
	}

	/// <summary>
	/// Buttons are hidden on every pause but shown on resume only if sign-in is still active, so a
	/// session lost while paused leaves them hidden.
	/// </summary>
	public static void OnGamePause(bool pause)
	{
		if(pause)
		{
			Debug.Log("GPGLOG: game pausing, disabling game center buttons");
			m_UI.ShowGameCenterButtons = false;
		}
		else if(m_SignInHandler.IsSignedIn() == true)
		{
			Debug.Log("GPGLOG: game unpausing, signed in, re-enabled game center buttons");
			m_UI.ShowGameCenterButtons = true;
		}
		else
		{
			Debug.Log("GPGLOG: game unpausing, not signed in");
		}
	}

	private static void InitStandalone()
	{
		m_UI.ShowGameCenterButtons = false;
	}

	private static void InitIPhone()
	{
		GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
	}

	private static void InitAndroid()
	{
		PlayGameServices.setWelcomeBackToastSettings( GPGToastPlacement.bottom, 15 );
		PlayGameServices.setAchievementToastSettings( GPGToastPlacement.bottom, 15 );

		GPGManager.unlockAchievementSucceededEvent += OnUnlockAchievementAndroidSuccess;
		GPGManager.unlockAchievementFailedEvent += OnUnlockAchievementAndroidFailure;

		GPGManager.submitScoreSucceededEvent += OnSubmitScoreAndroidSuccess;
		GPGManager.submitScoreFailedEvent += OnSubmitScoreAndroidFailure;
	}

	public static void ShowLeaderboardsUI()
	{
		PlayGameServices.showLeaderboard(m_AndroidLeaderboardId, GPGLeaderboardTimeScope.AllTime);
	}

	public static void ShowAchievementsUI()
	{
		PlayGameServices.showAchievements();
	}

	/// <summary>
	/// Does nothing when signed out. When signed in, the analytics event is logged before the table
	/// lookup, so an unknown id still records the event and then throws.
	/// </summary>
	public static void ReportProgress(string achievementId)
	{
		if(m_SignInHandler.IsSignedIn() == true)
		{
			FlurryHelper.LogEvent("achievement", "id", achievementId, false);

			PlayGameServices.unlockAchievement(m_Apple2AndroidAchievementDict[achievementId], true);
		}
	}

	private static void OnUnlockAchievementAndroidSuccess(string id, bool result)
	{
		Debug.Log("GPGLOG: Achievement: " + id + " Unlocked=" + result);
	}

	private static void OnUnlockAchievementAndroidFailure(string id, string err)
	{
		Debug.Log("GPGLOG: Achievement: " + id + " Unlock error=" + err);
	}

	/// <summary>
	/// Scores go to the single leaderboard id set in the static constructor; a score reported while
	/// signed out is dropped, not queued.
	/// </summary>
	public static void ReportScore(int score)
	{
		if(m_SignInHandler.IsSignedIn() == true)
		{
			PlayGameServices.submitScore(m_AndroidLeaderboardId, score);
		}
	}

	private static void OnSubmitScoreAndroidSuccess(string leaderboardId, Dictionary<string,object> extraData) {
		Utils.logObject(extraData);
	}

	private static void OnSubmitScoreAndroidFailure(string leaderboardId, string err) {
		Debug.Log("GPGLOG: Submit score failed: leaderboardId=" + leaderboardId + " error=" + err);
	}
}

/// <summary>
/// Controls sign-in and the visibility of the UI object. The UI is switched off while the progress
/// dialog shows. It comes back on through Update, once a callback has set m_WantUIActive and no
/// dialog is marked active, or through the alert's dismiss handler.
/// </summary>
public class GameSocialSignIn : MonoBehaviour
{
	private UIController m_UI;
	private GameObject m_UIObject;

	private bool m_ProgressDialogActive;
	private bool m_WantUIActive;

	// Use this for initialization
	void Awake() {
		m_UIObject = Globals.Find("UI");
		m_UI = m_UIObject.GetComponent<UIController>();

		m_WantUIActive = false;
	}

	void Start ()
	{
		GPGManager.authenticationSucceededEvent += OnAuthenticateAndroidSuccess;
		GPGManager.authenticationFailedEvent += OnAuthenticateAndroidFailure;
	}
	
	// Update is called once per frame
	void Update () {
		// Reactivation is deferred to this point so it happens once per request, and never while
		// the sign-in progress dialog is still marked active.
		if(m_WantUIActive == true && m_ProgressDialogActive == false)
		{
			m_WantUIActive = false;
			m_UIObject.SetActive(true);
		}
	}

	public void SignIn()
	{
		// In the editor no sign-in starts, so the UI object is never hidden and the buttons keep
		// their previous state.
		if(Application.isEditor == false)
			StartCoroutine(SignInRoutine());
	}

	public bool IsSignedIn()
	{
		return PlayGameServices.isSignedIn();
	}

	void OnAuthenticateAndroidSuccess(string msg) {
		m_UI.ShowGameCenterButtons = true;
		
		Debug.Log("GPGLOG: OnAuthenticateAndroidSuccess: " + msg);
		m_WantUIActive = true;

		FlurryHelper.LogEvent("system_message", "type", "signin_success", false);
	}

	void OnAuthenticateAndroidFailure(string msg) {
		m_UI.ShowGameCenterButtons = false;
		Debug.Log("GPGLOG: OnAuthenticateAndroidFailure: " + msg);

		// A message containing Unknown skips the alert and only schedules the UI to return through
		// Update. Any other failure shows an alert and restores the UI when that alert is
		// dismissed.
		if(msg.Contains("Unknown") == false)
		{
			Native.Alert("Not Signed In", "Leaderboards and achievements will be disabled", OnAuthenticateFailureDialogDismiss);
			FlurryHelper.LogEvent("system_message", "type", "signin_failure", false);
		}
		else
		{
			m_WantUIActive = true;
		}
	}

	void OnAuthenticateFailureDialogDismiss()
	{
		m_UIObject.SetActive(true);
	}

	IEnumerator SignInRoutine()
	{
		m_UIObject.SetActive(false);
		EtceteraAndroid.showProgressDialog( string.Empty, "Signing in..." );
		m_ProgressDialogActive = true;
		yield return new WaitForSeconds(0.75f);
		EtceteraAndroid.hideProgressDialog();
		m_ProgressDialogActive = false;
		PlayGameServices.authenticate();

		yield return null;
	}
}
