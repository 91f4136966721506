using UnityEngine;

/// <summary>
/// The running build as the store knows it.
/// </summary>
public class Bundle {
	public const string Id = "com.brirorio.ztatiq";
	
	/// <summary>
	/// Major.minor of the game assembly's version, e.g. "1.1".
	/// </summary>
	public static string Version {
		get {
			System.Version v = typeof(Bundle).Assembly.GetName().Version;
			return v.Major + "." + v.Minor;
		}
	}
}
