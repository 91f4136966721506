/*
 * Runs the game's top-level state machine: Awake wires up scene objects by name, Update advances
 * the current State each frame, and public callbacks from other components (start pressed, ztatiq
 * spawned, captured or missed, plate passed, player collision) change score and state. A run goes
 * from AttractMode through StartGame's two-second speed ramp to Tutorial on first play or to
 * GameRunning, then to LevelEnding while a coroutine finishes the level and calls StartLevel
 * again. After level 9 it goes to GameComplete; a collision instead leads through GameEnding to
 * SetGameOverState. Globals speed, BPM and collision values are written here for other components,
 * and m_Timer means something different in each state.
 */
using UnityEngine;
using System.Collections;

public class GameController : MonoBehaviour {
	
	/// <summary>
	/// Timers are in seconds; kGAME_BPM is also used as a speed increase in StartGame and
	/// StartNextLevel.
	/// </summary>
	const float kSTART_GAME_TIMER = 2f;
    const float kEND_GAME_TIMER = 1.6f;      
	const float kGAME_SPEED = 30;
	const float kGAME_BPM = 90f;
    const float kSTART_GAME_SPEED = 100;
    const float kATTRACT_SPEED = 10;
	const float kATTRACT_BPM = 25f;
	const float kSTATIC_TIMER = 4f;
	/// <summary>
	/// Index of the last level; finishing it runs GameComplete instead of StartNextLevel, and it is
	/// also the achievement slot behind level_10.
	/// </summary>
	const int kEND_LEVEL = 9;
	
	/// <summary>
	/// Order matters: OnLevelFinished compares states with &lt;, so every state before GameEnding
	/// counts as still playing.
	/// </summary>
	enum State
	{
		AttractMode = 0,
        StartGame,
		StartLevel,
		Tutorial,
        GameRunning,
        LevelEnding,
        GameEnding,
        GameOver
    }
	
    // Game Objects
	GameObject m_Player = null;
    PlayerTransform	m_PlayerTransform = null;

    // Control State
    State m_State = State.AttractMode;

    // Input
    InputController m_Input = null;

    // Sequence Gen
    SequenceManager m_SequenceManager = null;

    // UI
    UIController m_UI = null;
	AudioSource m_UIAudio = null;
	AudioSource m_UIAudioXFade = null;
	AudioSource m_DefaultUIAudio = null;
	
    // Game Audio
	AudioSource m_CurrentGameAudio = null;
	AudioSource m_GameCompleteAudio = null;
	AudioSource m_CaptureZtatiqAudio = null;
	AudioSource m_PowerUpAudio = null;
	AudioSource m_PowerDownAudio = null;
	AudioSource m_PassPlateAudio = null;
    AudioSource m_GameOverEffect = null;
	
	// Materials
	Materials m_Materials = null;
	
	// Plates
	PlateManager m_PlateManager = null;
	
	// Prefs
	Prefs m_Prefs = null;

	// Rate This App
	RateThisApp m_RateThisApp = null;

	// Game State
	int m_Score = 0;
	float m_GameTime = 0f;
	/// <summary>
	/// Points added per frame before the multiplier; SetFrameRate doubles it at 30 Hz so the score
	/// per second is 600 times the multiplier at either rate.
	/// </summary>
	int m_TickScore = 0;
	/// <summary>
	/// Stays 0 until a game or the tutorial sets it to 1, so UpdateScore adds nothing before then.
	/// </summary>
	int m_ScoreMultiplier = 0;
	bool m_NewHighScoreSet = false;
	/// <summary>
	/// Counts down from kSTATIC_TIMER while running; when it crosses zero RequestStatic is set
	/// once, and it stays negative until OnSpawnZtatiq or StartLevel rearms it.
	/// </summary>
	float m_ZtatiqTimer = 0f;
	/// <summary>
	/// Captures toward the next multiplier step, 0 to 2; the third capture wraps it back to 0.
	/// </summary>
	int m_ZtatiqCounter = 0;
	int m_Level = 0;
	float m_LevelTime = 0f;
	/// <summary>
	/// Time.time when the level began; StartNextLevel and GameComplete measure their end times from
	/// it.
	/// </summary>
	float m_LevelStartTime = 0f;
	/// <summary>
	/// Level the current run began on; 0 means a fresh game, which alone earns level achievements
	/// and the full completion bonus.
	/// </summary>
	int m_StartLevel = 0;
	/// <summary>
	/// Counts down in StartGame and GameEnding, and up in GameRunning toward m_LevelTime.
	/// </summary>
	float m_Timer = 0f;
	
	bool m_30Hz = false;
	bool m_30HzDevice = false;
	/// <summary>
	/// Set by GameComplete while a completion message coroutine runs; that coroutine clears it so
	/// GameComplete can continue.
	/// </summary>
	bool m_Busy = false;
	
	public int Score { get { return m_Score; } }
	public float GameTime { get { return m_GameTime; } }

    /// <summary>
    /// True when the screen width is below the UI component's SD threshold; the UI object is looked
    /// up again on every call.
    /// </summary>
    public bool IsLowResDevice
    {
        get
        {
            return (Screen.width < GameObject.Find("UI").GetComponent<UI>().maxWidthOrHeightForSD);
        }
    }

	/// <summary>
	/// Resets the frame-rate flags; Start may set m_30Hz again from prefs before SetFrameRate
	/// applies it.
	/// </summary>
	void InitQualitySettings() 
	{
		PlayerTransform.GuideThickness = 15.0f;
		PlayerTransform.PlayerLaserThickness = 15.0f;

		m_30Hz = false;
		m_30HzDevice = false;
	}

    /// <summary>
    /// Every named object must exist in the scene with the component asked for, or the chained
    /// GetComponent throws and later methods meet null references.
    /// </summary>
    void Awake()
    {
		// sorting fixed
        Camera mainCamera = GameObject.Find("MainCamera").GetComponent<Camera>();
        mainCamera.transparencySortMode = TransparencySortMode.Orthographic;
		InitQualitySettings();
		
		// all mobile devices are 3:2, our tablet aspect ratio is wider than 3:2.
		// so adjust the FOV of the camera to get a constant horizontal FOV.
		float desiredFOV = mainCamera.fieldOfView;
		// Example: a 4:3 screen gives aspect 1.333, and a 60 degree FOV becomes 60 * 1.5 / 1.333 =
		// 67.5; screens at 1.5 or wider keep the scene's FOV.
		float aspect = (float)Screen.width / Screen.height;
		if(aspect < 1.5f)
		{
			// changing FOV compensates for real change in aspect ratio, highly skewing the
			// scene geometry, so we need to compensate for that by flooring it at 1.5
			float estFOV = (desiredFOV * 1.5f) / (aspect);
			
			print(string.Format("FOV correction: was {0}, changing to {1}", desiredFOV, estFOV));
			mainCamera.fieldOfView = estFOV;
		}
		
		// Attract mode values; collisions stay off until the tutorial or a game turns them on.
		Globals.MusicBPM = kATTRACT_BPM;
		Globals.GlobalGameSpeed = kATTRACT_SPEED;
		Globals.DisableCollisions = true;

        GameObject obj = GameObject.Find("InputControllerObject");
        m_Input = obj.GetComponent<InputController>();
		
		obj = GameObject.Find("SequenceManagerObject");
		m_SequenceManager = obj.GetComponent<SequenceManager>();

        obj = GameObject.Find("UI");
        m_UI = obj.GetComponent<UIController>();

        obj = GameObject.Find("UIAudio");
        m_DefaultUIAudio = obj.GetComponent<AudioSource>();

        obj = GameObject.Find("StartGameXFade");
        m_UIAudioXFade = obj.GetComponent<AudioSource>();
		
        obj = GameObject.Find("GameCompleteAudio");
        m_GameCompleteAudio = obj.GetComponent<AudioSource>();
		
		// The game over effect is the AudioSource on this controller's own object.
		m_GameOverEffect = gameObject.GetComponent<AudioSource>();
		
		obj = GameObject.Find("MaterialManagerObject");
		m_Materials = obj.GetComponent<Materials>();
		
		obj = GameObject.Find("PlateManagerObject");
		m_PlateManager = obj.GetComponent<PlateManager>();
		
		obj = GameObject.Find("PrefsObject");
		m_Prefs = obj.GetComponent<Prefs>();
		
		obj = GameObject.Find("Capture_Ztatiq");
		m_CaptureZtatiqAudio = obj.GetComponent<AudioSource>();
		
		obj = GameObject.Find("Pass_Plate");
		m_PassPlateAudio = obj.GetComponent<AudioSource>();
		
		obj = GameObject.Find("Power_Up");
		m_PowerUpAudio = obj.GetComponent<AudioSource>();
		
		obj = GameObject.Find("Power_Down");
		m_PowerDownAudio = obj.GetComponent<AudioSource>();

		obj = GameObject.Find("RateThisAppObject");
		m_RateThisApp = obj.GetComponent<RateThisApp>();

		// The player is hidden until a game or the tutorial starts.
		CreatePlayer();

        m_State = State.AttractMode;

		FlurryHelper.StartSession();
    }

	/// <summary>
	/// Frame target and tick score change together so scoring per second does not depend on frame
	/// rate: 10 points * 60 frames or 20 points * 30 frames, both 600 per second.
	/// </summary>
	void SetFrameRate()
	{
		if(m_30Hz)
		{
			m_TickScore = 20;
			Application.targetFrameRate = 30;
			QualitySettings.vSyncCount = 2;
		}
		else
		{
			m_TickScore = 10;
			Application.targetFrameRate = 60;
			QualitySettings.vSyncCount = 1;
		}
	}
	
	/// <summary>
	/// Also stores the switch in prefs, so Start applies 30 Hz on later launches as well.
	/// </summary>
	void Force30Hz()
	{
		// be persustave
		m_30Hz = true;
		SetFrameRate();
        m_Prefs.Force30Hz = true;
	}
	
    /// <summary>
    /// Runs after every Awake, so the references found there are ready.
    /// </summary>
    void Start()
    {
		m_Materials.SetPalette(m_UI.Palette);
		m_UIAudio = m_DefaultUIAudio;
		m_UIAudio.Play();
		m_UIAudio.volume = 1f;

		GameSocial.Init();
		
		// A device marked 30 Hz in an earlier session keeps it; otherwise m_30Hz is still false
		// from InitQualitySettings.
		m_30Hz |= m_Prefs.Force30Hz;
		Debug.Log("30hz set in prefs; forcing frame rate");
		SetFrameRate();

		SetAttractLevel();

        // Check whether the gyro can be enabled.
		// This might not work on android desire hd (it seems slow to turn on).
		if (Input.gyro.enabled == false)
		{
			GameObject.Find("UICamera").GetComponent<Camera>().enabled = false;
			EtceteraAndroidManager.alertButtonClickedEvent += OnAlertButtonPressed;
			EtceteraAndroid.showAlert("Input Error!",
				"No gyroscope sensor was detected.\nZtatiq is not compatible with your device.", 
				"Quit");
			FlurryHelper.LogEvent("system_message", "type", "input_error");
		}
		else
		{
			m_RateThisApp.ShowIfRequired();
		}
    }
	
	/// <summary>
	/// Any alert button quits the application; the message text is ignored.
	/// </summary>
	void OnAlertButtonPressed(string message)
	{
		Application.Quit(); 
	}
	
	/// <summary>
	/// Loads the attract or game-complete sequence into both managers, which are kept on the same
	/// level, then clears the existing plates.
	/// </summary>
	void SetAttractLevel(bool gameComplete = false)
	{
		if(gameComplete)
		{
			m_SequenceManager.SetLevel(SequenceManager.kGAME_COMPLETE);
			m_PlateManager.SetLevel(SequenceManager.kGAME_COMPLETE);
		}
		else
		{
			m_SequenceManager.SetLevel(SequenceManager.kATTRACT_LEVEL);
			m_PlateManager.SetLevel(SequenceManager.kATTRACT_LEVEL);
		}
		
		m_PlateManager.RemovePlates(-1f, true);
	}
	
	void Update() 
	{
        float deltaTime = Time.deltaTime;
		float factor;

        switch (m_State)
        {
			
			case State.AttractMode:
			break;
			
			
            // Over kSTART_GAME_TIMER seconds factor goes from 0 to 1 and speed rises from 10 to
            // 100; after 1 second, factor 0.5 gives 10 + 45 = 55.
            case State.StartGame:
                m_Timer -= deltaTime;
				factor = 1.0f - (m_Timer / kSTART_GAME_TIMER);
                Globals.GlobalGameSpeed = kATTRACT_SPEED + (factor * kGAME_BPM);
                if (m_Timer < 0)
                {
					// First play goes through the tutorial, which calls SetGameRunningState itself
					// when finished.
					if(m_Prefs.HasPlayedTutorial)
						SetGameRunningState();
					else
						SetTutorialState();
                }
            break;
			
			
			case State.Tutorial:
			break;

            // When m_Timer passes m_LevelTime the level is handed to OnLevelFinished, and State
            // moves to LevelEnding so this check does not fire again.
            case State.GameRunning:
				UpdateScore();
				
				if(m_ZtatiqTimer > 0f)
				{
					m_ZtatiqTimer -= deltaTime;
					if(m_ZtatiqTimer < 0f)
					{
						m_PlateManager.RequestStatic = true;
					}						
				}
				
				
				m_Timer += deltaTime;
				if(m_Timer > m_LevelTime)
				{
					OnLevelFinished();
					m_State = State.LevelEnding;
				}
            break;

			// Score keeps counting while the level end coroutine runs.
			case State.LevelEnding:
				UpdateScore();
			break;

            case State.GameEnding:
                // kGAME_SPEED -> 0
				m_Timer -= deltaTime;
				// m_Timer starts at 1.6, so factor starts at (1.6 - 1.12) / 1.6 = 0.3 and speed at
				// 9; speed reaches 0 after 0.48 s and the remaining 1.12 s pass at zero before
				// SetGameOverState.
				factor = (m_Timer - 1.12f) / kEND_GAME_TIMER;
                if (factor < 0) factor = 0f;
                Globals.GlobalGameSpeed = kGAME_SPEED * factor;
				
                if (m_Timer < 0f)
                {
                    SetGameOverState();
                }
            break;
			
			case State.GameOver:
			break;
        }
    }

	/// <summary>
	/// Called once per frame, so the score grows with frames played; m_GameTime collects play time
	/// for UpdateOverallStats.
	/// </summary>
	void UpdateScore()
	{
		m_Score += (m_TickScore * m_ScoreMultiplier);
		m_GameTime += Time.deltaTime;
		m_UI.Score = m_Score;
		// The new high score notice shows once per game and only when a previous high score
		// exists.
		if(!m_NewHighScoreSet && m_Prefs.HighScore > 0 && m_Score > m_Prefs.HighScore)
		{
			m_NewHighScoreSet = true;
			m_UI.ShowNewHighScore();
		}
	}
	
	/// <summary>
	/// cont keeps m_Level so the run resumes at the level where the last game ended; otherwise it
	/// starts at level 0. The level itself begins when the StartGame timer in Update runs out.
	/// </summary>
	public void OnStartGamePressed(bool cont) 
	{
        m_State = State.StartGame;
        m_Timer = kSTART_GAME_TIMER;

		// stop spinning player
		StopCoroutine("RotatePlayer");
		m_Player.transform.localEulerAngles = Vector3.zero;
		
		// Flashing and the music crossfade are skipped on first play; SetTutorialState shows the
		// player steadily instead.
		if(m_Prefs.HasPlayedTutorial)
			StartCoroutine("FlashPlayer");
			
		m_UI.ShowGameOver = false;
		m_UI.ShowGameComplete = false;
		
		m_UI.Buttons = UIController.ButtonMode.Game;
		m_UI.Restart = UIController.RestartMode.None;
		
		m_Input.EnablePlayerControls = true;
		m_PlateManager.RespawnPlates = false;
		
		m_PlateManager.RemovePlates(3f, true);
		
		if(!cont)
		{
			m_Level = 0;
		}
		
		// A nonzero start level blocks level achievements and the completion bonus for this run.
		m_StartLevel = m_Level;
		FlurryHelper.LogEvent("game_session", "start_level", m_StartLevel.ToString());
		
		if(m_Prefs.HasPlayedTutorial)
		{
			m_UIAudioXFade.Play();
			m_UIAudioXFade.volume = 0.0f;
			StartCoroutine("UIAudioXFade");
		}
		
		SetScreenSleep(false);
	}
	
	/// <summary>
	/// Only acts before GameEnding, so a level end after a collision is ignored; which finishing
	/// coroutine runs depends on whether this was level kEND_LEVEL.
	/// </summary>
	public void OnLevelFinished()
	{
		if (m_State < State.GameEnding)
		{
			m_SequenceManager.EndLevel();
			m_PlateManager.RespawnPlates = false;
			
			m_PlateManager.RemovePlates(2f, true);
			
			if(m_Level == kEND_LEVEL)
			{
				StartCoroutine(GameComplete());
			}	
			else
			{
				StartCoroutine(StartNextLevel());
			}
		}
	}
	
	/// <summary>
	/// Rearms the countdown that sets RequestStatic in Update.
	/// </summary>
	public void OnSpawnZtatiq()
	{
		m_ZtatiqTimer = kSTATIC_TIMER;
	}
	
	/// <summary>
	/// Every third capture raises the multiplier by one, and the first two only flash the UI.
	/// Example: at multiplier 1 the third capture makes it 2, which reports mult_1 outside the
	/// tutorial when TrySetAchievementState returns true.
	/// </summary>
	public void OnCaptureZtatiq()
	{
		m_ZtatiqCounter++;
		
		if(m_ZtatiqCounter == 1)
		{
			m_UI.FlashMultiplierSlow();
			m_CaptureZtatiqAudio.Play();
		}
		else if(m_ZtatiqCounter == 2)
		{
			m_UI.FlashMultiplierFast();
			m_CaptureZtatiqAudio.Play();
		}
		else if(m_ZtatiqCounter == 3)
		{
			m_ZtatiqCounter = 0;
			m_ScoreMultiplier++;
			m_UI.Multiplier = m_ScoreMultiplier;
			m_PowerUpAudio.Play();
			
			if(m_ScoreMultiplier == 2 && !IsTutorial())
			{
                if (m_Prefs.TrySetAchievementState(Prefs.AchievementType.Multiplier, 0))
                    GameSocial.ReportProgress ("mult_1");
			}
			else if(m_ScoreMultiplier == 5)
			{
                if (m_Prefs.TrySetAchievementState(Prefs.AchievementType.Multiplier, 1))
	                GameSocial.ReportProgress ("mult_2");
			}
			else if(m_ScoreMultiplier == 10)
			{
                if (m_Prefs.TrySetAchievementState(Prefs.AchievementType.Multiplier, 2))
	                GameSocial.ReportProgress ("mult_3");
			}
		}
		
		// play score animation
		m_PlayerTransform.PlayZtatiqAnimation();
	}
	
	/// <summary>
	/// Outside the tutorial, a miss drops any built-up multiplier or partial capture count back to
	/// multiplier 1; with nothing to lose it does nothing and no sound plays.
	/// </summary>
	public void OnMissZtatiq()
	{
		if(m_ScoreMultiplier > 1 || m_ZtatiqCounter > 0)
		{
			if(!IsTutorial())
			{
				m_ScoreMultiplier = 1;
				m_ZtatiqCounter = 0;
				m_UI.Multiplier = m_ScoreMultiplier;
				m_PowerDownAudio.Play();
			}
		}
	}
	
	public void OnPassPlate()
	{
		if(!IsTutorial())
			m_PassPlateAudio.Play();
	}

    /// <summary>
    /// Collisions are ignored during the tutorial. Otherwise m_Timer is set for GameEnding, whose
    /// Update branch slows the game and then calls SetGameOverState.
    /// </summary>
    public void OnPlayerCollision(GameObject go)
    {
        if (!IsTutorial())
        {
            // Kill player
            m_Player.GetComponent<PlayerTransform>().SetOverrideZObject(go);

            // Disable controls
            m_Input.EnablePlayerControls = false;
            m_PlayerTransform.EnableGuide = false;

            // Flash player
            m_Timer = kEND_GAME_TIMER;
            // Also stops level-ending coroutines, so a level cannot advance after death;
            // FlashPlayer is restarted by name so SetGameOverState can stop it.
            StopAllCoroutines();
            StartCoroutine("FlashPlayer");

            m_CurrentGameAudio.Stop();
            // Cleared so StartLevel does not stop it again.
            m_CurrentGameAudio = null;
            m_GameOverEffect.Play();

            Globals.DisableCollisions = true;
            m_State = State.GameEnding;

            // Remove color
			m_Materials.BlendToPalette("blackout", kEND_GAME_TIMER);
        }
    }
    /// <summary>
    /// Runs after OnLevelFinished: waits until the plates are behind the player, keeps speeding up
    /// until desc.Length * 4 beats have passed since m_LevelStartTime, records the level
    /// achievement, then starts the next level.
    /// </summary>
    IEnumerator StartNextLevel()
    {
		// kill animated plates
		while(m_PlateManager.AllPlatesBehindPlayer() == false)
		{
			yield return new WaitForSeconds(Time.deltaTime);
		}
		
		// Disable guide
		m_PlayerTransform.EnableGuide = false;
		
		// keep player rocketing
		SequenceDesc desc = m_SequenceManager.Descriptors[m_Level];
		// m_LevelTime stopped 4 beats short of this; if SecondsPerBeat gave 0.5 and Length were
		// 16, GameRunning would end after 30 s and this loop would run until 32 s.
		float endTime = (desc.Length * 4f) * Globals.SecondsPerBeat() + m_LevelStartTime;
		while(Time.time < endTime)
		{
			Globals.GlobalGameSpeed += kGAME_BPM * Time.deltaTime;
			yield return new WaitForSeconds(Time.deltaTime);
		}
		
		// On finished, update remaining trophies
		if (m_StartLevel == 0) { // Not loaded
            string achievementId = "level_" + (m_Level + 1).ToString ();
            if (m_Prefs.TrySetAchievementState(Prefs.AchievementType.Level, m_Level))
                GameSocial.ReportProgress(achievementId);
		}

		m_Level++;
        StartLevel();
    }
	
	/// <summary>
	/// Handles finishing level kEND_LEVEL: the end plate is spawned and approached, the player is
	/// shown hitting it, a completion sequence plays, then score and stats are saved much as in
	/// SetGameOverState.
	/// </summary>
	IEnumerator GameComplete()
	{
		// kill animated plates
		while(m_PlateManager.AllPlatesBehindPlayer() == false)
		{
			yield return new WaitForSeconds(Time.deltaTime);
		}
		
		// Disable guide
		m_PlayerTransform.EnableGuide = false;
		
		// Spawn a tunnel end plate
		GameObject end;
		// Retries each frame until PlateManager returns a plate.
		while((end = m_PlateManager.SpawnGameCompletePlate()) == null)
		{
			yield return new WaitForSeconds(Time.deltaTime);
		}
		
		// keep player rocketing
		SequenceDesc desc = m_SequenceManager.Descriptors[m_Level];
		// Allows 8 beats beyond the level length for the approach and the whiteout.
		float endTime = ((desc.Length * 4f) + 8f) * Globals.SecondsPerBeat() + m_LevelStartTime;
	
		while(end.transform.position.z > PlayerTransform.kPLAYER_Z_POS)
		{
			// Slows by 10 per second, floored at 2 so the end plate still reaches the player.
			Globals.GlobalGameSpeed -= kATTRACT_SPEED * Time.deltaTime;
			if(Globals.GlobalGameSpeed < 2f)
				Globals.GlobalGameSpeed = 2f;
			
			yield return new WaitForSeconds(Time.deltaTime);
		}
		
		// State is set directly rather than through SetGameOverState, so the game over UI and rate
		// prompt are not shown.
		m_State = State.GameOver;
		m_Input.EnablePlayerControls = false;
		
		m_PlayerTransform.SetOverrideZObject(end);
		m_PlayerTransform.StartDeathAnimation();
		Globals.GlobalGameSpeed = kATTRACT_SPEED;
		Globals.MusicBPM = kATTRACT_BPM;
		m_Materials.BlendToPalette("whiteout", 0.5f);
		
		// Holds the whiteout until endTime.
		yield return new WaitForSeconds(endTime - Time.time);

		m_PlayerTransform.SetOverrideZObject(null);
		m_PlayerTransform.Visible = false;
		m_PlayerTransform.StopDeathAnimation();
		
		SetAttractLevel(true);
		m_PlateManager.AllowAnimatedPlates = true; //this starts the child plates coroutines in plate mgr
		m_PlateManager.RespawnPlates = true;
		m_PlateManager.SpawnAllPlates(0f);
		Globals.DisableCollisions = true;
		
		yield return new WaitForSeconds(0.5f);
		m_UIAudio = m_GameCompleteAudio;
		m_UIAudio.Play();
		m_UIAudio.volume = 1f;
		m_Materials.BlendToPalette("melisma", 3f);
		
		// The message coroutine started next clears m_Busy, ending the wait loop below.
		m_Busy = true;
		
		// Only a run from level 0 gets the full message and the 10,000,000 bonus, which is added
		// before the high score check.
		if(m_StartLevel == 0)
		{
			StartCoroutine(GameCompleteAnim());
		}
		else
		{
			StartCoroutine(FinalLevelCompleteAnim());
		}
		
		while(m_Busy)
		{
			yield return new WaitForEndOfFrame();
		}
		
		m_PlateManager.AllowAnimatedPlates = false;
		m_Materials.BlendToPalette(m_UI.Palette, 1.5f);
		
		// Process score, do scoreboard update
		if(m_Score > m_Prefs.HighScore)
		{
			m_Prefs.HighScore = m_Score;
		}
        GameSocial.ReportScore(m_Score);
		
		m_Prefs.HasCompletedGame = true;
		
		UpdateOverallStats();
		
		m_UI.ShowGameUI = false;
		m_UI.ShowGameComplete = true;
		m_UI.Buttons = UIController.ButtonMode.GameOver;
		m_UI.Restart = UIController.RestartMode.PlayAgain;

		SetScreenSleep(true);
		
		m_CurrentGameAudio.Stop();
		m_CurrentGameAudio = null;

		// Ensure normal game mode doesn't achieve this
		if (m_StartLevel == 0 && m_Prefs.TrySetAchievementState(Prefs.AchievementType.Level, kEND_LEVEL)) 
			GameSocial.ReportProgress("level_10");
			
		FlurryHelper.EndTimedEvent("game_session");
	}
	
	/// <summary>
	/// Keeps the screen awake during play; after play it returns to the system timeout after a
	/// delay, and stopping the pending coroutine first keeps the screen on when a new game starts.
	/// </summary>
	void SetScreenSleep(bool sleep)
	{
		const string coroutineName = "SetSleepTimeoutSystemSetting";
		
		if(sleep)
			StartCoroutine(coroutineName);
		else
		{
			StopCoroutine(coroutineName);
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}
	}
	
	IEnumerator SetSleepTimeoutSystemSetting()
	{
		// Waits kATTRACT_SPEED, which is 10, seconds before handing the timeout back to the
		// system.
		yield return new WaitForSeconds(kATTRACT_SPEED);
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}
	
	IEnumerator BlendToPalette(string palette, float delay)
	{
		yield return new WaitForSeconds(delay);
		m_Materials.BlendToPalette(palette, 0.75f);
	}
	
	/// <summary>
	/// Toggles visibility every 0.2 s until stopped by name in SetGameRunningState,
	/// SetTutorialState or SetGameOverState, or by StopAllCoroutines.
	/// </summary>
	IEnumerator FlashPlayer()
	{
		while(true) // this is correctly stopped
		{
            HidePlayer();
            yield return new WaitForSeconds(0.2f);
            ShowPlayer();
            yield return new WaitForSeconds(0.2f);
		}
	}
	
	/// <summary>
	/// Turns the player by 2 degrees each pass, wrapping below 0: 0, 358, 356 and so on.
	/// </summary>
	IEnumerator RotatePlayer()
	{
		float angle = 0f;
		Vector3 rot = Vector3.zero;
		while(true)
		{
			rot.z = angle;
			m_Player.transform.localEulerAngles = rot; 
			
			angle -= 2f;
			if(angle < 0f)
			{
				angle += 360f;
			}
			
			yield return new WaitForSeconds(Time.deltaTime);
		}
	}
	
	/// <summary>
	/// Raises the start music and lowers the UI music by 0.1 a step, so the crossfade takes about
	/// ten frames.
	/// </summary>
	IEnumerator UIAudioXFade()
	{
		float factor = 0f;
		
		while(factor < 1.0f)
		{
			m_UIAudio.volume = 1f - factor;
			m_UIAudioXFade.volume = factor;
			
			factor += 0.1f;
			yield return new WaitForSeconds(Time.deltaTime);
		}
		
		m_UIAudio.Stop();
		m_UIAudioXFade.volume = 1f;
		yield return null;
	}
	
	/// <summary>
	/// Scripted first-play sequence: the speed saved in speed is restored after each freeze,
	/// collisions turn on only near the end, and the last steps measure the frame rate and may
	/// force 30 Hz before SetGameRunningState.
	/// </summary>
	IEnumerator Tutorial()
	{
		m_Materials.BlendToPalette("defender", 0.75f);
		FPSCounter fpsCounter = m_UI.gameObject.GetComponent<FPSCounter>();

		m_Input.EnablePlayerControls = false;
		ShowPlayer();
		m_Player.transform.position = new Vector3(0, 0, -PlayerTransform.kPLAYER_Z_POS);

            m_UI.ShowUIMessage("Welcome", 2.5f);
            yield return new WaitForSeconds(3f);
            m_UI.ShowUIMessage("This is you", 2.5f);
            m_Input.EnablePlayerControls = true;
            m_Player.transform.position = new Vector3(0, 0, PlayerTransform.kPLAYER_Z_POS);
            yield return new WaitForSeconds(3f);

        m_Input.EnablePlayerControls = true;
        m_PlayerTransform.EnableGuide = false;

		m_UI.StartTutorialTiltAnimation();
        float speed = Globals.GlobalGameSpeed;
        m_UI.ShowUIMessage("Tilt device to move", 5f);
        yield return new WaitForSeconds(5.5f);
        // Movement stays frozen until the player taps to recenter tilt; RotFixed is polled every
        // 0.25 s.
        Globals.GlobalGameSpeed = 0;

        m_Input.RotFixHack();
        m_UI.ShowUIMessage("Tap the screen at any time to&reset tilt center", 2.5f);
        yield return new WaitForSeconds(3f);

        while (!m_Input.RotFixed()) yield return new WaitForSeconds (0.25f);

        Globals.GlobalGameSpeed = speed;
        m_UI.ShowUIMessage("You can set tilt sensitivity&in settings screen", 3.5f);
		m_UI.StartTutorialFlashSettings();
        yield return new WaitForSeconds(4f);
        m_UI.ShowUIMessage("Don't hit anything", 4.5f);
        // AutoPlay stays on until the tutorial ends.
        Globals.AutoPlay = true;
        yield return new WaitForSeconds(5f);

	    // The measurement spans about 9.75 s: 0.75 s, eight 0.5 s blinks while frozen, then 5 s.
	    fpsCounter.BeginFPSMeasurement();

        m_UI.ShowUIMessage("Use the guide lines to&help you aim", 4.5f);
		m_PlayerTransform.EnableGuide = true;
        yield return new WaitForSeconds(0.75f);

		// freeze as they read
		Globals.GlobalGameSpeed = 0;
		
		// blink the lines
		for(int i=0; i<8; i++)
		{
			m_PlayerTransform.EnableGuide = false;
			yield return new WaitForSeconds(0.25f);
			m_PlayerTransform.EnableGuide = true;
			yield return new WaitForSeconds(0.25f);
		}

		// turn off guide; however the player velocity lines remain.
		
        // show multiplier
        m_UI.ShowUIMessage("Capture ztatiq to increase&score multiplier", 4.5f);
		m_UI.ShowMultiplier = true;
		m_PlayerTransform.EnableGuide = false;
        Globals.DisableCollisions = false;
		Globals.GlobalGameSpeed = speed;
        yield return new WaitForSeconds(5f);
		
        // Reset state

		// test the framerate over the last few seconds once again
		float averageFPS = fpsCounter.EndFPSMeasurement();
		
		Debug.Log("Average FPS = " + averageFPS);
		
		// log data to flurry
		string fpsRange = "60";
		// Example: 45 FPS falls in 40-50 and, being below 49.5, switches the device to 30 Hz for
		// this and later sessions.
		if (averageFPS < 20f) fpsRange = "Less than 20";
		else if (averageFPS < 29.5f) fpsRange = "20-30";
		else if (averageFPS < 39.5f) fpsRange = "30-40";
		else if (averageFPS < 49.5f) fpsRange = "40-50";
		else if (averageFPS < 59.5f) fpsRange = "50-60";
		
		FlurryHelper.LogEvent("perf_report", "fps", fpsRange, "device", SystemInfo.deviceModel);
		
		if(averageFPS < 49.5f)
		{
			// if FPS is low on a 60hz device, switch to 30hz
			Force30Hz();
		}
		
		HidePlayer();
		yield return new WaitForSeconds(1.5f);
        m_Materials.BlendToPalette("blackout", 1.5f);
        yield return new WaitForSeconds(1.5f);
		m_Materials.BlendToPalette("defender", 0.25f);
		
		m_Prefs.HasPlayedTutorial = true;
        Globals.AutoPlay = false;
        SetGameRunningState();
        yield return null;
	}
	
	/// <summary>
	/// Shown when the last level is reached by continuing; clearing m_Busy lets GameComplete
	/// proceed.
	/// </summary>
	IEnumerator FinalLevelCompleteAnim()
	{
		yield return new WaitForSeconds(2f);
		m_UI.ShowUIMessage("You're pretty good!", 2.5f);
		yield return new WaitForSeconds(3f);
		m_UI.ShowUIMessage("But are you good enough...", 2.5f);
		yield return new WaitForSeconds(3f);
		m_UI.ShowUIMessage("To complete all ten levels&in one game...?", 3.5f);
		yield return new WaitForSeconds(4f);
		
		m_Busy = false;
		yield return null;
	}
	
	/// <summary>
	/// Adds the 10,000,000 completion bonus and shows it before clearing m_Busy.
	/// </summary>
	IEnumerator GameCompleteAnim()
	{
		yield return new WaitForSeconds(2f);
        m_UI.ShowUIMessage("10 PRINT\"YOU ARE AWESOME\"", 2.5f);
        yield return new WaitForSeconds(3f);
        m_UI.ShowUIMessage("20 GOTO 10", 2.5f);
        yield return new WaitForSeconds(3f);
        m_UI.ShowUIMessage("Bonus: 10,000,000 points!", 3.5f);
		m_Score += 10000000;
		m_UI.Score = m_Score;
        yield return new WaitForSeconds(4f);
		
		m_Busy = false;
		yield return null;
	}

	/// <summary>
	/// Applies a level's descriptor to globals, music, both managers and the palette, then enters
	/// GameRunning with m_Timer at 0 counting toward m_LevelTime.
	/// </summary>
	void StartLevel()
	{
		SequenceDesc desc = m_SequenceManager.Descriptors[m_Level];
		
		Globals.MusicBPM = desc.BPM;
		Globals.GlobalGameSpeed = desc.Speed;
		PlayerTransform.GuideMaxZBeats = desc.GuideMaxZBeats;
		PlayerTransform.GuideFadeZBeats = desc.GuideFadeZBeats;
		Materials.TransAlpha = desc.TransAlpha;
		
		if(m_CurrentGameAudio != null)
			m_CurrentGameAudio.Stop();
		
		m_CurrentGameAudio = desc.Music;
		m_CurrentGameAudio.Play();
			
		m_SequenceManager.SetLevel(m_Level);
		m_PlateManager.SetLevel(m_Level);
		
		// Ends 4 beats early; StartNextLevel covers the last 4.
		m_LevelTime = ((desc.Length * 4f) - 4f) * Globals.SecondsPerBeat();
		
		m_LevelStartTime = Time.time;
		
		m_PlateManager.RespawnPlates = true;
		m_PlateManager.RequestStatic = false;

		// Levels 2, 5 and 8 pass 4 to SpawnAllPlates instead of 3.
		if(m_Level == 2 || m_Level == 5 || m_Level == 8) // special spawn for gates / x / insane levels
		{
			m_PlateManager.SpawnAllPlates(4f);
		}
		else
		{
			m_PlateManager.SpawnAllPlates(3f);
		}

        m_UI.ShowLevelMessage(desc.Message, 2f);

		m_PlayerTransform.EnableGuide = true;
		m_PlayerTransform.PulseTimer = 0f;
		
		m_ZtatiqTimer = kSTATIC_TIMER;
		m_Timer = 0f;
		
		m_Materials.BlendToPalette(desc.Palette, 0.75f);
		
		m_State = State.GameRunning;
	}
	
	/// <summary>
	/// Starts a fresh game after StartGame or the tutorial, resetting score, play time and
	/// multiplier so tutorial points are not kept.
	/// </summary>
	public void SetGameRunningState()
	{
		StopCoroutine("FlashPlayer");
		ShowPlayer();
		m_PlayerTransform.EnableGuide = true;
		m_UI.ShowGameUI = true;
		m_Input.EnablePlayerControls = true;

		Globals.DisableCollisions = false;
		m_UIAudio.Stop();
		m_UIAudioXFade.Stop();
		m_GameCompleteAudio.Stop();
		
		m_Score = 0;
		m_GameTime = 0.0f;
		m_ScoreMultiplier = 1;
		m_ZtatiqCounter = 0;
		m_UI.Multiplier = m_ScoreMultiplier;
		m_NewHighScoreSet = false;

        StartLevel();
	}
	
	
	/// <summary>
	/// Sets up the tutorial sequence like StartLevel but with fixed guide lengths and no music; the
	/// Tutorial coroutine, started by name, drives the rest.
	/// </summary>
	void SetTutorialState()
	{
		StopCoroutine("FlashPlayer");
		ShowPlayer();
		m_GameCompleteAudio.Stop();
		
		SequenceDesc desc = m_SequenceManager.Descriptors[SequenceManager.kTUTORIAL_LEVEL];
		
		Globals.MusicBPM = desc.BPM;
		Globals.GlobalGameSpeed = desc.Speed;
		PlayerTransform.GuideMaxZBeats = 2f;
		PlayerTransform.GuideFadeZBeats = 2f;
		
		m_SequenceManager.SetLevel(SequenceManager.kTUTORIAL_LEVEL);
		m_PlateManager.SetLevel(SequenceManager.kTUTORIAL_LEVEL);
		
		m_LevelTime = ((desc.Length * 4f) - 4f) * Globals.SecondsPerBeat();
		
		m_LevelStartTime = Time.time;
		
		m_PlateManager.AllowAnimatedPlates = true;
		m_PlateManager.RespawnPlates = true;
		m_PlateManager.RequestStatic = false;
		m_PlateManager.SpawnAllPlates(2f);
		
		m_PlayerTransform.EnableGuide = true;
		
		m_ZtatiqTimer = kSTATIC_TIMER;
		m_Timer = 0f;
		
		m_ScoreMultiplier = 1;
		m_UI.Multiplier = m_ScoreMultiplier;
		m_UI.ShowMultiplier = false;
		
		StartCoroutine("Tutorial");
		m_State = State.Tutorial;
	}
	
	public bool IsGameEnding()
	{
		return m_State == State.GameEnding;
	}
	
	public bool IsGameOver()
	{
		return m_State == State.GameOver;
	}
	public bool IsTutorial()
	{
		return m_State == State.Tutorial;
	}
	
	/// <summary>
	/// Reached from Update once GameEnding's timer runs out: returns to attract speed and sequence,
	/// saves the high score and stats, and offers Continue only when the game ended past level 0.
	/// </summary>
	public void SetGameOverState()
	{
        m_State = State.GameOver;
        m_GameOverEffect.Stop();
        StopCoroutine("FlashPlayer");

        Globals.GlobalGameSpeed = kATTRACT_SPEED;
        Globals.MusicBPM = kATTRACT_BPM;

        m_Player.GetComponent<PlayerTransform>().SetOverrideZObject(null);

        HidePlayer();
        SetAttractLevel();
		m_Materials.BlendToPalette(m_UI.Palette, 1.5f);
		
		// Process score, do scoreboard update
		if (m_Score > m_Prefs.HighScore)
        {
            m_Prefs.HighScore = m_Score;
        }
        GameSocial.ReportScore(m_Score);

		UpdateOverallStats();

		m_RateThisApp.TryScheduleRateApp();

        m_UI.ShowGameOver = true;
		m_UI.ShowGameUI = false;
        m_UI.Buttons = UIController.ButtonMode.GameOver;

        if (m_Level > 0)
        {
            m_UI.Restart = UIController.RestartMode.RetryOrContinue;
        }
        else
        {
            m_UI.Restart = UIController.RestartMode.Retry;
        }
		
		m_UIAudio.Play();
		m_UIAudio.volume = 1.0f;
		
		SetScreenSleep(true);
		
		FlurryHelper.EndTimedEvent("game_session");
	}
	
	/// <summary>
	/// Called once per finished game. The progress report fires every 200 games: with the next
	/// report at 200, the 200th game logs and moves it to 400.
	/// </summary>
	void UpdateOverallStats()
	{
		m_Prefs.GamesPlayed++;
		m_Prefs.TimePlayed += m_GameTime;
		
		if(m_Level > m_Prefs.HighestLevelReached)
		{
			m_Prefs.HighestLevelReached = m_Level;
			
			FlurryHelper.LogEvent("highest_level", "level", m_Level.ToString());
		}
		
		if(m_Prefs.GamesPlayed >= m_Prefs.NextHighestLevelReachedReport)
		{
			m_Prefs.NextHighestLevelReachedReport += 200;
			
			FlurryHelper.LogEvent("progress_report", 
								  "games_played", m_Prefs.GamesPlayed.ToString(),
								  "highest_level", m_Prefs.HighestLevelReached.ToString());
		}
	}

    void HidePlayer()
    {
        m_PlayerTransform.Visible = false;
    }

    void ShowPlayer()
    {
        m_PlayerTransform.Visible = true;
    }

    /// <summary>
    /// Must run before any ShowPlayer or HidePlayer call, since both use m_PlayerTransform.
    /// </summary>
    void CreatePlayer()
    {
        m_Player = GameObject.Find("Player");
        m_PlayerTransform = m_Player.GetComponent<PlayerTransform>();
        m_PlayerTransform.CreatePlayer();
        HidePlayer();
    }
	
	void OnApplicationQuit()
	{
		FlurryHelper.EndSession();
	}
	
	/// <summary>
	/// Ends the analytics session when paused and starts a new one on resume.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if(pause)
			FlurryHelper.EndSession();
		else
			FlurryHelper.StartSession();
	
		GameSocial.OnGamePause(pause);
	}
}
