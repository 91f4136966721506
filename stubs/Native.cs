// Stands in for the game's phone-side plug-in: alerts, the rate-this-app dialog, the store page and
// the device UUID (kept in a file in the player-prefs folder).
using System;
using System.IO;
using UnityEngine;

public static class Native
{
	static int rateResult;

	public static void Alert(string title, string message, Action onDismiss)
	{
		PhoneDialog.Show(title, message, new[] { "OK" }, b => onDismiss?.Invoke());
	}

	public static void Alert(string title, string message, string yes, string no, Action<bool> onResult)
	{
		PhoneDialog.Show(title, message, new[] { yes, no }, b => onResult?.Invoke(b == yes));
	}

	public static void ShowRateAppDialog(int id, string title, string message, string yes, string no)
	{
		rateResult = 0;
		PhoneDialog.Show(title, message, new[] { yes, no }, b => rateResult = b == yes ? 1 : -1);
	}

	// 0 while the dialog is open; 1 (yes) or -1 (no) once after it is answered.
	public static int GetRateAppDialogResult()
	{
		int r = rateResult;
		rateResult = 0;
		return r;
	}

	public static void ShowRateAppPage() { Debug.Log("Native: opening the store page"); }

	public static string GetUUID()
	{
		string path = Path.Combine(PlayerPrefs.Folder, "uuid");
		if (File.Exists(path)) return File.ReadAllText(path).Trim();
		string uuid = Guid.NewGuid().ToString();
		Directory.CreateDirectory(PlayerPrefs.Folder);
		File.WriteAllText(path, uuid);
		return uuid;
	}

	public static void Reset() { rateResult = 0; }
}
