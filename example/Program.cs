// The start: builds the scene, starts it and plays the engine's part, reading one command a line
// from standard input and printing the screen after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Drives the game from the console: Main feeds lines to Command, each successful command ends with
/// a frame, and Screen turns the resulting state back into text.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		// Clearing comes before the arguments are read, so the settings the arguments make are
		// applied after the reset.
		Scene.Reset();
		for (int i = 0; i < args.Length; i++)
		{
			// --fps and --prefs consume the next argument by advancing i. A missing value throws
			// IndexOutOfRangeException, and a non-number after --fps throws from int.Parse. Any
			// other argument prints the usage line and returns before the scene is built.
			if (args[i] == "--no-gyro") SystemInfo.supportsGyroscope = false;
			else if (args[i] == "--fps") Engine.PhoneFrameRate = int.Parse(args[++i]);
			else if (args[i] == "--prefs") PlayerPrefs.Folder = args[++i];
			else { Console.Error.WriteLine("usage: example [--no-gyro] [--fps N] [--prefs DIR]"); return; }
		}

		Scene.Build();
		Engine.Start();
		// One frame runs before the first print, so the first screen already shows the state after
		// Start and one update.
		Engine.Frame();
		Console.WriteLine(Screen());

		string line;
		// The loop ends on a quit the game asks for, on end of input, or on a "quit" line.
		// Engine.Quit follows in each of these cases.
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line == string.Empty) continue;
			if (line == "quit") break;
			Console.WriteLine("> " + line);
			// A null result means success, and the screen is printed. An error text is printed in
			// place of the screen.
			Console.WriteLine(Command(line) ?? Screen());
		}
		Engine.Quit();
	}

	/// <summary>Carries out one command; returns an error text, or null when done.</summary>
	public static string Command(string line)
	{
		// The limit of 2 keeps everything after the first space together. For example, "tilt 10
		// 20" gives "tilt" and a rest of "10 20".
		string[] words = line.Split(' ', 2);
		string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
		switch (words[0])
		{
			// Numbers are parsed with the invariant culture, so "0.5" works in any locale. An
			// empty rest throws. wait returns here, so it skips the single Frame that the commands
			// which break out of the switch get.
			case "wait":
				Engine.Run(float.Parse(rest, CultureInfo.InvariantCulture));
				return null;
			case "tap":
				// A label is first tried as a button of an open dialog and only then as a visible
				// on-screen button.
				if (rest == string.Empty) Engine.Tap();
				else if (!PhoneDialog.Answer(rest) && !Press(rest)) return "nothing to tap: " + rest;
				break;
			case "slide":
				// When several sliders are visible, the first in Visible's order is moved.
				UISlider slider = Visible().OfType<UISlider>().FirstOrDefault();
				if (slider == null) return "no slider on screen";
				slider.Slide(float.Parse(rest, CultureInfo.InvariantCulture));
				break;
			case "tilt":
				// Fewer than two numbers throws IndexOutOfRangeException, and extra numbers are
				// ignored. X becomes the Euler angle about the x axis and Y the angle about the y
				// axis.
				float[] xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)
					.Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
				Input.gyro.attitude = Quaternion.Euler(xy[0], xy[1], 0f);
				break;
			case "key":
				// The name must match a KeyCode member exactly. An unknown name throws
				// ArgumentException.
				Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest));
				break;
			case "pause":
				Engine.Pause(true);
				break;
			case "resume":
				Engine.Pause(false);
				break;
			default:
				return "commands: wait SECONDS, tap [LABEL], slide VALUE, tilt X Y, key Escape, pause, resume, quit";
		}
		// Each command that breaks out of the switch runs one frame, so its effect is already in
		// the screen that Main prints next.
		Engine.Frame();
		return null;
	}

	/// <summary>The elements on screen: none while the UI or UIToolkit object is inactive or the UI camera is off.</summary>
	static List<UIObject> Visible()
	{
		GameObject uiCamera = GameObject.Find("UICamera");
		if (GameObject.Find("UI") == null || GameObject.Find("UIToolkit") == null || uiCamera == null || !uiCamera.GetComponent<Camera>().enabled)
			return new List<UIObject>();
		// UIObject.All filtered by each element's own Visible flag, kept in All's order.
		return UIObject.All.Where(o => o.Visible).ToList();
	}

	static string Sprite(string label)
	{
		// "play.png" gives "play". Any other label comes back unchanged.
		return label.EndsWith(".png") ? label.Substring(0, label.Length - 4) : label;
	}

	/// <summary>Presses the visible button whose sprite is the label, or the one that the text lies on.</summary>
	static bool Press(string label)
	{
		var visible = Visible();
		// A button matches on its label as given or with ".png" removed. When several match, the
		// first wins.
		UIButton button = visible.OfType<UIButton>().FirstOrDefault(b => b.Label == label || Sprite(b.Label) == label);
		UITextInstance text = visible.OfType<UITextInstance>().FirstOrDefault(t => t.Label == label);
		// When no button matches but a text does, the text's parent button is used if it is
		// visible. Otherwise the visible button nearest the text by squared screen distance is
		// used. With no visible buttons this leaves null, and Press returns false.
		if (button == null && text != null)
		{
			button = text.parentUIObject as UIButton;
			if (button == null || !visible.Contains(button))
				button = visible.OfType<UIButton>()
					.OrderBy(b => (b.ScreenPosition - text.ScreenPosition).sqrMagnitude).FirstOrDefault();
		}
		if (button == null) return false;
		button.Press();
		return true;
	}

	/// <summary>What the phone shows: the visible UI top to bottom, dialogs, audio, the player and the guide.</summary>
	public static string Screen()
	{
		var lines = new List<string>();
		// Top to bottom; elements within 0.02 of a row's first one share its row, left to right.
		var rows = new List<List<UIObject>>();
		foreach (UIObject o in Visible().OrderBy(o => o.ScreenPosition.y))
		{
			// A row is compared with its first element, not its latest one. For example, y values
			// 0.10, 0.11 and 0.13 make two rows: 0.11 lies within 0.02 of 0.10, but 0.13 lies 0.03
			// from it.
			if (rows.Count == 0 || o.ScreenPosition.y - rows[rows.Count - 1][0].ScreenPosition.y > 0.02f) rows.Add(new List<UIObject>());
			rows[rows.Count - 1].Add(o);
		}
		foreach (UIObject o in rows.SelectMany(r => r.OrderBy(o => o.ScreenPosition.x)))
		{
			if (o is UITextInstance) lines.Add("  \"" + o.Label.Replace("\n", " / ") + "\"");
			else if (o is UISlider) lines.Add("  slider " + ((UISlider)o).value.ToString("0.00", CultureInfo.InvariantCulture));
			else if (o is UIButton && Sprite(o.Label) != "emptyUp") lines.Add("  [" + Sprite(o.Label) + "]");
			else if (!(o is UIButton)) lines.Add("  (" + Sprite(o.Label) + ")");
		}
		// Dialogs print in the order they were opened. A dialog without buttons, such as a
		// progress dialog, prints no brackets.
		foreach (PhoneDialog d in PhoneDialog.Open)
			lines.Add("  dialog: " + d.Title + ": " + d.Message.Replace("\n", " ") +
				(d.Buttons.Length > 0 ? " [" + string.Join("] [", d.Buttons) + "]" : string.Empty));

		// The names of objects whose AudioSource is playing, joined by commas. When none are
		// playing, the line is just "audio: ".
		var playing = Engine.Objects.Where(o => o.GetComponent<AudioSource>() != null && o.GetComponent<AudioSource>().isPlaying)
			.Select(o => o.name);
		lines.Add("  audio: " + string.Join(", ", playing));

		GameObject player = GameObject.Find("Player");
		// The player line is left out when no object named Player is found.
		if (player != null)
			lines.Add("  player: " + Format(player.transform.position));
		lines.Add("  guide: " + Guide());
		return string.Join(Environment.NewLine, lines);
	}

	static string Guide()
	{
		Vectrosity.VectorLine guide = Vectrosity.VectorLine.Find("Guide");
		GameObject go = GameObject.Find("Vector Guide");
		// The guide reads "off" when the line or its object is missing, the renderer is disabled,
		// or drawEnd lies before drawStart.
		if (guide == null || go == null || !go.GetComponent<MeshRenderer>().enabled || guide.drawEnd < guide.drawStart)
			return "off";
		var rects = new List<string>();
		// Points are taken in blocks of ten, and the first and fourth point of each block are
		// printed. For example, drawStart 0 with drawEnd 19 gives two blocks (i = 0 and i = 10),
		// while drawEnd 18 gives one.
		for (int i = guide.drawStart; i + 9 <= guide.drawEnd; i += 10)
			rects.Add(Format(guide.points3[i]) + " to " + Format(guide.points3[i + 3]));
		return string.Join("; ", rects);
	}

	static string Format(Vector3 v)
	{
		// One decimal with the invariant culture. For example, (2, -0.5, 10) prints as "(2.0,
		// -0.5, 10.0)".
		return string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0}, {2:0.0})", v.x, v.y, v.z);
	}
}
