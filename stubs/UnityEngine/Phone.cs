// Stand-in for the engine (UnityEngine): the phone. Input (gyroscope, touches, keys, mouse), SystemInfo,
// Screen, Application and QualitySettings, all settable by the example and the tests and reset by Engine.Reset.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode { Escape = 27, A = 97, Z = 122 }

    public sealed class Gyroscope
    {
        public bool enabled { get; set; }
        public Quaternion attitude { get; set; } = Quaternion.identity;
    }

    public static class Input
    {
        // A tap or a key press made between frames is seen during the next frame only.
        internal static readonly List<Touch> s_NextTouches = new List<Touch>();
        internal static readonly List<KeyCode> s_NextKeys = new List<KeyCode>();
        static Touch[] s_Touches = new Touch[0];
        static readonly List<KeyCode> s_Keys = new List<KeyCode>();

        public static Gyroscope gyro { get; private set; } = new Gyroscope();
        public static bool compensateSensors { get; set; }
        public static Vector3 mousePosition { get; set; } = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);

        public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }

        // A key pressed through Engine.PressKey is down and released within the next frame.
        public static bool GetKey(KeyCode key) { return s_Keys.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Keys.Contains(key); }

        internal static void BeginFrame()
        {
            s_Touches = s_NextTouches.ToArray();
            s_NextTouches.Clear();
            s_Keys.AddRange(s_NextKeys);
            s_NextKeys.Clear();
        }

        internal static void EndFrame()
        {
            s_Touches = new Touch[0];
            s_Keys.Clear();
        }

        internal static void Reset()
        {
            gyro = new Gyroscope();
            compensateSensors = false;
            mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            s_NextTouches.Clear();
            s_NextKeys.Clear();
            s_Touches = new Touch[0];
            s_Keys.Clear();
        }
    }

    public static class SystemInfo
    {
        public static bool supportsGyroscope { get; set; } = true;
        public static string deviceModel { get { return "Stand-in Phone"; } }
    }

    public enum ScreenOrientation { Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        internal static void Reset()
        {
            width = 1280;
            height = 720;
            orientation = ScreenOrientation.LandscapeLeft;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = 60;
        public static bool isEditor { get { return false; } }
        // No store is here to vouch for the build, so the genuine check is not available.
        public static bool genuineCheckAvailable { get { return false; } }
        public static bool genuine { get { return false; } }

        // Asks the driver to stop; Engine.Quit sends OnApplicationQuit.
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            Engine.QuitRequested = true;
        }

        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }
}
