// Prefs.cs

using UnityEngine;

using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Security.Cryptography;
using MiniJSON;

/// <summary>
/// Holds the player's saved settings and progress in fields, loads them once from one PlayerPrefs
/// string under "data", and writes them back from Update. That string is base64 of
/// SimpleAES-encrypted UTF-16 JSON whose values are all strings. Setters only raise
/// m_SaveRequested, so many changes in one frame cost a single save.
/// </summary>
public class Prefs : MonoBehaviour {
	/// <summary>
	/// Keys of the saved JSON object, read in LoadPrefs and written in SavePrefs; renaming one
	/// makes older saves load that field's default.
	/// </summary>
	private const string SCORE_KEY					= "score";
	private const string GAMES_KEY					= "games";
	private const string TIME_KEY					= "time";
	private const string SENS_KEY					= "sensitivity";
	private const string MULT_ACH_KEY				= "mult_ach";
	private const string LEVEL_ACH_KEY				= "level_ach";
	private const string TUTORIAL_KEY				= "tutorial";
	private const string GAME_COMPLETE_KEY			= "game_complete";
	private const string INSTALL_VERSION_KEY		= "install_version";
	private const string CURRENT_VERSION_KEY		= "current_version";
	private const string RATE_APP_KEY				= "rate_app";
	private const string USER_RATED_VERSION_KEY		= "user_rated";
	private const string NUM_LAUNCHES_KEY			= "num_launches";
	private const string CONTINUE_KEY				= "continue";
	private const string CONTINUE_PROMPT_KEY		= "continue_prompt";
	private const string HLR_KEY					= "hlr";
	private const string HLR_REPORT_KEY				= "hlr_report";
	private const string FORCE_30_KEY				= "force_30";
	
	private int m_HighScore;
	private float m_TimePlayed;
	private int m_GamesPlayed;
	private float m_InputSensitivity;
	private string m_MultiplierAchievements;		// each character represents an achievement: '-' = complete
	/// <summary>
	/// Same scheme as the multiplier string: ten letters 'a' to 'j' by default, and index n is
	/// complete once it holds '-'.
	/// </summary>
	private string m_LevelAchievements;
	private bool m_PlayedTutorial;
	private bool m_GameCompleted;
	private string m_InstallVersion;
	private string m_CurrentVersion;
	private bool m_RateAppOnLaunch;
	private string m_UserRatedVersion;
	private int m_NumAppLaunches;
	private bool m_AllowContinue;
	private bool m_SeenContinueLockPrompt;
	private int m_HLR;								// highest level reached
	private int m_NextHLRReport;					// next time we should report HLR
	private bool m_Force30Hz;
	/// <summary>
	/// Built in Awake before LoadPrefs, which needs it to decrypt; SavePrefs uses the same instance
	/// to encrypt.
	/// </summary>
	private SimpleAES		m_AES;
	/// <summary>
	/// Raised by setters, SetDefaults and LoadPrefs; cleared by Update right after SavePrefs, so
	/// repeated changes within a frame are written once.
	/// </summary>
	private bool			m_SaveRequested = false;
	
	public enum AchievementType {
		Multiplier,
		Level,
	}
	
	void Awake() {
		m_AES = new SimpleAES();
		LoadPrefs();
	}
	
	public int HighScore {
		get { return m_HighScore; }
		set { m_HighScore = value; m_SaveRequested = true; }
	}
	
	public float TimePlayed {
		get { return m_TimePlayed; }
		set { m_TimePlayed = value; m_SaveRequested = true; }
	}
	
	public int GamesPlayed {
		get { return m_GamesPlayed; }
		set { m_GamesPlayed = value; m_SaveRequested = true; }
	}
	
	public float Sensitivity {
		get { return m_InputSensitivity; }
		set { m_InputSensitivity = value; m_SaveRequested = true; }
	}
	
	/// <summary>
	/// Flags a save only when the value changes, whereas most other setters flag one on every
	/// assignment, even of an equal value.
	/// </summary>
	public bool HasPlayedTutorial {
		get { return m_PlayedTutorial; }
		set { if (value != m_PlayedTutorial) { m_PlayedTutorial = value; m_SaveRequested = true; } }
	}
	
	public bool HasCompletedGame {
		get { return m_GameCompleted; }
		set { if (value != m_GameCompleted) { m_GameCompleted = value; m_SaveRequested = true; } }
	}

	public bool ShouldRateApp {
		get { return m_RateAppOnLaunch; }
		set { m_RateAppOnLaunch = value; m_SaveRequested = true; }
	}
	
	public string UserRatedVersion {
		get { return m_UserRatedVersion; }
		set { m_UserRatedVersion = value; m_SaveRequested = true; }
	}
	
	/// <summary>
	/// Read-only; LoadPrefs adds one per launch of the same version and resets it to zero when the
	/// saved version differs from Bundle.Version.
	/// </summary>
	public int NumAppLaunches {
		get { return m_NumAppLaunches; }
	}
	
	
	/// <summary>
	/// True when the character at this index is '-'; the index must lie within the level string,
	/// ten characters for the defaults.
	/// </summary>
	public bool GetLevelAchievementState(int level) {
		if (m_LevelAchievements[level] == '-') return true;
		return false;
	}
	
	/// <summary>
	/// Completes an achievement by replacing letter 'a'+level with '-'. Each letter appears once,
	/// at its own index, in the default strings, so only that slot changes: level 2 turns
	/// "abcdefghij" into "ab-defghij". Returns true and requests a save only when the slot was not
	/// already '-'; a repeat call returns false.
	/// </summary>
	public bool TrySetAchievementState(AchievementType type, int level) {
		string achChars = "abcdefghij";
		bool set = false;
		
		if (type == AchievementType.Multiplier) {
			if (m_MultiplierAchievements[level] != '-') {
				m_MultiplierAchievements = m_MultiplierAchievements.Replace(achChars[level], '-');
				set = true;
			}
		} else if (type == AchievementType.Level) {
			if (m_LevelAchievements[level] != '-') {
				m_LevelAchievements = m_LevelAchievements.Replace(achChars[level], '-');
				set = true;
			}
		}
		
		if (set) m_SaveRequested = true;
		return set;
	}
	
	
	public bool AllowContinue {
		get { return m_AllowContinue; }
		set { m_AllowContinue = value; m_SaveRequested = true; }
	}
	
	public bool SeenContinueLockPrompt {
		get { return m_SeenContinueLockPrompt; }
		set { m_SeenContinueLockPrompt = value; m_SaveRequested = true; }
	}
	
	public int HighestLevelReached {
		get { return m_HLR; }
		set { m_HLR = value; m_SaveRequested = true; }
	}
	
	public int NextHighestLevelReachedReport {
		get { return m_NextHLRReport; }
		set { m_NextHLRReport = value; m_SaveRequested = true; }
	}
	
	public bool Force30Hz {
		get { return m_Force30Hz; }
		set { m_Force30Hz = value; m_SaveRequested = true; }
	}
	
	/// <summary>
	/// Used on first launch and whenever the save cannot be read. The install version becomes the
	/// running Bundle.Version, and "user_install" is logged with a genuine flag taken as true where
	/// the platform offers no genuine check.
	/// </summary>
	private void SetDefaults() {
		m_HighScore = 0;
		m_GamesPlayed = 0;
		m_TimePlayed = 0.0f;
		m_InputSensitivity = 0.5f;
		m_MultiplierAchievements = "abc";
		m_LevelAchievements = "abcdefghij";
		m_PlayedTutorial = false;
		m_GameCompleted = false;
		m_InstallVersion = Bundle.Version;
		m_RateAppOnLaunch = false;
		m_UserRatedVersion = string.Empty;
		m_NumAppLaunches = 0;
		m_AllowContinue = false;
		m_SeenContinueLockPrompt = false;
		m_HLR = 0;
		m_NextHLRReport = 200;
		m_Force30Hz = false;
		
		// log install event
		bool isGenuine = true;
		if (Application.genuineCheckAvailable) {
			isGenuine = Application.genuine;
		}
		FlurryHelper.LogEvent("user_install", "version", m_InstallVersion, "genuine", isGenuine.ToString(), false);
		
		// request a save since PlayerPrefs.Save() is not guaranteed for all platforms
		// by requesting a save here the actual save will happen on the first Update() - by then all is fine..
		m_SaveRequested = true;
	}
	
	/// <summary>
	/// Falls back to SetDefaults when nothing is stored, when base64 decoding or decryption fails,
	/// or when the text is not a JSON object. Otherwise each field gets its default and is then
	/// overwritten if its key is present, so a save lacking newer keys still loads.
	/// </summary>
	private void LoadPrefs() {
		string b64 = PlayerPrefs.GetString("data");
		// try and decrypt it and load if possible...
		if (b64 == string.Empty) {
			Debug.Log("Prefs: no data found, setting default");
			SetDefaults();
		} else {
			// decode base64 to bytes, then decrypt bytes to json string; a save that is not base64
			// leaves decData null like one that will not decrypt
			byte[] decData = null;
			try {
				byte[] encData = System.Convert.FromBase64String(b64);
				// Decrypt catches its own exceptions and returns null, so only the base64
				// FormatException needs catching here.
				decData = m_AES.Decrypt(encData);
			} catch (System.FormatException) {
			}
				
			if (decData == null) {
				Debug.Log("Prefs: decryption error, no data returned");
				SetDefaults();
			} else {
				string json = Encoding.Unicode.GetString(decData);
				// The as cast yields null when the JSON is not an object, which sends control to
				// the defaults branch.
				var dict = Json.Deserialize(json) as Dictionary<string, System.Object>;
					
				if (dict != null) {
					object value;
					
					m_HighScore = 0;
					if (dict.TryGetValue(SCORE_KEY, out value))
						m_HighScore = int.Parse((string)value);
					
					m_TimePlayed = 0.0f;
					if (dict.TryGetValue(TIME_KEY, out value))
						m_TimePlayed = float.Parse((string)value, CultureInfo.InvariantCulture);
					
					m_GamesPlayed = 0;
					if (dict.TryGetValue(GAMES_KEY, out value))
						m_GamesPlayed = int.Parse((string)value);
					
					m_InputSensitivity = 0.5f;
					if (dict.TryGetValue(SENS_KEY, out value))
						m_InputSensitivity = float.Parse((string)value, CultureInfo.InvariantCulture);
					
					m_MultiplierAchievements = "abc";
					if (dict.TryGetValue(MULT_ACH_KEY, out value))
						m_MultiplierAchievements = (string)value;
					
					m_LevelAchievements = "abcdefghij";
					if (dict.TryGetValue(LEVEL_ACH_KEY, out value))
						m_LevelAchievements = (string)value;
						
					m_PlayedTutorial = false;
					if (dict.TryGetValue(TUTORIAL_KEY, out value))
						m_PlayedTutorial = bool.Parse((string)value);
						
					m_GameCompleted = false;
					if (dict.TryGetValue(GAME_COMPLETE_KEY, out value))
						m_GameCompleted = bool.Parse((string)value);
						
					// Unlike SetDefaults, a save without this key gets "1.0" rather than the
					// running version.
					if (dict.TryGetValue(INSTALL_VERSION_KEY, out value)) {
						m_InstallVersion = (string)value;
						Debug.Log("Install version = " + m_InstallVersion);
					} else {
						Debug.Log("No install version found in save, defaulting to 1.0");
						m_InstallVersion = "1.0";
					}
					
					m_RateAppOnLaunch = false;
					if (dict.TryGetValue(RATE_APP_KEY, out value))
						m_RateAppOnLaunch = bool.Parse((string)value);
						
					m_UserRatedVersion = string.Empty;
					if (dict.TryGetValue(USER_RATED_VERSION_KEY, out value))
						m_UserRatedVersion = (string)value;
						
					m_NumAppLaunches = 0;
					if (dict.TryGetValue(NUM_LAUNCHES_KEY, out value))
						m_NumAppLaunches = int.Parse((string)value);
						
					// The version that wrote this save; it is only compared below and not kept,
					// because SavePrefs always writes the running Bundle.Version.
					string currVersion = "1.0";
					if (dict.TryGetValue(CURRENT_VERSION_KEY, out value))
						currVersion = (string)value;
						
					m_AllowContinue = false;
					if (dict.TryGetValue(CONTINUE_KEY, out value))
						m_AllowContinue = bool.Parse((string)value);
						
					m_SeenContinueLockPrompt = false;
					if (dict.TryGetValue(CONTINUE_PROMPT_KEY, out value))
						m_SeenContinueLockPrompt = bool.Parse((string)value);
						
					m_HLR = 0;
					if (dict.TryGetValue(HLR_KEY, out value))
						m_HLR = int.Parse((string)value);
						
					m_NextHLRReport = 200;
					if (dict.TryGetValue(HLR_REPORT_KEY, out value))
						m_NextHLRReport = int.Parse((string)value);
						
					m_Force30Hz = false;
					if (dict.TryGetValue(FORCE_30_KEY, out value))
						m_Force30Hz = bool.Parse((string)value);
						
					// Example: a same-version save holding 4 launches loads as 5; after an update
					// it loads as 0. The requested save persists the new count and version.
					if (currVersion != Bundle.Version) {
						// reset app launches so we can demo rate app dialog every version
						m_NumAppLaunches = 0;
					} else {
						// count our app launches
						m_NumAppLaunches += 1;
					}
					m_SaveRequested = true;
				} else {
					Debug.Log("Prefs: unable to deserialise dict, setting defaults");
					SetDefaults();
				}
			}
		}
	}
	
	/// <summary>
	/// Every field is written with ToString and read back with int, float or bool Parse, floats in the
	/// invariant culture so a save reads the same under any locale; any new field must round-trip the
	/// same way.
	/// </summary>
	private void SavePrefs() {
		// build json string first
		Dictionary<string, string> dict = new Dictionary<string, string>();
		dict.Add(SCORE_KEY, m_HighScore.ToString());
		dict.Add(TIME_KEY, m_TimePlayed.ToString(CultureInfo.InvariantCulture));
		dict.Add(GAMES_KEY, m_GamesPlayed.ToString());
		dict.Add(SENS_KEY, m_InputSensitivity.ToString(CultureInfo.InvariantCulture));
		dict.Add(MULT_ACH_KEY, m_MultiplierAchievements);
		dict.Add(LEVEL_ACH_KEY, m_LevelAchievements);
		dict.Add(TUTORIAL_KEY, m_PlayedTutorial.ToString());
		dict.Add(GAME_COMPLETE_KEY, m_GameCompleted.ToString());
		dict.Add(INSTALL_VERSION_KEY, m_InstallVersion);
		// The running version rather than a field, which lets the next LoadPrefs detect an app
		// update.
		dict.Add(CURRENT_VERSION_KEY, Bundle.Version);
		dict.Add(RATE_APP_KEY, m_RateAppOnLaunch.ToString());
		dict.Add(USER_RATED_VERSION_KEY, m_UserRatedVersion);
		dict.Add(NUM_LAUNCHES_KEY, m_NumAppLaunches.ToString());
		dict.Add(CONTINUE_KEY, m_AllowContinue.ToString());
		dict.Add(CONTINUE_PROMPT_KEY, m_SeenContinueLockPrompt.ToString());
		dict.Add(HLR_KEY, m_HLR.ToString());
		dict.Add(HLR_REPORT_KEY, m_NextHLRReport.ToString());
		dict.Add(FORCE_30_KEY, m_Force30Hz.ToString());
		string json = MiniJSON.Json.Serialize(dict);
		
		// encrypt it and convert to base64
		byte[] rawData = Encoding.Unicode.GetBytes(json);
		// LoadPrefs undoes these steps in reverse order: base64, decrypt, UTF-16, JSON.
		byte[] encData = m_AES.Encrypt(rawData);
		string b64 = System.Convert.ToBase64String(encData);
		
		// save as player prefs
		PlayerPrefs.SetString("data", b64);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// The only caller of SavePrefs; a change made after this Update within a frame is written on
	/// the next frame.
	/// </summary>
	void Update() {
		if(m_SaveRequested == true) {
			SavePrefs();
			m_SaveRequested = false;
		}
	}
}
