// Stand-in for the engine (UnityEngine): stored data. PlayerPrefs kept as one JSON file in a folder
// (PlayerPrefs.Folder), and Resources.Load reading the Resources folder copied next to the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string kFile = "playerprefs.json";
        static Dictionary<string, string> s_Values;
        static string s_Folder = Environment.GetEnvironmentVariable("PLAYER_PREFS_DIR") ?? Path.Combine(Environment.CurrentDirectory, "player_prefs");

        // Where Save writes its file; changing it forgets what was read from the old one.
        public static string Folder
        {
            get { return s_Folder; }
            set { s_Folder = value; s_Values = null; }
        }

        // Forgets what was read, so the next use reads the file again.
        internal static void Drop() { s_Values = null; }

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values == null)
                {
                    string path = Path.Combine(s_Folder, kFile);
                    s_Values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                        : new Dictionary<string, string>();
                }
                return s_Values;
            }
        }

        public static string GetString(string key) { return Values.TryGetValue(key, out string v) ? v : string.Empty; }
        public static void SetString(string key, string value) { Values[key] = value; }

        public static void Save()
        {
            Directory.CreateDirectory(s_Folder);
            File.WriteAllText(Path.Combine(s_Folder, kFile), JsonSerializer.Serialize(Values));
        }
    }

    public static class Resources
    {
        static readonly string[] kTextExtensions = { ".txt", ".tmx", ".xml", ".json", ".csv", ".fnt", ".bytes", ".yaml", ".html", ".htm" };

        // The file of that name (any extension) under Resources/: a text file comes back as a TextAsset,
        // a .mat file as a Material named after it, anything else as null.
        public static Object Load(string name)
        {
            string root = Path.Combine(AppContext.BaseDirectory, "Resources");
            string dir = Path.Combine(root, Path.GetDirectoryName(name) ?? string.Empty);
            string file = Path.GetFileName(name);
            if (!Directory.Exists(dir)) return null;
            string[] found = Directory.GetFiles(dir, file + ".*");
            Array.Sort(found, StringComparer.Ordinal);
            foreach (string path in found)
            {
                if (Path.GetFileNameWithoutExtension(path) != file) continue;
                string ext = Path.GetExtension(path).ToLowerInvariant();
                if (ext == ".mat") return new Material(file);
                if (Array.IndexOf(kTextExtensions, ext) >= 0) return new TextAsset(File.ReadAllText(path));
            }
            return null;
        }

    }
}
