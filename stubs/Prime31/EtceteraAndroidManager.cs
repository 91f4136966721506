// Stands in for Prime31's Etcetera plug-in: the event that reports the alert's answer.
using System;

public static class EtceteraAndroidManager
{
	public static event Action<string> alertButtonClickedEvent;

	internal static void AlertButtonClicked(string button) { alertButtonClickedEvent?.Invoke(button); }

	public static void Reset() { alertButtonClickedEvent = null; }
}
