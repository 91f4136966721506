// Stands in for the phone's dialog boxes: every open dialog is kept here until the example or a test
// answers it with one of its buttons' text.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PhoneDialog
{
	public string Title, Message;
	public string[] Buttons;
	Action<string> onAnswer;
	static readonly List<PhoneDialog> open = new List<PhoneDialog>();

	public static IReadOnlyList<PhoneDialog> Open { get { return open; } }

	public static PhoneDialog Show(string title, string message, string[] buttons, Action<string> onAnswer)
	{
		var d = new PhoneDialog { Title = title, Message = message, Buttons = buttons, onAnswer = onAnswer };
		open.Add(d);
		Debug.Log("Dialog: " + title + " | " + message + " [" + string.Join(", ", buttons) + "]");
		return d;
	}

	public static bool Answer(string button)
	{
		for (int i = open.Count - 1; i >= 0; i--) {
			var d = open[i];
			if (Array.IndexOf(d.Buttons, button) < 0) continue;
			Close(d);
			Debug.Log("Dialog answered: " + button);
			d.onAnswer?.Invoke(button);
			return true;
		}
		return false;
	}

	public static void Close(PhoneDialog d) { open.Remove(d); }

	// Closes every dialog and forgets what the dialogs' owners were waiting for.
	public static void Reset()
	{
		open.Clear();
		EtceteraAndroidManager.Reset();
		Native.Reset();
	}
}
