// The engine's part of the start: builds the scene that the game's scripts find by name, in an
// order where each Awake finds what it needs, and clears every stand-in's state.
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class Scene
{
	static readonly string[] kAudioObjects = { "UIAudio", "StartGameXFade", "GameCompleteAudio", "Capture_Ztatiq",
		"Pass_Plate", "Power_Up", "Power_Down", "Menu" };

	/// <summary>Clears the engine, the stand-ins and the game's statics, as a fresh start of the program would.</summary>
	public static void Reset()
	{
		Engine.Reset();
		UIObject.Reset();
		Vectrosity.VectorLine.Reset();
		PhoneDialog.Reset();
		GoogleIAB.Reset();
		PlayGameServices.Reset();
		FlurryHelper.Reset();
		Globals.AutoPlay = false;
		Globals.DisableCollisions = false;
	}

	public static void Build()
	{
		string resources = Path.Combine(System.AppContext.BaseDirectory, "Resources");

		new GameObject("MainCamera").AddComponent<Camera>();
		new GameObject("UICamera").AddComponent<Camera>();
		new GameObject("NullObject");
		new GameObject("MaterialManagerObject").AddComponent<Materials>();

		foreach (string file in Directory.GetFiles(Path.Combine(resources, "Plates")).OrderBy(f => f))
		{
			string name = Path.GetFileNameWithoutExtension(file);
			new GameObject(name).AddComponent<TMXLoader>().m_TMXFile = Resources.Load("Plates/" + name) as TextAsset;
		}

		new GameObject("SequenceManagerObject").AddComponent<SequenceManager>();
		new GameObject("PrefsObject").AddComponent<Prefs>();

		GameObject ui = new GameObject("UI");
		ui.AddComponent<UI>();
		ui.AddComponent<UIController>();
		ui.AddComponent<FPSCounter>();
		new GameObject("UIToolkit").AddComponent<UIToolkit>();

		// The inspector's curves: the straight line that ControlCurve holds.
		GameObject input = new GameObject("InputControllerObject");
		AnimationCurve curve = input.AddComponent<ControlCurve>().controlCurve;
		input.AddComponent<InputController>().m_InputResponse = curve;

		GameObject glow = new GameObject("CornerGlow");
		glow.AddComponent<ParticleAnimator>();
		glow.AddComponent<ParticleEmitter>();
		glow.AddComponent<ParticleRenderer>();
		glow.SetActive(false);
		new GameObject("Player").AddComponent<PlayerTransform>().CornerGlowPrefab = glow;

		GameObject game = new GameObject("GameControllerObject");
		game.AddComponent<GameController>();
		game.AddComponent<AudioSource>();
		new GameObject("PlateManagerObject").AddComponent<PlateManager>().m_AnimationCurve = curve;
		new GameObject("RateThisAppObject").AddComponent<RateThisApp>();
		new GameObject("IAP").AddComponent<InAppPurchase>();
		new GameObject("GameSocialSignInObject").AddComponent<GameSocialSignIn>();

		var music = Directory.GetFiles(Path.Combine(resources, "Sequences"))
			.SelectMany(f => Regex.Matches(File.ReadAllText(f), "audio=\"?([^\";\\r\\n]+)").Select(m => m.Groups[1].Value));
		foreach (string name in kAudioObjects.Concat(music).Distinct())
			new GameObject(name).AddComponent<AudioSource>();
	}
}
