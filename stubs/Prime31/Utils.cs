// Stands in for Prime31's helpers: logObject logs a dictionary as key=value pairs.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public static class Utils
	{
		public static void logObject(object obj)
		{
			var dict = obj as IDictionary;
			if (dict == null) { Debug.Log(obj); return; }
			var pairs = new List<string>();
			foreach (DictionaryEntry e in dict) pairs.Add(e.Key + "=" + e.Value);
			Debug.Log(string.Join(", ", pairs));
		}
	}
}
