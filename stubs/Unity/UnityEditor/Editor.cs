// Stand-in for the Unity editor's scripting API (UnityEditor, UnityEditor.SceneManagement): settings,
// prefs and tags outlast a run as small files in the project folder; dialogs and progress bars print.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public enum BuildTarget { StandaloneOSX = 2, StandaloneWindows = 5, iOS = 9, Android = 13, StandaloneLinux64 = 24 }

    public enum BuildTargetGroup { Unknown = 0, Standalone = 1, iOS = 4, Android = 7 }

    public enum ApiCompatibilityLevel { NET_2_0 = 1, NET_2_0_Subset = 2, NET_4_6 = 3, NET_Standard_2_0 = 6 }

    public enum PrefabType { None = 0, Prefab = 1, PrefabInstance = 3 }

    public enum BuildAssetBundleOptions { None = 0 }

    public enum TextureImporterNPOTScale { None = 0, ToNearest = 1, ToLarger = 2, ToSmaller = 3 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InitializeOnLoadAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MenuItem : Attribute
    {
        public string menuItem;
        /// <summary>
        /// isValidateFunction and priority are ignored here; Unity uses them for validation methods
        /// and menu order.
        /// </summary>
        public MenuItem(string itemName, bool isValidateFunction = false, int priority = 0) { menuItem = itemName; }
    }

    public static class EditorApplication
    {
        public delegate void CallbackFunction();
        public static CallbackFunction update;
        /// <summary>Set by a script or DLL import: scripts reload at the next update.</summary>
        internal static bool reloadPending;
    }

    /// <summary>The project's settings, kept in ProjectSettings/ProjectSettings.json.</summary>
    internal static class Project
    {
        internal static readonly JsonStore settings = new JsonStore("ProjectSettings/ProjectSettings.json");
        internal static readonly JsonStore prefs = new JsonStore("Library/EditorPrefs.json");
        internal static readonly Queue<string> answers = new Queue<string>();

        /// <summary>Opens the current folder as the project: what was in memory is dropped.</summary>
        internal static void Open()
        {
            settings.Reset();
            prefs.Reset();
            answers.Clear();
            Assets.Reset();
            SceneManager.active = new Scene();
            EditorSceneManager.NewScene(NewSceneSetup.DefaultGameObjects);
            Selection.activeObject = null;
            EditorWindow.windows.Clear();
            GUIRecord.Clear();
            EditorApplication.update = null;
            EditorApplication.reloadPending = false;
            EditorUserBuildSettings.activeBuildTargetChanged = null;
        }
    }

    public static class EditorUserBuildSettings
    {
        public static Action activeBuildTargetChanged;

        public static BuildTarget activeBuildTarget => Project.settings.Get("activeBuildTarget", BuildTarget.StandaloneLinux64);

        /// <summary>
        /// Derived here from the active target; in Unity the selected group is a setting of its own
        /// that can be set.
        /// </summary>
        public static BuildTargetGroup selectedBuildTargetGroup =>
            activeBuildTarget == BuildTarget.Android ? BuildTargetGroup.Android : activeBuildTarget == BuildTarget.iOS ? BuildTargetGroup.iOS : BuildTargetGroup.Standalone;

        /// <summary>
        /// Always succeeds and calls activeBuildTargetChanged at once; Unity returns false when
        /// support for the target isn't installed.
        /// </summary>
        public static bool SwitchActiveBuildTarget(BuildTargetGroup targetGroup, BuildTarget target)
        {
            Project.settings.Set("activeBuildTarget", target);
            Console.WriteLine("Switched active build target to " + target);
            activeBuildTargetChanged?.Invoke();
            return true;
        }
    }

    public static class PlayerSettings
    {
        public static ApiCompatibilityLevel GetApiCompatibilityLevel(BuildTargetGroup group) => Project.settings.Get("apiCompatibilityLevel." + group, ApiCompatibilityLevel.NET_4_6);
        public static void SetApiCompatibilityLevel(BuildTargetGroup group, ApiCompatibilityLevel level) => Project.settings.Set("apiCompatibilityLevel." + group, level);
        public static void SetUseDefaultGraphicsAPIs(BuildTarget target, bool automatic) => Project.settings.Set("useDefaultGraphicsAPIs." + target, automatic);
        public static void SetGraphicsAPIs(BuildTarget target, GraphicsDeviceType[] apis) => Project.settings.Set("graphicsAPIs." + target, apis.Select(a => a.ToString()).ToArray());
    }

    /// <summary>Kept in Library/EditorPrefs.json of the project folder.</summary>
    public static class EditorPrefs
    {
        /// <summary>
        /// Unity keeps these prefs per user across all projects, not in one project's folder.
        /// </summary>
        public static bool HasKey(string key) => Project.prefs.Has(key);
        public static bool GetBool(string key, bool defaultValue = false) => Project.prefs.Get(key, defaultValue);
        public static void SetBool(string key, bool value) => Project.prefs.Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Project.prefs.Get(key, defaultValue);
        public static void SetString(string key, string value) => Project.prefs.Set(key, value);
    }

    /// <summary>A dialog returns the answer the host was given, the first button unless told otherwise.</summary>
    public static class EditorUtility
    {
        static bool progressShown;

        public static bool DisplayDialog(string title, string message, string ok, string cancel = "")
        {
            // A queued answer equal to the cancel text or to "second" picks the cancel button; any
            // other answer picks ok.
            string answer = Project.answers.Count > 0 ? Project.answers.Dequeue() : ok;
            bool result = answer != cancel && answer != "second";
            Console.WriteLine("Dialog '" + title + "': " + message + " [" + ok + "]" + (cancel != "" ? " [" + cancel + "]" : "") + " -> " + (result ? ok : cancel));
            return result;
        }

        public static void DisplayProgressBar(string title, string info, float progress)
        {
            progressShown = true;
            Console.WriteLine("Progress '" + title + "': " + info + " " + Math.Round(progress * 100) + "%");
        }

        /// <summary>
        /// Always returns false here; Unity returns true when the user presses Cancel.
        /// </summary>
        public static bool DisplayCancelableProgressBar(string title, string info, float progress)
        {
            DisplayProgressBar(title, info, progress);
            return false;
        }

        public static void ClearProgressBar()
        {
            if (progressShown)
            {
                Console.WriteLine("Progress bar cleared");
            }
            progressShown = false;
        }

        /// <summary>
        /// Empty here; Unity marks the object as changed so it gets saved.
        /// </summary>
        public static void SetDirty(Object target) { }
    }

    public static class FileUtil
    {
        public static bool DeleteFileOrDirectory(string path)
        {
            Assets.Forget(path);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
                return true;
            }
            bool found = File.Exists(path);
            File.Delete(path);
            return found;
        }

        public static void ReplaceFile(string src, string dst)
        {
            Assets.Forget(dst);
            File.Copy(src, dst, true);
        }
    }

    public static class Selection
    {
        public static Object activeObject { get; set; }
        public static GameObject activeGameObject { get => activeObject as GameObject; set => activeObject = value; }
    }

    /// <summary>The project's tags, kept in ProjectSettings/TagManager.asset.</summary>
    internal class TagManager : Object
    {
        public List<string> tags = new List<string>();
    }

    public static class AssetDatabase
    {
        /// <summary>
        /// Refresh and SaveAssets do nothing here; Unity imports changed files and writes unsaved
        /// assets to disk.
        /// </summary>
        public static void Refresh() { }

        public static void SaveAssets() { }

        /// <summary>Importing a script or DLL reloads the scripts at the next update; an image is read again.</summary>
        public static void ImportAsset(string path)
        {
            Console.WriteLine("Imported " + path);
            if (path.EndsWith(".cs") || path.EndsWith(".dll"))
            {
                EditorApplication.reloadPending = true;
            }
            Assets.Reimport(path);
        }

        public static Object LoadAssetAtPath(string assetPath, Type type) => Assets.Load(assetPath, type);

        /// <summary>
        /// Returns at most the main asset; Unity also returns the asset's sub-assets.
        /// </summary>
        public static Object[] LoadAllAssetsAtPath(string assetPath)
        {
            if (assetPath == "ProjectSettings/TagManager.asset" && !File.Exists(assetPath))
            {
                Directory.CreateDirectory("ProjectSettings");
                Assets.Save(new TagManager(), assetPath);
            }
            var asset = Assets.Load(assetPath, typeof(Object));
            return asset ? new[] { asset } : new Object[0];
        }

        public static void CreateAsset(Object asset, string path)
        {
            Assets.Save(asset, path);
            Console.WriteLine("Created asset " + path);
        }

        public static string GetAssetPath(Object assetObject) => Assets.PathOf(assetObject) ?? "";

        public static bool CopyAsset(string path, string newPath)
        {
            if (!File.Exists(path) || !Directory.Exists(Path.GetDirectoryName(newPath)))
            {
                return false;
            }
            File.Copy(path, newPath, true);
            return true;
        }
    }

    public class AssetImporter
    {
        internal string assetPath;

        public static AssetImporter GetAtPath(string path) =>
            !File.Exists(path) ? null : Assets.IsImage(path) ? new TextureImporter { assetPath = path } : new AssetImporter { assetPath = path };
    }

    /// <summary>Its settings are kept in the .meta file beside the image and apply on the next import.</summary>
    public class TextureImporter : AssetImporter
    {
        JsonStore Meta => new JsonStore(assetPath + ".meta");
        public bool isReadable { get => Meta.Get("isReadable", false); set => Meta.Set("isReadable", value); }
        public TextureImporterNPOTScale npotScale { get => Meta.Get("npotScale", TextureImporterNPOTScale.ToNearest); set => Meta.Set("npotScale", value); }
    }

    public static class PrefabUtility
    {
        public static PrefabType GetPrefabType(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            return go == null ? PrefabType.None : Assets.PathOf(go) != null ? PrefabType.Prefab : go.prefabPath != null ? PrefabType.PrefabInstance : PrefabType.None;
        }

        /// <summary>Writes the object as a prefab asset and returns that asset; the object becomes its instance.</summary>
        public static GameObject CreatePrefab(string path, GameObject go)
        {
            // Unity's CreatePrefab without ConnectToPrefab leaves the scene object unconnected;
            // setting prefabPath here connects it.
            Serializer.WriteFile(path, Serializer.Write(go));
            Assets.Forget(path);
            go.prefabPath = path;
            return (GameObject)Assets.Load(path, typeof(GameObject));
        }
    }

    public struct AssetBundleBuild
    {
        public string assetBundleName;
        public string[] assetNames;
    }

    public static class BuildPipeline
    {
        /// <summary>Each bundle file holds its assets as they stand in memory.</summary>
        public static AssetBundleManifest BuildAssetBundles(string outputPath, AssetBundleBuild[] builds, BuildAssetBundleOptions options, BuildTarget targetPlatform)
        {
            foreach (var build in builds)
            {
                var assets = new JsonObject();
                foreach (var name in build.assetNames)
                {
                    assets[name] = Serializer.Write(Assets.Load(name, typeof(Object)));
                }
                Serializer.WriteFile(Path.Combine(outputPath, build.assetBundleName), new JsonObject { ["target"] = targetPlatform.ToString(), ["assets"] = assets });
                Console.WriteLine("Built asset bundle " + build.assetBundleName + " for " + targetPlatform);
            }
            // Unity also writes a .manifest file per bundle and returns a filled manifest; this
            // one is empty.
            return new AssetBundleManifest();
        }
    }

    public static class ProjectWindowUtil
    {
        /// <summary>A name already taken gets a number: "New T 1.asset" and so on.</summary>
        public static void CreateAsset(Object asset, string pathName)
        {
            // Unity creates the asset in the folder selected in the Project window and lets the
            // user rename it first; here it goes straight under Assets.
            string path = "Assets/" + pathName;
            for (int i = 1; File.Exists(path); i++)
            {
                path = "Assets/" + Path.GetFileNameWithoutExtension(pathName) + " " + i + Path.GetExtension(pathName);
            }
            AssetDatabase.CreateAsset(asset, path);
        }
    }

    public class SerializedObject
    {
        public Object targetObject { get; }

        public SerializedObject(Object obj)
        {
            targetObject = obj;
        }

        public SerializedProperty FindProperty(string propertyPath) => SerializedProperty.Of(targetObject, propertyPath);

        public void Update() { }

        /// <summary>Changes are made in place; an asset is written back to its file.</summary>
        public bool ApplyModifiedProperties()
        {
            string path = Assets.PathOf(targetObject);
            if (path != null && !(targetObject is GameObject))
            {
                Assets.Save(targetObject, path);
            }
            // Returns true even when nothing changed; Unity returns true only when there were
            // changes.
            return true;
        }
    }

    public class SerializedProperty
    {
        readonly object owner;
        readonly System.Reflection.FieldInfo fieldInfo;
        readonly System.Collections.IList list;
        readonly int index;
        public string name { get; }

        SerializedProperty(object owner, System.Reflection.FieldInfo field, System.Collections.IList list, int index, string name)
        {
            this.owner = owner;
            fieldInfo = field;
            this.list = list;
            this.index = index;
            this.name = name;
        }

        internal static SerializedProperty Of(object owner, string name)
        {
            for (var t = owner?.GetType(); t != null; t = t.BaseType)
            {
                // Any instance field is found, private ones too; Unity finds only serialized
                // fields, public or marked SerializeField.
                var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    return new SerializedProperty(owner, f, null, 0, name);
                }
            }
            return null;
        }

        internal object value
        {
            get => list != null ? list[index] : fieldInfo.GetValue(owner);
            set
            {
                if (list != null)
                {
                    list[index] = value;
                }
                else
                {
                    fieldInfo.SetValue(owner, value);
                }
            }
        }

        /// <summary>
        /// Unity turns the field name into a readable label, such as "My Field" for myField; here
        /// the raw name is used.
        /// </summary>
        public string displayName => name;
        public string stringValue { get => value as string; set => this.value = value; }
        public Object objectReferenceValue { get => value as Object; set => this.value = value; }
        public int arraySize => (value as System.Collections.IList)?.Count ?? 0;
        public SerializedProperty GetArrayElementAtIndex(int i) => new SerializedProperty(null, null, (System.Collections.IList)value, i, "Element " + i);
        public SerializedProperty FindPropertyRelative(string relativePropertyPath) => Of(value, relativePropertyPath);

        Type type => list != null ? list.GetType().GetGenericArguments()[0] : fieldInfo.FieldType;

        /// <summary>
        /// A new element copies the one at the index (a serializable class field by field, object
        /// references shared), or is empty in an empty list.
        /// </summary>
        public void InsertArrayElementAtIndex(int i)
        {
            var l = (System.Collections.IList)value;
            var type = l.GetType().GetGenericArguments()[0];
            var copy = i < l.Count ? l[i] : type == typeof(string) ? "" : Activator.CreateInstance(type, true);
            l.Insert(i, copy is Object || copy is string || copy == null ? copy : memberwiseClone.Invoke(copy, null));
        }

        static readonly System.Reflection.MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        /// <summary>
        /// An asset path put in the object field drawn for this property (a serializable class's object
        /// fields); an empty or unknown path empties the field.
        /// </summary>
        internal void SetAsset(string path)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                value = AssetDatabase.LoadAssetAtPath(path, type);
                return;
            }
            foreach (var f in type.GetFields().Where(f => typeof(Object).IsAssignableFrom(f.FieldType)))
            {
                Of(value, f.Name).SetAsset(path);
            }
        }

        /// <summary>The value as the inspector shows it.</summary>
        internal string Describe()
        {
            var v = value;
            if (v is Object o || v == null)
            {
                return v == null || !(Object)v ? "None" : ((Object)v).name;
            }
            if (v is string || v.GetType().IsPrimitive || v.GetType().IsEnum)
            {
                return v.ToString();
            }
            return string.Join(", ", v.GetType().GetFields().Select(f => f.Name + ": " + Of(v, f.Name).Describe()));
        }
    }
}

namespace UnityEditor.SceneManagement
{
    public enum NewSceneSetup { EmptyScene = 0, DefaultGameObjects = 1 }

    public static class EditorSceneManager
    {
        /// <summary>
        /// Each scene with unsaved changes asks Save, Don't Save or Cancel: the host's answer, else Save.
        /// Save writes a scene that has a path; Cancel returns false.
        /// </summary>
        public static bool SaveModifiedScenesIfUserWantsTo(Scene[] scenes)
        {
            foreach (var scene in scenes.Where(s => s.isDirty))
            {
                string answer = Project.answers.Count > 0 ? Project.answers.Dequeue() : "Save";
                Console.WriteLine("Dialog 'Scene(s) Have Been Modified': Do you want to save the changes you made in " + (scene.path == "" ? "Untitled" : scene.path) + "? [Save] [Don't Save] [Cancel] -> " + answer);
                if (answer == "Cancel")
                {
                    return false;
                }
                // An untitled scene answered Save is not written here; Unity opens a save dialog
                // for it.
                if (answer == "Save" && scene.path != "")
                {
                    SaveScene(scene, scene.path);
                }
            }
            return true;
        }

        public static Scene NewScene(NewSceneSetup setup)
        {
            SceneManager.active = new Scene();
            // Unity's DefaultGameObjects also adds a Directional Light; only the camera is made
            // here.
            if (setup == NewSceneSetup.DefaultGameObjects)
            {
                var camera = new GameObject("Main Camera");
                camera.tag = "MainCamera";
                camera.AddComponent<Camera>();
            }
            SceneManager.active.isDirty = false;
            return SceneManager.active;
        }

        public static bool SaveScene(Scene scene, string dstScenePath)
        {
            var roots = new JsonArray(scene.roots.Select(g => (JsonNode)Serializer.WriteGameObject(g, null)).ToArray());
            Serializer.WriteFile(dstScenePath, new JsonObject { ["roots"] = roots });
            scene.path = dstScenePath;
            scene.isDirty = false;
            scene.name = Path.GetFileNameWithoutExtension(dstScenePath);
            Console.WriteLine("Saved scene " + dstScenePath);
            return true;
        }
    }
}
