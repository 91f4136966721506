// Stands in for Prime31's Etcetera plug-in: the progress dialog and the alert, shown as PhoneDialogs.
using System.Linq;

public static class EtceteraAndroid
{
	public static void showProgressDialog(string title, string message)
	{
		PhoneDialog.Show(title, message, new string[0], null);
	}

	// Closes the open progress dialogs (the dialogs without buttons).
	public static void hideProgressDialog()
	{
		foreach (var d in PhoneDialog.Open.Where(d => d.Buttons.Length == 0).ToList())
			PhoneDialog.Close(d);
	}

	public static void showAlert(string title, string message, string button)
	{
		PhoneDialog.Show(title, message, new[] { button }, EtceteraAndroidManager.AlertButtonClicked);
	}
}
