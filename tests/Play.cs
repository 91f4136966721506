using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example does, each time from a cleared engine, in a prefs folder of its
/// own (a new one unless a test hands on the folder of an earlier start), and keeps what it logs.
/// </summary>
public static class Play
{
	public static StringWriter Log;

	/// <summary>A phone's regional settings that write 0.5 as "0,5".</summary>
	public static readonly CultureInfo CommaDecimals = new CultureInfo("de-DE");

	public static string Start(string prefs = null, bool gyro = true, int fps = 0, CultureInfo culture = null)
	{
		CultureInfo.CurrentCulture = culture ?? CultureInfo.InvariantCulture;
		Log = new StringWriter();
		Console.SetOut(Log);
		Scene.Reset();
		PlayerPrefs.Folder = prefs ?? Directory.CreateTempSubdirectory("prefs").FullName;
		SystemInfo.supportsGyroscope = gyro;
		Engine.PhoneFrameRate = fps;
		Scene.Build();
		Engine.Start();
		Engine.Frame();
		return PlayerPrefs.Folder;
	}

	/// <summary>Types the example's commands; returns the screen after the last.</summary>
	public static string Do(params string[] commands)
	{
		foreach (string c in commands)
			Assert.Null(Program.Command(c));
		return Program.Screen();
	}

	public static T Get<T>(string name) where T : Component
	{
		return GameObject.Find(name).GetComponent<T>();
	}
}
