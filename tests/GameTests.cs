/*
 * End-to-end tests drive the game through Play. Play.Start begins a run and returns a save folder
 * that a later Play.Start(dir) resumes, and Play.Do runs waits, taps and tilts and returns the
 * screen as text. Until polls that text 0.01 s at a time, and the lambdas record what they see in
 * captured variables for the assertions that follow. Plates are identified by comparing their
 * shared mesh with template objects named after the files in Resources/Plates. Expected colours
 * are parsed from Resources/Palettes.txt, and results are read from shared statics such as
 * Globals, PlayGameServices and FlurryHelper.Events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class GameTests
{
	internal static GameController Game => Play.Get<GameController>("GameControllerObject");
	internal static Prefs Prefs => Play.Get<Prefs>("PrefsObject");
	internal static UIController Ui => Play.Get<UIController>("UI");
	internal static bool Playing(string audio) => Play.Get<AudioSource>(audio).isPlaying;
	static string Res(string path) => Path.Combine(AppContext.BaseDirectory, "Resources", path);

	/// <summary>Runs frame by frame until f(screen) holds (true) or the seconds are up (false).</summary>
	internal static bool Until(float seconds, Func<string, bool> f)
	{
		// Each pass advances 0.01 s, so a 2 s limit allows about 200 screens. The loop stops at
		// the first screen for which f gives true.
		float end = Time.time + seconds;
		while (Time.time < end)
			if (f(Play.Do("wait 0.01"))) return true;
		return false;
	}

	/// <summary>Starts on a save whose tutorial is played.</summary>
	internal static string Tutored()
	{
		// The flag is set on a first run's save. The run is then restarted on the same folder,
		// which is returned for tests that restart again.
		string dir = Play.Start();
		Prefs.HasPlayedTutorial = true;
		Play.Do("wait 0.1");
		return Play.Start(dir);
	}

	internal static void StartLevel1(bool auto)
	{
		Play.Do("wait 1", "tap PLAY");
		// Autoplay is set after the tap, so the level title must then appear within 3 s.
		Globals.AutoPlay = auto;
		Assert.True(Until(3, s => s.Contains("\"Level 1 / Warm Up\"")));
	}

	/// <summary>Autoplays through level 1, then steers into a plate of level 2; returns the game-over screen.</summary>
	internal static string GameOverInLevel2()
	{
		Globals.AutoPlay = true;
		// Autoplay gets through level 1 in about 17.5 s. It is turned off before the tilt so that
		// the tilt alone steers.
		Assert.True(Until(25, s => s.Contains("\"Level 2 / Up and Down\"")));
		Globals.AutoPlay = false;
		Play.Do("tilt 40 0");
		string screen = null;
		// The assignment inside the lambda keeps the last screen checked, which is the one showing
		// GAME  OVER.
		Assert.True(Until(10, s => (screen = s).Contains("GAME  OVER")));
		return screen;
	}

	static string Tutorial()
	{
		// The tap after 15 s resumes the tutorial from its pause. The whole log is returned so the
		// caller can read the FPS report.
		Play.Do("wait 1", "tap PLAY", "wait 15", "tap");
		Assert.True(Until(30, s => s.Contains("\"Level 1 / Warm Up\"")));
		return Play.Log.ToString();
	}

	/// <summary>
	/// These names are also the names of the template plate objects that Kind looks up.
	/// </summary>
	static readonly string[] PlateFiles = Directory.GetFiles(Res("Plates")).Select(Path.GetFileNameWithoutExtension).ToArray();

	static string Kind(GameObject plate)
	{
		Mesh m = plate.GetComponent<MeshFilter>().sharedMesh;
		// A plate using the same mesh object as the template named "centre" gives "centre". A
		// plate matching no template gives "".
		return PlateFiles.FirstOrDefault(n => GameObject.Find(n).GetComponent<MeshFilter>().sharedMesh == m) ?? "";
	}

	/// <summary>
	/// Only the plates beyond z = 20 are kept, nearest first.
	/// </summary>
	static List<GameObject> Ahead() => Enumerable.Range(0, 10).Select(i => GameObject.Find("Plate" + i))
		.Where(p => p.transform.position.z > 20).OrderBy(p => p.transform.position.z).ToList();

	internal static Color[] Palette(string name)
	{
		// The line whose first word is the name is used, and its remaining words are hex colours.
		// For example, "#ff8000" gives 0xFF8000, which is r = 1, g = 128/255 ≈ 0.502 and b = 0.
		// Entries 0–8 are compared with materials and entries 9 and 10 with UI colours A and B.
		string[] w = File.ReadLines(Res("Palettes.txt")).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
			.First(x => x.Length > 0 && x[0] == name);
		return w.Skip(1).Select(h => Convert.ToInt32(h.TrimStart('#'), 16))
			.Select(v => new Color((v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f)).ToArray();
	}

	/// <summary>
	/// Alpha is ignored. The default tolerance of 0.005 is just above one byte step (1/255 ≈
	/// 0.0039).
	/// </summary>
	internal static bool Near(Color a, Color b, float tol = 0.005f) =>
		Math.Abs(a.r - b.r) < tol && Math.Abs(a.g - b.g) < tol && Math.Abs(a.b - b.b) < tol;

	static void Ordered(List<string> seen, params string[] expected)
	{
		// Each expected line's first index must exist and the indexes must not decrease. For
		// example, seen A, C, B with expected A, B, C gives indexes 0, 2, 1 and fails.
		int[] at = expected.Select(e => seen.IndexOf(e)).ToArray();
		Assert.True(at.All(i => i >= 0) && at.SequenceEqual(at.OrderBy(i => i)),
			"expected in order: " + string.Join(", ", expected) + "\nseen: " + string.Join(", ", seen));
	}

	static void Collect(List<string> seen, string screen)
	{
		// Only quoted texts, "(" icons and "[setting]" are kept, each once, in first-seen order.
		// Plain numbers and multipliers such as "x2" are skipped so that changing scores do not
		// crowd the list.
		foreach (string l in screen.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("\"") || l.StartsWith("(") || l == "[setting]"))
			if (!seen.Contains(l) && !Regex.IsMatch(l, "^\"x?\\d+\"$")) seen.Add(l);
	}

	[Fact]
	public void FirstGame_SpeedRamp_Tutorial_ThenLevel1()
	{
		string dir = Play.Start();
		Play.Do("wait 1", "tap PLAY", "wait 1");
		// Speed ramps up: about 50–60 after 1 s and full speed after 1.95 s. The 100.01 bound
		// leaves room for float rounding.
		Assert.InRange(Globals.GlobalGameSpeed, 50f, 60f);
		Play.Do("wait 0.95");
		Assert.InRange(Globals.GlobalGameSpeed, 95f, 100.01f);

		var seen = new List<string>();
		// The predicate is always false, so this runs the full 20 s just to collect screens.
		Until(20, s => { Collect(seen, s); return false; });
		Ordered(seen, "\"Welcome\"", "\"This is you\"", "\"Tilt device to move\"", "(tilt_left)",
			"\"Tap the screen at any time to / reset tilt center\"");
		// The tutorial ends this part at speed 0, waiting for the tap.
		Assert.Equal(0f, Globals.GlobalGameSpeed);
		Assert.DoesNotContain("\"You can set tilt sensitivity / in settings screen\"", seen);

		Play.Do("tap");
		seen.Clear();
		var guide = GameObject.Find("Vector Guide").GetComponent<MeshRenderer>();
		// Only changes in the guide renderer's state between the guide message and the ztatiq
		// message are counted. Four changes mean two on-off cycles.
		bool autoOnDontHit = false, wasOn = guide.enabled;
		int guideToggles = 0;
		Assert.True(Until(30, s =>
		{
			Collect(seen, s);
			if (s.Contains("\"Don't hit anything\"")) autoOnDontHit = Globals.AutoPlay;
			if (seen.Contains("\"Use the guide lines to / help you aim\"") && !seen.Contains("\"Capture ztatiq to increase / score multiplier\"")
				&& guide.enabled != wasOn) { guideToggles++; wasOn = guide.enabled; }
			return s.Contains("\"Level 1 / Warm Up\"");
		}));
		Ordered(seen, "\"You can set tilt sensitivity / in settings screen\"", "[setting]", "\"Don't hit anything\"",
			"\"Use the guide lines to / help you aim\"", "\"Capture ztatiq to increase / score multiplier\"", "\"Level 1 / Warm Up\"");
		Assert.True(autoOnDontHit);
		Assert.True(guideToggles >= 4, "the guide renderer toggled " + guideToggles + " times during the blink");

		float fps = float.Parse(Regex.Match(Play.Log.ToString(), @"Average FPS = ([\d.]+)").Groups[1].Value);
		Assert.InRange(fps, 59.5f, 60.5f);
		Assert.Contains("perf_report fps=60 device=Stand-in Phone", FlurryHelper.Events);
		Assert.Equal(60, Application.targetFrameRate);
		Assert.False(Prefs.Force30Hz);
		Assert.False(Globals.AutoPlay);
		Assert.True(Playing("Track01"));
		Assert.False(Playing("Pass_Plate"));
		int score = Game.Score;
		// The score is shown as a quoted number on the screen.
		string screen = Play.Do("wait 0.5");
		Assert.Contains("\"" + Game.Score + "\"", screen);
		Assert.True(Game.Score > score);

		// Restarting on the same folder shows that the tutorial flag was saved.
		Play.Start(dir);
		Assert.True(Prefs.HasPlayedTutorial);
	}

	[Fact]
	public void Level_ScorePerFrame_PlatesFromSequence_PassSound_NewHighScore()
	{
		Tutored();
		StartLevel1(false);
		string seq = File.ReadAllText(Res("Sequences/seq_0.txt"));
		List<GameObject> ahead = Ahead();
		Assert.Equal(new[] { "centre", "centre", "centre", "centre" }, ahead.Take(4).Select(Kind));
		Assert.All(ahead.Take(4), p => Assert.Equal(0f, p.transform.position.x));
		// Each kind ahead must begin a line of the sequence file and be followed by ';' or a line
		// end.
		Assert.All(ahead, p => Assert.Matches("(?m)^" + Kind(p) + "[;\r\n]", seq));

		Play.Get<AudioSource>("Pass_Plate").Stop();
		int s0 = Game.Score, f0 = Time.frameCount;
		Play.Do("wait 1");
		// The score gains 10 per frame, so 60 frames add 600.
		Assert.Equal(10 * (Time.frameCount - f0), Game.Score - s0);
		Assert.True(Until(2, s => Playing("Pass_Plate")));

		bool banner = false;
		Play.Do("tilt 40 0");
		// The non-short-circuit '|' evaluates both tests on every screen, and banner stays true
		// once seen. A first game sets a high score without showing the banner.
		Assert.True(Until(10, s => (banner |= s.Contains("New High Score!")) | s.Contains("GAME  OVER")));
		Assert.False(banner);
		int high = Prefs.HighScore;
		Assert.True(high > 0);

		Play.Do("tilt 0 0", "tap RESTART");
		Globals.AutoPlay = true;
		string at = null;
		Assert.True(Until(10, s =>
		{
			// The banner must appear on the very screen where the score first passes the old high,
			// and never before it.
			if (Game.Score > high) { at = s; return true; }
			Assert.DoesNotContain("New High Score!", s);
			return false;
		}));
		Assert.Contains("\"New High Score!\"", at);
		Play.Do("wait 3");
		// After 3 s the banner is gone and does not come back within the next 5 s.
		Assert.False(Until(5, s => s.Contains("New High Score!")));
	}

	[Fact]
	public void Ztatiq_RequestedAfter4s_ThirdCaptureRaisesMultiplier_MissResets()
	{
		Tutored();
		StartLevel1(true);
		float t0 = Time.time;
		Assert.True(Until(6, s => Ahead().Any(p => Kind(p).EndsWith("_ztatiq"))));
		// The first ztatiq plate appears 4–5 s after the level starts.
		Assert.InRange(Time.time - t0, 4f, 5f);
		Play.Get<AudioSource>("Capture_Ztatiq").Stop();
		Assert.True(Until(15, s => Playing("Capture_Ztatiq")));
		Assert.True(Until(40, s => s.Contains("\"x2\"")));
		Assert.Contains("ACHIEVEMENT_ID_MULT_1", PlayGameServices.UnlockedAchievements);

		// the next plate is a ztatiq one with a plain hole too: steer through the plain hole
		float x = 0;
		Assert.True(Until(60, s =>
		{
			GameObject p = Ahead().FirstOrDefault();
			if (p == null || !Kind(p).EndsWith("_ztatiq")) return false;
			TMXLoader tmx = GameObject.Find(Kind(p)).GetComponent<TMXLoader>();
			// The first hole that is not a ztatiq one is used. Its offset plus the plate's world x
			// gives the x to steer to.
			int i = Array.IndexOf(tmx.SafeAreaIsZtatiq, false);
			x = p.transform.position.x + tmx.SafeAreas[i].x;
			return i < tmx.NumSafeAreas;
		}));
		Globals.AutoPlay = false;
		Play.Get<AudioSource>("Power_Down").Stop();
		// Formatting with the invariant culture keeps '.' as the decimal point in the command.
		Play.Do(FormattableString.Invariant($"tilt {x * 2.25f:0.00} 0"));
		Assert.True(Until(5, s => Playing("Power_Down")));
		Assert.Contains("\"x1\"", Play.Do());
	}

	[Fact]
	public void LevelEnd_NextLevelMessagePaletteMusicSpeed_LevelAchievement()
	{
		Tutored();
		StartLevel1(true);
		float t0 = Time.time;
		Assert.True(Until(25, s => s.Contains("\"Level 2 / Up and Down\"")));
		// Under autoplay, level 1 lasts between 17.2 and 17.7 s.
		Assert.InRange(Time.time - t0, 17.2f, 17.7f);
		Assert.True(Playing("Track02"));
		Assert.False(Playing("Track01"));
		Assert.Equal(34f, Globals.GlobalGameSpeed);
		Assert.Contains("ACHIEVEMENT_ID_LEVEL_1", PlayGameServices.UnlockedAchievements);
		Play.Do("wait 0.8");
		// After 0.8 s the UI colours have reached lagoon entries 9 and 10.
		Assert.True(Near(Palette("lagoon")[9], Ui.ColorA) && Near(Palette("lagoon")[10], Ui.ColorB));
	}

	[Fact]
	public void Collision_FlashBlackoutGameOver_StatsSaved_ContinueOfferedPastLevel1()
	{
		string dir = Tutored();
		StartLevel1(false);
		Play.Do("tilt 40 0");
		// The glow is a copy made by Instantiate. Flashes are counted as changes of its active
		// flag.
		GameObject glow = Engine.Objects.First(o => o.name == "CornerGlow(Clone)");
		bool was = glow.activeSelf, black = false;
		int flashes = 0;
		string screen = null;
		Assert.True(Until(10, s =>
		{
			if (glow.activeSelf != was) { flashes++; was = !was; }
			// The looser 0.02 tolerance lets a frame near the blackout colour count.
			black |= Near(Ui.ColorA, Palette("blackout")[9], 0.02f);
			return (screen = s).Contains("\"GAME  OVER\"");
		}));
		Assert.True(flashes >= 4, "flashes " + flashes);
		Assert.True(black);
		int score = Game.Score;
		Assert.True(score > 0);
		foreach (string t in new[] { "Score", score.ToString(), "High", "Games played:", "1", "Total time played:", "RESTART" })
			Assert.Contains("\"" + t + "\"", screen);
		// Total time played is shown as 0:00:01 to 0:00:09.
		Assert.Matches("\"0:00:0[1-9]\"", screen);
		// A game over in level 1 offers no CONTINUE.
		Assert.DoesNotContain("CONTINUE", screen);
		Assert.DoesNotContain("[lock]", screen);
		Assert.Equal(new long[] { score }, PlayGameServices.SubmittedScores);
		float time = Prefs.TimePlayed;

		Play.Do("tilt 0 0", "tap RESTART");
		screen = GameOverInLevel2();
		// A game over in level 2 offers CONTINUE behind a lock, and "2" is the number of games
		// played.
		foreach (string t in new[] { "\"RESTART\"", "\"CONTINUE\"", "[lock]", "\"2\"" })
			Assert.Contains(t, screen);
		int high = Math.Max(score, Game.Score);

		Play.Do("wait 0.1");
		Play.Start(dir);
		Assert.Equal(2, Prefs.GamesPlayed);
		Assert.Equal(high, Prefs.HighScore);
		// Time played must grow by more than level 1's autoplay length of about 17 s.
		Assert.True(Prefs.TimePlayed > time + 17f);
	}

	[Fact]
	public void GameComplete_AfterTenLevels()
	{
		string dir = Tutored();
		StartLevel1(true);
		var seen = new List<string>();
		bool end = false, white = false;
		int bonus = 0, last = 0;
		string screen = null;
		Assert.True(Until(240, s =>
		{
			Collect(seen, s);
			end |= Ahead().Any(p => Kind(p) == "end");
			white |= Near(Ui.ColorA, Color.white) && Near(Ui.ColorB, Color.white);
			// The bonus is seen as a jump of exactly 10,000,000 between two screens and must
			// happen once.
			if (Game.Score - last == 10000000) bonus++;
			last = Game.Score;
			return (screen = s).Contains("\"PLAY AGAIN\"");
		}));
		Assert.True(end, "end plate");
		Assert.True(white, "whiteout");
		Ordered(seen, "\"Level 10 / Final\"", "\"10 PRINT\"YOU ARE AWESOME\"\"", "\"20 GOTO 10\"", "\"Bonus: 10,000,000 points!\"");
		Assert.Equal(1, bonus);
		Assert.Contains("\"" + Game.Score + "\"", screen);
		Assert.DoesNotContain("RESTART", screen);
		Assert.Contains("ACHIEVEMENT_ID_LEVEL_10", PlayGameServices.UnlockedAchievements);
		Play.Do("wait 0.1");
		Play.Start(dir);
		Assert.True(Prefs.HasCompletedGame);
		Assert.True(Prefs.HighScore > 10000000);
	}

	[Fact]
	public void Palettes_ColourPlatesUiAndPlayer_BlendPartWayThenDone()
	{
		Play.Start();
		Play.Do("wait 1");
		Materials m = Play.Get<Materials>("MaterialManagerObject");
		PlayerTransform player = Play.Get<PlayerTransform>("Player");
		UIButton icon = UIObject.All.OfType<UIButton>().First(b => b.Label == "setting.png");
		Action<Color[], float> check = (c, tol) =>
		{
			// Palette entries 0–8 are material colours. Entries 9 and 10 are UI colours A and B,
			// and entry 9 is also the icon's tint.
			for (int i = 0; i < 9; i++) Assert.True(Near(c[i], m.StandardMaterials[i].color, tol), "material " + i);
			Assert.True(Near(c[9], Ui.ColorA, tol) && Near(c[10], Ui.ColorB, tol) && Near(c[9], icon.color, tol));
			Assert.True(Near(c[9], player.ColorA, tol) && Near(c[10], player.ColorB, tol));
		};
		m.SetPalette("lagoon");
		check(Palette("lagoon"), 0.005f);
		Assert.Equal(1f, m.StandardMaterials[0].color.a);
		// Materials 0 and 8 differ in alpha: 0 is opaque and 8 uses TransAlpha, checked to 3
		// decimal places.
		Assert.Equal(Materials.TransAlpha, m.StandardMaterials[8].color.a, 3);

		m.BlendToPalette("ember", 1f);
		Play.Do("wait 0.5");
		Color[] from = Palette("lagoon"), to = Palette("ember");
		// Halfway through a 1 s blend, each colour should sit near the midpoint of lagoon and
		// ember.
		check(from.Zip(to, (a, b) => Color.Lerp(a, b, 0.5f)).ToArray(), 0.02f);
		Play.Do("wait 0.5");
		check(to, 0.005f);
	}

	[Fact]
	public void SlowPhone_FallsBackTo30Hz_SavedForLaterStarts()
	{
		string dir = Play.Start(fps: 40);
		string log = Tutorial();
		float fps = float.Parse(Regex.Match(log, @"Average FPS = ([\d.]+)").Groups[1].Value);
		Assert.True(fps < 49.5f, "fps " + fps);
		Assert.Contains("perf_report fps=40-50 device=Stand-in Phone", FlurryHelper.Events);
		Assert.Equal(30, Application.targetFrameRate);
		Assert.True(Prefs.Force30Hz);

		Play.Do("wait 0.1");
		Play.Start(dir);
		Assert.Equal(30, Application.targetFrameRate);
		StartLevel1(true);
		int s0 = Game.Score, f0 = Time.frameCount;
		Play.Do("wait 1");
		// At 30 Hz the score gains 20 per frame, so 30 × 20 = 600 per second, the same as 60 × 10
		// at 60 Hz.
		Assert.Equal(30, Time.frameCount - f0);
		Assert.Equal(20 * 30, Game.Score - s0);
	}

	[Fact]
	public void MultiplierAchievementTiers_TutorialExemptions()
	{
		Play.Start();
		Play.Do("wait 1", "tap PLAY", "wait 3");
		Assert.True(Game.IsTutorial());
		// In the tutorial, captures still raise the multiplier, but a miss neither resets it nor
		// plays Power_Down, and no achievement unlocks.
		for (int i = 0; i < 3; i++) Game.OnCaptureZtatiq();
		Game.OnMissZtatiq();
		Play.Do("wait 0.1");
		Assert.Equal("x2", Multiplier());
		Assert.False(Playing("Power_Down"));
		Assert.Empty(PlayGameServices.UnlockedAchievements);

		Tutored();
		StartLevel1(true);
		// A miss at x1 plays no Power_Down.
		Game.OnMissZtatiq();
		Assert.False(Playing("Power_Down"));
		var unlocked = new List<string>();
		// Each new achievement is recorded with the multiplier shown at that moment, so the three
		// tiers appear as x2, x5 and x10.
		for (int i = 0; i < 27; i++)
		{
			Game.OnCaptureZtatiq();
			if (PlayGameServices.UnlockedAchievements.Count > unlocked.Count) unlocked.Add(Multiplier() + " " + PlayGameServices.UnlockedAchievements.Last());
		}
		Assert.Equal(new[] { "x2 ACHIEVEMENT_ID_MULT_1", "x5 ACHIEVEMENT_ID_MULT_2", "x10 ACHIEVEMENT_ID_MULT_3" }, unlocked);
		Game.OnMissZtatiq();
		Assert.Equal("x1", Multiplier());
		Assert.True(Playing("Power_Down"));
		for (int i = 0; i < 3; i++) Game.OnCaptureZtatiq();
		Assert.Equal("x2", Multiplier());
		// Reaching x2 a second time does not send the mult_1 event again.
		Assert.Single(FlurryHelper.Events, e => e == "achievement id=mult_1");
	}

	/// <summary>
	/// The first UI text made of "x" followed by digits is taken as the multiplier.
	/// </summary>
	static string Multiplier() => UIObject.All.OfType<UITextInstance>().First(t => Regex.IsMatch(t.text, @"^x\d+$")).text;
}
