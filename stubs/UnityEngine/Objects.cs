// Stand-in for the engine (UnityEngine): objects and components. GameObject, Component, Transform with its
// parent chain, and the plain components the game uses (camera, audio source, mesh, renderer, material,
// text asset, particles). Nothing is drawn or played; each keeps its state.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        string m_Name;
        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        // Copies a GameObject with its components (each one a memberwise copy pointed at the copy),
        // keeping the original's active flag, placed at position and rotation.
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            // Only a GameObject can be copied here, since any other Object fails this cast, and
            // child transforms are not copied. Unity also copies a component with its object and
            // copies the whole child hierarchy.
            GameObject src = (GameObject)original;
            GameObject copy = new GameObject(src.name + "(Clone)");
            copy.m_ActiveSelf = src.m_ActiveSelf;
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.transform.localScale = src.transform.localScale;
            List<MonoBehaviour> added = new List<MonoBehaviour>();
            foreach (Component c in src.m_Components)
            {
                if (c is Transform) continue;
                Component clone = c.CloneFor(copy);
                copy.m_Components.Add(clone);
                if (clone is MonoBehaviour mb) { Engine.Register(mb); added.Add(mb); }
            }
            foreach (MonoBehaviour mb in added) Engine.AwakeIfReady(mb);
            return copy;
        }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            Transform t = new Transform();
            t.gameObject = this;
            m_Components.Add(t);
            Engine.Register(this);
        }

        public Transform transform { get { return (Transform)m_Components[0]; } }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get { Transform p = transform.parent; return m_ActiveSelf && (p == null || p.gameObject.activeInHierarchy); }
        }

        // An object that stops being active in the hierarchy loses its coroutines (and its children's);
        // one that becomes active gets Awake for the behaviours that have not had it yet.
        public void SetActive(bool value)
        {
            // No OnEnable or OnDisable is sent here, unlike Unity, which sends them to enabled
            // behaviours when the object's active state in the hierarchy changes.
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was && !now) ForTree(mb => Engine.StopCoroutines(mb, null));
            if (!was && now) ForTree(Engine.AwakeIfReady);
        }

        void ForTree(System.Action<MonoBehaviour> action)
        {
            foreach (Component c in m_Components.ToArray())
                if (c is MonoBehaviour mb) action(mb);
            foreach (Transform child in transform.m_Children.ToArray())
                child.gameObject.ForTree(action);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb) { Engine.Register(mb); Engine.AwakeIfReady(mb); }
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in m_Components)
                if (c is T t) return t;
            return null;
        }

        // The first object active in the hierarchy with that name, else null.
        public static GameObject Find(string name)
        {
            // Only an exact name matches here, unlike Unity, which also reads a name with slashes
            // as a path through the hierarchy.
            foreach (GameObject go in Engine.AllObjects)
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }

        internal virtual Component CloneFor(GameObject owner)
        {
            Component c = (Component)MemberwiseClone();
            c.gameObject = owner;
            return c;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    // World values follow the parent chain: position = parent.position + parent.rotation * (parent scale * local).
    public sealed class Transform : Component
    {
        internal readonly List<Transform> m_Children = new List<Transform>();
        Transform m_Parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return m_Parent == null ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.position + m_Parent.rotation * Vector3.Scale(m_Parent.lossyScale, localPosition); }
            set
            {
                if (m_Parent == null) { localPosition = value; return; }
                Vector3 v = Quaternion.Inverse(m_Parent.rotation) * (value - m_Parent.position);
                Vector3 s = m_Parent.lossyScale;
                localPosition = new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
            }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? localRotation : m_Parent.rotation * localRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        // Setting the parent keeps the world position, rotation and scale.
        public Transform parent
        {
            get { return m_Parent; }
            set
            {
                Vector3 pos = position;
                Quaternion rot = rotation;
                Vector3 scale = lossyScale;
                if (m_Parent != null) m_Parent.m_Children.Remove(this);
                m_Parent = value;
                if (value != null) value.m_Children.Add(this);
                position = pos;
                rotation = rot;
                Vector3 ps = value == null ? Vector3.one : value.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
        }

        internal override Component CloneFor(GameObject owner) { throw new System.InvalidOperationException("a Transform is not copied"); }
    }

    public enum TransparencySortMode { Default, Perspective, Orthographic }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public TransparencySortMode transparencySortMode { get; set; }
    }

    // Plays nothing: it only knows whether it is playing and at what volume.
    public sealed class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop is called, unlike Unity, where it turns false once a
        /// non-looping clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        internal Material(string name) { this.name = name; }
        public Material(Material source) { name = source.name; color = source.color; }
    }

    public sealed class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
    }

    public sealed class MeshFilter : Component
    {
        /// <summary>
        /// mesh and sharedMesh both read and write this one field, unlike Unity, where reading mesh
        /// swaps in a copy of the shared mesh.
        /// </summary>
        Mesh m_Mesh;
        // A mesh is made on the first read when none was set.
        public Mesh mesh { get { return m_Mesh ?? (m_Mesh = new Mesh { name = gameObject.name }); } set { m_Mesh = value; } }
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); }
        }
        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { m_Materials = new Material[] { value }; }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class ParticleRenderer : Renderer
    {
        public float maxParticleSize { get; set; } = 0.25f;
    }

    public sealed class ParticleEmitter : Component
    {
        public float maxSize { get; set; } = 0.1f;
        public Vector3 worldVelocity { get; set; }
        public Vector3 rndVelocity { get; set; }
    }

    // The five colours over a particle's life; read and written as copies, so copies of an object never share them.
    public sealed class ParticleAnimator : Component
    {
        Color[] m_Colors = { Color.white, Color.white, Color.white, Color.white, Color.white };
        public Color[] colorAnimation
        {
            get { return (Color[])m_Colors.Clone(); }
            set { m_Colors = (Color[])value.Clone(); }
        }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform
    {
        /// <summary>
        /// Only logs here, unlike Unity, where this sets whether Game Center shows its own banner
        /// when an achievement completes.
        /// </summary>
        public static void ShowDefaultAchievementCompletionBanner(bool value)
        {
            Debug.Log("GameCenter: achievement completion banner " + (value ? "on" : "off"));
        }
    }
}
