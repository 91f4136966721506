/*
 * Drives the game through scripted taps to check that Continue mode stays locked after a game over
 * until a purchase succeeds, either bought from the dialog or already owned by this package.
 * GameOverPastLevel1 sets up a run that ends in level 2. Each test then reads the open dialogs,
 * the purchase log, the AllowContinue pref and the on-screen lock marker.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PurchaseTests
{
	/// <summary>
	/// Turns each open dialog into one "Title: Button,Button" line, so the whole dialog stack can
	/// be compared as a single string.
	/// </summary>
	static string Dialogs() => string.Join("\n", PhoneDialog.Open.Select(d => d.Title + ": " + string.Join(",", d.Buttons)));

	/// <summary>
	/// Returns the save folder so a test can restart from it and check that the unlock persisted.
	/// </summary>
	static string GameOverPastLevel1()
	{
		string dir = GameTests.Tutored();
		GameTests.StartLevel1(true);
		GameTests.GameOverInLevel2();
		return dir;
	}

	[Fact]
	public void Continue_LockedPrompt_UnpaidFails_TestPurchaseUnlocks_ResumesAtLevelReached()
	{
		string dir = GameOverPastLevel1();
		Play.Do("tap CONTINUE");
		Assert.Equal("Continue Mode is Locked!: Buy now,Cancel", Dialogs());
		Play.Do("tap Buy now");
		Assert.Equal("Purchase Failed: OK", Dialogs());
		Assert.Contains("GoogleIAB: purchase " + InAppPurchase.UnlockContinueProductId, Play.Log.ToString());
		string screen = Play.Do("tap OK");
		Assert.Contains("[lock]", screen);
		Assert.Contains("\"GAME  OVER\"", screen);
		Assert.False(GameTests.Prefs.AllowContinue);

		Play.Do("tap CONTINUE");
		Assert.Equal("Purchase Failed: OK", Dialogs());
		Play.Do("tap OK");

		GoogleIAB.PurchasesSucceed = true;
		screen = Play.Do("tap CONTINUE");
		Assert.Equal("Success!: OK", Dialogs());
		Assert.True(GameTests.Prefs.AllowContinue);
		Assert.DoesNotContain("[lock]", screen);
		Play.Do("tap OK", "tap CONTINUE");
		Assert.True(GameTests.Until(3, s => s.Contains("\"Level 2 / Up and Down\"")));
		Assert.DoesNotContain("Level 1", Play.Do());

		Play.Start(dir);
		Assert.True(GameTests.Prefs.AllowContinue);
	}

	[Fact]
	public void Continue_OwnedPurchaseUnlocksWithoutBuying_OnlyForThisPackage()
	{
		GameOverPastLevel1();
		GoogleIAB.OwnedPurchases.Add(new GooglePurchase("com.other.app", InAppPurchase.UnlockContinueProductId,
			GooglePurchase.GooglePurchaseState.Purchased));
		Play.Do("tap CONTINUE", "tap Buy now");
		Assert.Equal("Purchase Failed: OK", Dialogs());
		Play.Do("tap OK");
		Assert.False(GameTests.Prefs.AllowContinue);

		GoogleIAB.OwnedPurchases.Add(new GooglePurchase(Bundle.Id, InAppPurchase.UnlockContinueProductId,
			GooglePurchase.GooglePurchaseState.Purchased));
		// Counts the log segments before the tap. An unchanged count afterwards shows that the
		// owned purchase unlocked Continue without sending a new purchase request.
		int purchases = Play.Log.ToString().Split("GoogleIAB: purchase ").Length;
		string screen = Play.Do("tap CONTINUE");
		Assert.Equal("Success!: OK", Dialogs());
		Assert.Equal(purchases, Play.Log.ToString().Split("GoogleIAB: purchase ").Length);
		Assert.True(GameTests.Prefs.AllowContinue);
		Assert.DoesNotContain("[lock]", screen);
	}
}
