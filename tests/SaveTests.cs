/*
 * Checks that the player's saved state survives restarts, including saves from another version or
 * with a different device key, the rate-app prompt scheduled from saved counts, tilt input and
 * achievement slots. MakeSave builds an encrypted save in a fresh temp folder and points
 * PlayerPrefs at it. Play.Start then launches the game on that folder, and values are read back
 * through the Prefs object. A short wait before each restart lets the game write its save. CopyOf
 * snapshots a folder so two branches can start from the same state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class SaveTests
{
	/// <summary>
	/// This is fixed so a test can later swap the uuid file for a different one and force a
	/// decryption failure.
	/// </summary>
	const string Uuid = "0b8c2a34-5d6e-4f70-8a91-b2c3d4e5f607";

	static Prefs Prefs { get { return Play.Get<Prefs>("PrefsObject"); } }

	// A save as Prefs writes it, encrypted with the folder's device UUID.
	internal static string MakeSave(params string[] keyValues)
	{
		// Seeds current_version with the running build so the save counts as same-version; a
		// current_version pair in keyValues overrides it because later pairs overwrite by key.
		var values = new Dictionary<string, string> { { "current_version", Bundle.Version } };
		// Reads keyValues as alternating key and value, so its length must be even.
		for (int i = 0; i < keyValues.Length; i += 2) values[keyValues[i]] = keyValues[i + 1];
		string folder = Directory.CreateTempSubdirectory("prefs").FullName;
		File.WriteAllText(Path.Combine(folder, "uuid"), Uuid);
		// PlayerPrefs.SetString and Save below write into this folder.
		PlayerPrefs.Folder = folder;
		// The values are serialized to JSON, encoded as UTF-16 and encrypted, and the ciphertext
		// is stored as Base64 under the single "data" key.
		byte[] data = new SimpleAES().Encrypt(Encoding.Unicode.GetBytes(MiniJSON.Json.Serialize(values)));
		PlayerPrefs.SetString("data", Convert.ToBase64String(data));
		PlayerPrefs.Save();
		return folder;
	}

	/// <summary>
	/// Copies the folder's top-level files into a new temp folder, so a branch can restart from the
	/// state as it was at this point.
	/// </summary>
	static string CopyOf(string folder)
	{
		string copy = Directory.CreateTempSubdirectory("prefs").FullName;
		foreach (string f in Directory.GetFiles(folder)) File.Copy(f, Path.Combine(copy, Path.GetFileName(f)));
		return copy;
	}

	static string PlayToGameOver()
	{
		// Holds a large tilt long enough after the level starts for the run to end; callers rely
		// on the game-over screen asserted here.
		string screen = Play.Do("wait 1", "tap PLAY", "wait 2.5", "tilt 40 0", "wait 6");
		Assert.Contains("\"GAME  OVER\"", screen);
		return screen;
	}

	[Fact]
	public void WhatOneStartSavesTheNextReads_LaunchCountOneUp()
	{
		// Comma-decimal culture checks that floats such as 75.5 and 0.25 round-trip whatever the
		// decimal separator is.
		string folder = Play.Start(culture: Play.CommaDecimals);
		int launches = Prefs.NumAppLaunches;
		Prefs.HighScore = 4321;
		Prefs.GamesPlayed = 12;
		Prefs.TimePlayed = 75.5f;
		Prefs.Sensitivity = 0.25f;
		Prefs.HasPlayedTutorial = true;
		Prefs.AllowContinue = true;
		Prefs.HighestLevelReached = 3;
		Prefs.UserRatedVersion = "0.9";
		Assert.True(Prefs.TrySetAchievementState(Prefs.AchievementType.Level, 0));
		Play.Do("wait 0.1");
		// The score must not appear in plain text in the raw file.
		Assert.DoesNotContain("4321", File.ReadAllText(Path.Combine(folder, "playerprefs.json")));

		Play.Start(folder);
		Assert.Equal(4321, Prefs.HighScore);
		Assert.Equal(12, Prefs.GamesPlayed);
		Assert.Equal(75.5f, Prefs.TimePlayed);
		Assert.Equal(0.25f, Prefs.Sensitivity);
		Assert.True(Prefs.HasPlayedTutorial);
		Assert.True(Prefs.AllowContinue);
		Assert.Equal(3, Prefs.HighestLevelReached);
		Assert.Equal("0.9", Prefs.UserRatedVersion);
		Assert.True(Prefs.GetLevelAchievementState(0));
		Assert.Equal(launches + 1, Prefs.NumAppLaunches);
		// No install event is sent on the second start, because a readable save already exists.
		Assert.DoesNotContain(FlurryHelper.Events, e => e.StartsWith("user_install"));
	}

	[Fact]
	public void SaveFromAnotherVersionRestartsLaunchCount()
	{
		string folder = MakeSave("current_version", "1.0", "num_launches", "7", "score", "500");
		Play.Start(folder);
		// A save from version 1.0 keeps its score, but its launch count restarts at 0; the next
		// start from the same folder then counts 1.
		Assert.Equal(0, Prefs.NumAppLaunches);
		Assert.Equal(500, Prefs.HighScore);
		Play.Do("wait 0.1");
		Play.Start(folder);
		Assert.Equal(1, Prefs.NumAppLaunches);
		Assert.Equal(500, Prefs.HighScore);
	}

	[Fact]
	public void SaveThatWillNotDecryptFallsBackToDefaults()
	{
		string folder = MakeSave("score", "500", "num_launches", "7", "tutorial", "True", "sensitivity", "0.9");
		// A different uuid leaves the data undecryptable, so every value falls back to its
		// default, such as sensitivity 0.5, and the start is reported as a fresh install.
		File.WriteAllText(Path.Combine(folder, "uuid"), "9f8e7d6c-5b4a-4392-8170-6f5e4d3c2b1a");
		Play.Start(folder);
		Assert.Contains("Prefs: decryption error", Play.Log.ToString());
		Assert.Equal(0, Prefs.HighScore);
		Assert.Equal(0, Prefs.NumAppLaunches);
		Assert.False(Prefs.HasPlayedTutorial);
		Assert.Equal(0.5f, Prefs.Sensitivity);
		Assert.Contains("user_install version=" + Bundle.Version + " genuine=True", FlurryHelper.Events);

		// A data value that is not Base64 takes the same decryption-error path.
		PlayerPrefs.SetString("data", "not base64");
		PlayerPrefs.Save();
		Play.Start(folder);
		Assert.Contains("Prefs: decryption error", Play.Log.ToString());
		Assert.False(Prefs.GetLevelAchievementState(0));
	}

	static string RateSave(string games)
	{
		// Every rate save has finished the tutorial and has 4 launches; only the game count
		// varies.
		return MakeSave("tutorial", "True", "level_ach", "-bcdefghij", "games", games, "num_launches", "4");
	}

	[Fact]
	public void RateScheduledAtGameOver_ShownNextStart_RateNowOpensStore()
	{
		// 29 saved games plus the one played here makes 30, which schedules the prompt for the
		// next start.
		string folder = RateSave("29");
		Play.Start(folder);
		PlayToGameOver();
		Assert.True(Prefs.ShouldRateApp);
		Play.Do("wait 0.1");
		// The snapshot is taken after scheduling, so the decline branch below starts from the same
		// state.
		string declined = CopyOf(folder);

		Play.Start(folder);
		string screen = Play.Do("wait 1");
		Assert.Contains("dialog: Love Ztatiq?: Please rate us in the App Store! [Rate now] [No, thanks]", screen);
		Assert.DoesNotContain("PLAY", screen);
		// The prompt blocks the menu, because the UI root stays inactive until the dialog is
		// answered.
		Assert.False(Engine.Objects.First(o => o.name == "UIToolkit").activeInHierarchy);

		screen = Play.Do("tap Rate now", "wait 0.1");
		Assert.Contains("Native: opening the store page", Play.Log.ToString());
		Assert.Contains("rate_app_dialog result=yes", FlurryHelper.Events);
		Assert.Contains("\"PLAY\"", screen);
		// Rating records the current version, which stops the prompt from being scheduled again
		// even after another game over.
		Assert.Equal(Bundle.Version, Prefs.UserRatedVersion);
		Assert.False(Prefs.ShouldRateApp);
		PlayToGameOver();
		Assert.False(Prefs.ShouldRateApp);

		Play.Start(folder);
		Assert.Equal(Bundle.Version, Prefs.UserRatedVersion);
		Assert.DoesNotContain(PhoneDialog.Open, d => d.Title.StartsWith("Love"));

		Play.Start(declined);
		Play.Do("wait 1", "tap No, thanks", "wait 0.1");
		Assert.DoesNotContain("store page", Play.Log.ToString());
		Assert.Contains("rate_app_dialog result=no", FlurryHelper.Events);
		Assert.True(Engine.Objects.First(o => o.name == "UIToolkit").activeInHierarchy);
		Play.Start(declined);
		// Declining also records the current version, so the prompt does not return.
		Assert.Equal(Bundle.Version, Prefs.UserRatedVersion);
		Assert.DoesNotContain(PhoneDialog.Open, d => d.Title.StartsWith("Love"));
	}

	[Fact]
	public void RateNotScheduledBelow30Games_GameOverTimeKeepsHours()
	{
		// 28 games becomes 29 after this run, one short of scheduling. A time of 90000 seconds
		// shows as 25 hours and does not wrap at a day.
		string folder = MakeSave("tutorial", "True", "level_ach", "-bcdefghij", "games", "28", "num_launches", "4", "time", "90000");
		Play.Start(folder);
		string screen = PlayToGameOver();
		Assert.False(Prefs.ShouldRateApp);
		Assert.Contains("\"29\"", screen);
		Assert.Contains("\"25:00:0", screen);
		Play.Do("wait 0.1");
		Play.Start(folder);
		Assert.DoesNotContain(PhoneDialog.Open, d => d.Title.StartsWith("Love"));
	}

	[Fact]
	public void TiltMovesPlayer_TapRecentres_NoGyroAlertQuits()
	{
		Play.Start(MakeSave("tutorial", "True"));
		Play.Do("wait 1", "tap PLAY", "wait 2.2");
		Transform player = GameObject.Find("Player").transform;
		// The third argument compares to one decimal place, so small drift around 0 still passes.
		Assert.Equal(0f, player.position.x, 1);
		Play.Do("tilt 10 0", "wait 0.3");
		Assert.True(player.position.x > 2f, "x " + player.position.x);
		Assert.Equal(0f, player.position.y, 1);
		Play.Do("tilt 0 10", "wait 0.3");
		Assert.True(player.position.y > 2f, "y " + player.position.y);
		Assert.Equal(0f, player.position.x, 1);
		// A tap recentres, making the current tilt neutral, and the player returns to the origin
		// on both axes.
		Play.Do("tap", "wait 0.3");
		Assert.Equal(0f, player.position.x, 1);
		Assert.Equal(0f, player.position.y, 1);

		// Without a gyroscope, a blocking error replaces the menu and offers only Quit.
		Play.Start(gyro: false);
		string screen = Play.Do("wait 1");
		Assert.Contains("dialog: Input Error!: No gyroscope sensor was detected. Ztatiq is not compatible with your device. [Quit]", screen);
		Assert.Contains("system_message type=input_error", FlurryHelper.Events);
		Assert.DoesNotContain("PLAY", screen);
		Assert.Equal("nothing to tap: PLAY", Program.Command("tap PLAY"));
		Play.Do("tap Quit");
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void TrySetAchievementStateMarksOneSlotOnce()
	{
		string folder = Play.Start();
		// A slot returns true only the first time it is set. Level and Multiplier slots are
		// tracked separately.
		Assert.True(Prefs.TrySetAchievementState(Prefs.AchievementType.Level, 4));
		Assert.False(Prefs.TrySetAchievementState(Prefs.AchievementType.Level, 4));
		Assert.True(Prefs.TrySetAchievementState(Prefs.AchievementType.Multiplier, 2));
		Assert.False(Prefs.TrySetAchievementState(Prefs.AchievementType.Multiplier, 2));
		Play.Do("wait 0.1");
		Play.Start(folder);
		// Only level slot 4 was set, so after the restart exactly that one of the ten reads true.
		for (int i = 0; i < 10; i++) Assert.Equal(i == 4, Prefs.GetLevelAchievementState(i));
		// Multiplier slot 2 stays set across the restart, while slot 1 is still free.
		Assert.False(Prefs.TrySetAchievementState(Prefs.AchievementType.Multiplier, 2));
		Assert.True(Prefs.TrySetAchievementState(Prefs.AchievementType.Multiplier, 1));
	}
}
