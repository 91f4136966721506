using UnityEngine;

/// <summary>
/// Shows the rate-app dialog once per scheduling and records the player's answer against the
/// running build.
/// </summary>
public class RateThisApp : MonoBehaviour {
	private Prefs m_Prefs;
	private GameObject m_UI;
	
	/// <summary>
	/// Looks up Prefs and the UI by object name; this must run before Update, which uses m_Prefs.
	/// The flag is cleared right after showing, so the dialog appears only once per scheduling.
	/// </summary>
	public void ShowIfRequired() {
		
		// assume singleton objects in the loading screen
			
		// find prefs
		m_Prefs = GameObject.Find("PrefsObject").GetComponent<Prefs>();
		
		// find ui
		m_UI = GameObject.Find("UIToolkit");
	
		if (m_Prefs.ShouldRateApp) {
			// register a dialog with Native class
			int dlgId = 123456789;
			string title = "Love Ztatiq?";
			string msg = "Please rate us in the App Store!";
			string btnYes = "Rate now";
			string btnNo = "No, thanks";
				
			Native.ShowRateAppDialog(dlgId, title, msg, btnYes, btnNo);
			
			// show this gameobject
			gameObject.SetActive(true);
			
			// blur the game background
			BlurGameBackground(true);
			
			// reset pref so we don't nag!
			m_Prefs.ShouldRateApp = false;
		} else {
			gameObject.SetActive(false);
		}
	}
	
	private void BlurGameBackground(bool b) {
		// disable ui toolkit game object..
		m_UI.SetActive(!b);
	}
	
	void Update() {
		// check the state of the dialog
		// -1 means declined, 1 accepted, 0 still open. Either answer stores the running version,
		// which stops TryScheduleRateApp for the rest of this version.
		int rateResult = Native.GetRateAppDialogResult();
		
		if (rateResult == -1) {
			BlurGameBackground(false);
			gameObject.SetActive(false);
			
			m_Prefs.UserRatedVersion = Bundle.Version;
			
			FlurryHelper.LogEvent("rate_app_dialog", "result", "no", false);
			
		} else if (rateResult == 0) {
			// no state yet..
		} else if (rateResult == 1) {
			Native.ShowRateAppPage();
			
			BlurGameBackground(false);
			gameObject.SetActive(false);
			
			m_Prefs.UserRatedVersion = Bundle.Version;
			
			FlurryHelper.LogEvent("rate_app_dialog", "result", "yes", false);
		}
	}
	
	/// <summary>
	/// Schedules the prompt for the next ShowIfRequired only after the level 0 achievement, at
	/// least 30 games and 5 launches in this version, and only if this version has not been
	/// answered.
	/// </summary>
	public void TryScheduleRateApp() {
		if (m_Prefs.GetLevelAchievementState(0) && m_Prefs.GamesPlayed >= 30 &&
			m_Prefs.NumAppLaunches >= 5 && m_Prefs.UserRatedVersion != Bundle.Version) {
			m_Prefs.ShouldRateApp = true;
		}
	}
}
