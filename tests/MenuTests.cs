/*
 * Drives the menus through Play's text commands and checks the screen text, active objects, log
 * output and recorded analytics events. Each test starts a new game. After a one-second wait the
 * sign-in dialog gives way to the title, whose trophy and chart buttons appear only while signed
 * in.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
	static bool Active(string name) { return Engine.Objects.First(o => o.name == name).activeInHierarchy; }

	/// <summary>
	/// The title must show the logo, PLAY, setting and info. Trophy and chart must appear exactly
	/// when signedIn is true.
	/// </summary>
	static void AssertTitle(string screen, bool signedIn)
	{
		foreach (string item in new[] { "(logo)", "\"PLAY\"", "[setting]", "[info]" })
			Assert.Contains(item, screen);
		Assert.Equal(signedIn, screen.Contains("[trophy]"));
		Assert.Equal(signedIn, screen.Contains("[chart]"));
	}

	[Fact]
	public void StartShowsSignInThenTitleWithAttractMusicPlatesAndCultPalette()
	{
		Play.Start();
		string screen = Program.Screen();
		Assert.Contains("dialog: : Signing in...", screen);
		Assert.DoesNotContain("PLAY", screen);
		Assert.False(Active("UI"));

		screen = Play.Do("wait 1");
		AssertTitle(screen, true);
		Assert.Empty(PhoneDialog.Open);
		Assert.Contains("audio: UIAudio", screen);
		Assert.Contains(Engine.Objects, o => o.name.StartsWith("Plate") && o.name.Length == 6
			&& o.GetComponent<MeshRenderer>().enabled);

		// Word 10 of the "cult" palette line must be the UI's ColorA, and word 1 the first
		// standard material colour. Colours are compared through ToString on both sides.
		string[] cult = File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Palettes.txt"))
			.Select(l => l.Split(' ', System.StringSplitOptions.RemoveEmptyEntries)).First(w => w.Length > 0 && w[0] == "cult");
		System.Func<string, string> colour = hex =>
		{
			// A hex colour "#RRGGBB" is split into channels in 0..1 with alpha 1, so #FF8000 gives
			// (1, 0.502, 0, 1).
			int rgb = System.Convert.ToInt32(hex.TrimStart('#'), 16);
			return new Color((rgb >> 16) / 255f, ((rgb >> 8) & 0xff) / 255f, (rgb & 0xff) / 255f, 1f).ToString();
		};
		Assert.Equal(colour(cult[10]), Play.Get<UIController>("UI").ColorA.ToString());
		Assert.Equal(colour(cult[1]), Play.Get<Materials>("MaterialManagerObject").StandardMaterials[0].color.ToString());
	}

	[Fact]
	public void SliderSavesSensitivityAndAppliesItToInput()
	{
		// Start returns the prefs folder. The second start reuses it to show that the saved
		// sensitivity is read back into the input controller.
		string prefs = Play.Start();
		string screen = Play.Do("wait 1", "tap setting");
		Assert.Contains("\"Tilt Sensitivity\"", screen);
		Assert.Contains("\"LOW\"", screen);
		Assert.Contains("\"HIGH\"", screen);
		Assert.Contains("slider 0.50", screen);

		Play.Do("slide 0.8", "wait 0.1");
		Assert.Equal(0.8f, Play.Get<Prefs>("PrefsObject").Sensitivity, 3);
		Assert.Equal(0.8f, Play.Get<InputController>("InputControllerObject").InputSensitivity, 3);

		Play.Start(prefs);
		Assert.Equal(0.8f, Play.Get<InputController>("InputControllerObject").InputSensitivity, 3);
		Assert.Contains("slider 0.80", Play.Do("wait 1", "tap setting"));
	}

	[Fact]
	public void SettingsRefusedDuringTutorial()
	{
		Play.Start();
		Play.Do("wait 1", "tap PLAY", "wait 15", "tap");
		// Polls in 0.05 s steps, up to 100 times, until the setting button appears during the
		// tutorial.
		for (int i = 0; i < 100 && !Program.Screen().Contains("[setting]"); i++)
			Play.Do("wait 0.05");
		Assert.True(Play.Get<GameController>("GameControllerObject").IsTutorial());
		// Tapping setting in the tutorial must open nothing, record no settings event and leave
		// the tutorial running.
		string screen = Play.Do("tap setting", "wait 0.1");
		Assert.DoesNotContain("Tilt Sensitivity", screen);
		Assert.DoesNotContain("slider", screen);
		Assert.DoesNotContain(FlurryHelper.Events, e => e.Contains("id=settings"));
		Assert.True(Play.Get<GameController>("GameControllerObject").IsTutorial());
	}

	[Fact]
	public void InfoShowsCreditsAndHelpOpensHelpPage()
	{
		Play.Start();
		string screen = Play.Do("wait 1", "tap info");
		Assert.Contains("\"Game design and programming:\"", screen);
		Assert.Contains("\"getsatisfaction.com/brirorio\"", screen);
		Assert.Contains("[help]", screen);
		Assert.DoesNotContain("PLAY", screen);
		Assert.Contains("page_view id=info", FlurryHelper.Events);

		Play.Do("tap help");
		Assert.Contains("OpenURL: http://c.getsatisfaction.com/brirorio/", Play.Log.ToString());
		Assert.Contains("page_view id=help", FlurryHelper.Events);
	}

	[Fact]
	public void TrophyAndChartOpenPlayGamesScreens()
	{
		Play.Start();
		Play.Do("wait 1", "tap trophy");
		Assert.Contains("PlayGameServices: achievements:", Play.Log.ToString());
		Assert.Contains("page_view id=achievements", FlurryHelper.Events);
		Play.Do("tap chart");
		Assert.Contains("PlayGameServices: leaderboard LEADERBOARD_ID (AllTime)", Play.Log.ToString());
		Assert.Contains("page_view id=leaderboards", FlurryHelper.Events);
	}

	[Fact]
	public void EscapeAndHomeGoBackToTitle_EscapeOnTitleAsksToQuit()
	{
		Play.Start();
		Play.Do("wait 1", "tap info");
		string screen = Play.Do("key Escape");
		AssertTitle(screen, true);
		Assert.DoesNotContain("Game design", screen);

		// Escape on the title asks to quit. Cancel keeps the game running and returns to the
		// title, while Quit sets QuitRequested.
		screen = Play.Do("key Escape");
		Assert.Contains("dialog: Quit Ztatiq: Are you sure you want to quit? [Quit] [Cancel]", screen);
		screen = Play.Do("tap Cancel", "wait 0.5");
		Assert.False(Engine.QuitRequested);
		Assert.Empty(PhoneDialog.Open);
		AssertTitle(screen, true);

		Play.Do("key Escape", "tap Quit");
		Assert.True(Engine.QuitRequested);

		Play.Start();
		screen = Play.Do("wait 1", "tap setting");
		Assert.Contains("[home]", screen);
		screen = Play.Do("tap home");
		AssertTitle(screen, true);
		Assert.DoesNotContain("Tilt Sensitivity", screen);
	}

	[Fact]
	public void PauseEndsSessionAndHidesTrophyAndChart_ResumeRestores()
	{
		Play.Start();
		Play.Do("wait 1");
		// Pausing ends the analytics session and hides the signed-in buttons. Resuming starts a
		// second session.
		string screen = Play.Do("pause");
		Assert.False(FlurryHelper.InSession);
		AssertTitle(screen, false);

		screen = Play.Do("resume");
		Assert.True(FlurryHelper.InSession);
		AssertTitle(screen, true);
		Assert.Equal(2, Play.Log.ToString().Split("Flurry: session start").Length - 1);
	}

	[Fact]
	public void SignInFailureAlertsAndKeepsTrophyAndChartHidden()
	{
		Play.Start();
		PlayGameServices.AuthenticationFails = true;
		string screen = Play.Do("wait 1");
		Assert.Contains("dialog: Not Signed In: Leaderboards and achievements will be disabled [OK]", screen);
		Assert.DoesNotContain("PLAY", screen);
		Assert.Contains("system_message type=signin_failure", FlurryHelper.Events);

		screen = Play.Do("tap OK");
		AssertTitle(screen, false);
		Play.Do("pause");
		AssertTitle(Play.Do("resume"), false);

		// A failure that comes with the message "Unknown error" shows no alert, yet the player
		// still stays signed out.
		Play.Start();
		PlayGameServices.AuthenticationFails = true;
		PlayGameServices.FailureMessage = "Unknown error";
		screen = Play.Do("wait 1");
		Assert.DoesNotContain("dialog: Not Signed In", screen);
		AssertTitle(screen, false);
	}
}
