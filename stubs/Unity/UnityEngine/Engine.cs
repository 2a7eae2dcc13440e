// Stand-in for the Unity engine's object model: scenes and objects live in memory, nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8 }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4 }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4 }

    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxEditor = 16 }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    /// <summary>The console of the stand-in is standard output.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("Log: " + message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception.GetType().Name + ": " + exception.Message);
    }

    public static class Application
    {
        /// <summary>
        /// The path is resolved against the process's working directory in this stub, whereas Unity
        /// gives the project's or player's data folder.
        /// </summary>
        public static string dataPath => Path.GetFullPath("Assets");
        /// <summary>A host setting: the editor host or the example sets it.</summary>
        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxEditor;
    }

    /// <summary>Reports the size and orientation that the example gives.</summary>
    public static class Screen
    {
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }

    public class Object
    {
        internal bool destroyed;
        public HideFlags hideFlags;
        public virtual string name { get; set; } = "";

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => !a || !b ? !a && !b : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public static Object Instantiate(Object original)
        {
            // Only a GameObject can be cloned in this stub: any other Object fails this cast,
            // while Unity also clones components and assets.
            var go = (GameObject)original;
            var table = new List<Object>();
            var copy = Serializer.ReadGameObject(Serializer.WriteGameObject(go, table), SceneManager.active, table, null);
            copy.name = go.name + "(Clone)";
            copy.prefabPath = Assets.PathOf(go) ?? go.prefabPath;
            return copy;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var copy = (GameObject)Instantiate(original);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        /// <summary>
        /// Destruction happens at once here, while Unity delays Destroy until the end of the
        /// current frame.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// No OnDisable or OnDestroy message is sent, and allowDestroyingAssets is never checked,
        /// while Unity sends both messages and refuses to destroy assets unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.transform.SetParent(null);
                go.scene?.roots.Remove(go);
                if (go.scene != null)
                {
                    go.scene.isDirty = true;
                }
                go.scene = null;
                foreach (var t in go.transform.children.ToList())
                {
                    DestroyImmediate(t.gameObject, allowDestroyingAssets);
                }
                go.components.ForEach(c => c.destroyed = true);
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        /// <summary>Calls a message method such as Awake or OnEnable, of any visibility, when the type has it.</summary>
        internal static void Message(object target, string method)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene scene;
        internal string prefabPath;
        private bool active = true;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, SceneManager.active) { }

        internal GameObject(string name, Scene scene)
        {
            this.name = name;
            AddComponent(typeof(Transform));
            this.scene = scene;
            scene?.roots.Add(this);
            if (scene != null)
            {
                scene.isDirty = true;
            }
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        /// <summary>
        /// Only the flag changes in this stub, while Unity also sends OnEnable or OnDisable and
        /// makes the children inactive in the hierarchy.
        /// </summary>
        public void SetActive(bool value) => active = value;
        public bool CompareTag(string tag) => this.tag == tag;

        public Component AddComponent(Type componentType)
        {
            // No Awake or OnEnable is sent to the new component here, unlike Unity's AddComponent.
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>Calls the named method on every MonoBehaviour of the object, as the player loop does.</summary>
        public void SendMessage(string methodName)
        {
            foreach (var c in components.OfType<MonoBehaviour>().ToList())
            {
                if (this)
                {
                    Message(c, methodName);
                }
            }
        }
    }

    public class Component : Object
    {
        [NonSerialized]
        public GameObject gameObject;
        public override string name { get => gameObject?.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    }

    /// <summary>Position and rotation are kept as given; no hierarchy maths is done.</summary>
    public class Transform : Component, IEnumerable
    {
        [SerializeField] private Vector3 m_LocalPosition;
        [SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] private Vector3 m_LocalScale = Vector3.one;
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion rotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Transform parent { get => parentTransform; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform newParent)
        {
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            else
            {
                gameObject.scene?.roots.Remove(gameObject);
            }
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
                gameObject.scene = newParent.gameObject.scene;
            }
            else
            {
                gameObject.scene?.roots.Add(gameObject);
            }
        }

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t?.children.FirstOrDefault(c => c.name == part);
            }
            return t;
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    public class MonoBehaviour : Behaviour { }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public bool orthographic;

        public static Camera main => SceneManager.active.All().Where(g => g.CompareTag("MainCamera")).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c);
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_Material;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        /// <summary>
        /// The getter returns the shared material itself, while Unity's material getter gives the
        /// renderer its own copy.
        /// </summary>
        public Material material { get => m_Material; set => m_Material = value; }
        public Material sharedMaterial { get => m_Material; set => m_Material = value; }
    }

    public class MeshRenderer : Renderer { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            // Only OnEnable is sent in this stub, while Unity calls Awake before OnEnable.
            Message(o, "OnEnable");
            return o;
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// This always returns a new Shader carrying the name, while Unity returns null for an
        /// unknown shader.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        [SerializeField] private string m_Shader;
        public Color color = Color.white;
        public Texture mainTexture;

        private Material() { }

        public Material(Shader shader)
        {
            m_Shader = shader?.name;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class AssetBundleManifest : Object { }

    /// <summary>
    /// Pixels are kept row by row. A texture loaded from an image asset is readable only when its
    /// importer (the .meta file beside it) says so.
    /// </summary>
    public class Texture2D : Texture
    {
        private Color32[] pixels;
        internal bool readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The format and mipChain arguments are ignored, and pixels are always kept as Color32.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
        }

        public Color32[] GetPixels32()
        {
            if (!readable)
            {
                throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts. You can make the texture readable in the Texture Import Settings.");
            }
            return (Color32[])pixels.Clone();
        }

        /// <summary>
        /// Neither readability nor the array's length is checked here, while Unity throws for a
        /// texture that is not readable or for an array that is too short.
        /// </summary>
        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();

        /// <summary>
        /// Apply does nothing here, while Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
            return true;
        }

        public byte[] EncodeToJPG(int quality = 75)
        {
            var rgb = pixels.SelectMany(p => new[] { p.r, p.g, p.b }).ToArray();
            using var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(rgb, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, quality);
            return stream.ToArray();
        }

        internal static Texture2D FromFile(string path)
        {
            var texture = new Texture2D(1, 1);
            texture.Load(path);
            return texture;
        }

        /// <summary>Reads the image file again, as a reimport does, keeping this object.</summary>
        internal void Load(string path)
        {
            var image = StbImageSharp.ImageResult.FromMemory(File.ReadAllBytes(path), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            Resize(image.Width, image.Height);
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color32(image.Data[4 * i], image.Data[4 * i + 1], image.Data[4 * i + 2], image.Data[4 * i + 3]);
            }
            readable = new JsonStore(path + ".meta").Get("isReadable", false);
        }
    }

    /// <summary>The device camera: its frames have the size that the example gives it.</summary>
    public class WebCamTexture : Texture
    {
        internal static int deviceWidth, deviceHeight;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public bool didUpdateThisFrame => isPlaying && deviceWidth > 0;
        public override int width => didUpdateThisFrame ? deviceWidth : 16;
        public override int height => didUpdateThisFrame ? deviceHeight : 16;
    }
}

namespace UnityEngine.SceneManagement
{
    public class Scene
    {
        public string name = "";
        public string path = "";
        /// <summary>Set when an object is created in or destroyed from the scene; saving clears it.</summary>
        public bool isDirty { get; internal set; }
        internal readonly List<GameObject> roots = new List<GameObject>();
        public GameObject[] GetRootGameObjects() => roots.ToArray();

        internal IEnumerable<GameObject> All() => roots.ToList().SelectMany(Tree);

        static IEnumerable<GameObject> Tree(GameObject g) => new[] { g }.Concat(g.transform.children.SelectMany(t => Tree(t.gameObject)));
    }

    public static class SceneManager
    {
        internal static Scene active = new Scene();
        public static Scene GetActiveScene() => active;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, Vulkan = 21 }
}
