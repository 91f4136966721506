// Stand-in for the engine (UnityEngine): the frame loop. MonoBehaviour with its messages called by name
// (Awake, Start, Update, OnApplicationPause, OnApplicationQuit) and its coroutines, Time, Debug, and the
// Engine driver that the example and the tests use to start the scene and run its frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started;

        internal override Component CloneFor(GameObject owner)
        {
            MonoBehaviour c = (MonoBehaviour)base.CloneFor(owner);
            c.m_Awoken = false;
            c.m_Started = false;
            return c;
        }

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartByName(methodName, new object[0]); }
        public Coroutine StartCoroutine(string methodName, object value) { return StartByName(methodName, new object[] { value }); }

        Coroutine StartByName(string methodName, object[] args)
        {
            MethodInfo m = Engine.FindMethod(GetType(), methodName, args.Length);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine = (IEnumerator)m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
            return Engine.StartCoroutine(this, routine, methodName);
        }

        // Stops the coroutines of this behaviour that were started by that name.
        public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, methodName); }
        public void StopAllCoroutines() { Engine.StopCoroutines(this, null); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // A running coroutine.
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_Name;
        internal bool m_Done;
        internal int m_LastFrame;      // the frame it last ran in: it runs at most once a frame (end of frame aside)
        internal double m_ResumeAt;    // for WaitForSeconds, in scaled time
        internal object m_Waiting;     // what it yielded
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Returns deltaTime unchanged, with none of the smoothing over recent frames that Unity
        /// applies.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float time { get { return (float)Engine.s_Time; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine(message == null ? "Null" : message.ToString()); }
        public static void LogError(object message) { Log("Error: " + message); }
        /// <summary>
        /// Only writes a line to the console; Unity pauses the editor at this call, and nothing
        /// pauses here.
        /// </summary>
        public static void Break() { Log("Debug.Break"); }
    }

    // The driver: builds nothing itself; it starts the scene built so far and runs its frames.
    public static class Engine
    {
        const BindingFlags kAnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        sealed class Messages
        {
            public MethodInfo Awake, Start, Update, Pause, Quit;
        }

        static readonly Dictionary<Type, Messages> s_Messages = new Dictionary<Type, Messages>();
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static bool s_Started;
        internal static double s_Time, s_RealTime;

        public static bool QuitRequested { get; internal set; }
        public static int PhoneFrameRate { get; set; }

        // Every object, in creation order, active or not.
        public static IEnumerable<GameObject> Objects { get { return s_Objects.ToArray(); } }

        // Clears all the engine's state between runs.
        public static void Reset()
        {
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Started = false;
            s_Time = 0;
            s_RealTime = 0;
            Time.deltaTime = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            Application.targetFrameRate = 60;
            QuitRequested = false;
            PhoneFrameRate = 0;
            QualitySettings.vSyncCount = 0;
            Screen.Reset();
            Input.Reset();
            SystemInfo.supportsGyroscope = true;
            PlayerPrefs.Drop();
            Random.Reseed();
        }

        // Awake for the scene built so far, in the order its components were added (active objects only),
        // then Start in the same order.
        public static void Start()
        {
            s_Started = true;
            foreach (MonoBehaviour mb in s_Behaviours.ToArray()) AwakeIfReady(mb);
            RunStarts();
        }

        // One frame: pending Starts, Update, coroutines, then end-of-frame coroutines.
        public static void Frame()
        {
            if (!s_Started) Start();
            int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            if (PhoneFrameRate > 0 && PhoneFrameRate < rate) rate = PhoneFrameRate;
            // Each frame advances by a fixed 1/rate seconds instead of the real time measured
            // between frames as in Unity. For example, targetFrameRate 30 gives deltaTime 0.0333
            // at timeScale 1 and 0.0167 at timeScale 0.5.
            float unscaled = 1f / rate;
            Time.frameCount++;
            Time.deltaTime = unscaled * Time.timeScale;
            s_RealTime += unscaled;
            s_Time += Time.deltaTime;
            Input.BeginFrame();

            RunStarts();
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                MethodInfo update = MessagesOf(mb).Update;
                if (update != null && mb.m_Started && mb.enabled && mb.gameObject.activeInHierarchy)
                    Call(mb, update);
            }

            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                // Any yielded value other than WaitForSeconds and WaitForEndOfFrame, a Coroutine
                // included, resumes on the next frame. Unity instead holds a coroutine that yields
                // another Coroutine until that one has finished.
                if (c.m_Done || c.m_LastFrame == Time.frameCount || c.m_Waiting is WaitForEndOfFrame) continue;
                if (c.m_Waiting is WaitForSeconds && s_Time + 1e-6 < c.m_ResumeAt) continue;
                Step(c);
            }
            foreach (Coroutine c in s_Coroutines.ToArray())
                if (!c.m_Done && c.m_Waiting is WaitForEndOfFrame) Step(c);

            Input.EndFrame();
        }

        // Frames until that much (unscaled) time has passed, or until Application.Quit was called.
        public static void Run(float seconds)
        {
            double end = s_RealTime + seconds - 1e-6;
            while (s_RealTime < end && !QuitRequested) Frame();
        }

        public static void Pause(bool paused) { Send(m => m.Pause, new object[] { paused }); }
        public static void Quit() { Send(m => m.Quit, new object[0]); }

        public static void Tap() { Input.s_NextTouches.Add(new Touch { phase = TouchPhase.Began }); }
        public static void PressKey(KeyCode key) { Input.s_NextKeys.Add(key); }

        static void Send(Func<Messages, MethodInfo> pick, object[] args)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                MethodInfo m = pick(MessagesOf(mb));
                if (m != null && mb.gameObject.activeInHierarchy)
                    m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
        }

        internal static List<GameObject> AllObjects { get { return s_Objects; } }
        internal static void Register(GameObject go) { s_Objects.Add(go); }
        internal static void Register(MonoBehaviour mb) { s_Behaviours.Add(mb); }

        // Awake at once once the engine has started and the object is active.
        internal static void AwakeIfReady(MonoBehaviour mb)
        {
            if (!s_Started || mb.m_Awoken || !mb.gameObject.activeInHierarchy) return;
            mb.m_Awoken = true;
            MethodInfo awake = MessagesOf(mb).Awake;
            if (awake != null) Call(mb, awake);
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Awoken || mb.m_Started || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                mb.m_Started = true;
                MethodInfo start = MessagesOf(mb).Start;
                if (start != null) Call(mb, start);
            }
        }

        static void Call(MonoBehaviour mb, MethodInfo m)
        {
            m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        static Messages MessagesOf(MonoBehaviour mb)
        {
            Type type = mb.GetType();
            if (!s_Messages.TryGetValue(type, out Messages m))
            {
                m = new Messages
                {
                    Awake = FindMethod(type, "Awake", 0),
                    Start = FindMethod(type, "Start", 0),
                    Update = FindMethod(type, "Update", 0),
                    Pause = FindMethod(type, "OnApplicationPause", 1),
                    Quit = FindMethod(type, "OnApplicationQuit", 0),
                };
                s_Messages[type] = m;
            }
            return m;
        }

        // The most derived method of that name and parameter count, whatever its access.
        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(kAnyInstance))
                    if (m.Name == name && m.GetParameters().Length == parameters) return m;
            return null;
        }

        // Runs the routine at once to its first yield. An inactive object cannot start one.
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine, m_Name = name };
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
                if (c.m_Owner == owner && (name == null || c.m_Name == name)) End(c);
        }

        static void Step(Coroutine c)
        {
            c.m_LastFrame = Time.frameCount;
            bool more = c.m_Routine.MoveNext();
            if (c.m_Done) return;       // stopped while it ran
            if (!more) { End(c); return; }
            c.m_Waiting = c.m_Routine.Current;
            if (c.m_Waiting is WaitForSeconds w) c.m_ResumeAt = s_Time + w.m_Seconds;
        }

        static void End(Coroutine c)
        {
            c.m_Done = true;
            s_Coroutines.Remove(c);
        }
    }
}
