// Stand-in for Unity's serialization and asset files: prefabs, scenes, materials, bundles and settings
// are small JSON files that the stand-in writes and reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Serializer
    {
        static readonly JsonSerializerOptions indented = new JsonSerializerOptions { WriteIndented = true };

        internal static string Text(JsonNode node) => node.ToJsonString(indented);

        internal static void WriteFile(string path, JsonNode node) => File.WriteAllText(path, Text(node));

        /// <summary>A GameObject with its hierarchy, or any other object with its type and fields.</summary>
        internal static JsonObject Write(Object o) =>
            o is GameObject go ? WriteGameObject(go, null) : new JsonObject { ["type"] = o.GetType().FullName, ["fields"] = WriteFields(o, null) };

        internal static Type FindType(string fullName) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);

        /// <summary>
        /// References to assets are written as their path. Other objects go into the table when one is
        /// given (a copy in memory shares them) and are dropped otherwise.
        /// </summary>
        internal static JsonObject WriteGameObject(GameObject go, List<Object> table)
        {
            var components = new JsonArray();
            foreach (var c in go.components)
            {
                components.Add(new JsonObject { ["type"] = c.GetType().FullName, ["hideFlags"] = (int)c.hideFlags, ["fields"] = WriteFields(c, table) });
            }
            return new JsonObject
            {
                ["name"] = go.name, ["tag"] = go.tag, ["active"] = go.activeSelf, ["components"] = components,
                ["children"] = new JsonArray(go.transform.children.Select(t => (JsonNode)WriteGameObject(t.gameObject, table)).ToArray())
            };
        }

        internal static GameObject ReadGameObject(JsonNode j, Scene scene, List<Object> table, Transform parent)
        {
            var go = new GameObject((string)j["name"], parent == null ? scene : null);
            go.tag = (string)j["tag"];
            go.SetActive((bool)j["active"]);
            if (parent != null)
            {
                go.transform.SetParent(parent);
            }
            foreach (var c in j["components"].AsArray())
            {
                var type = FindType((string)c["type"]);
                if (type == null)
                {
                    Debug.LogWarning("The referenced script (" + c["type"] + ") on " + go.name + " is missing!");
                    continue;
                }
                var component = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                ReadFields(component, c["fields"], table);
                component.hideFlags = (HideFlags)(int)c["hideFlags"];
            }
            foreach (var child in j["children"].AsArray())
            {
                ReadGameObject(child, scene, table, go.transform);
            }
            return go;
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    {
                        yield return f;
                    }
                }
            }
        }

        internal static JsonObject WriteFields(object o, List<Object> table)
        {
            var j = new JsonObject();
            foreach (var f in Fields(o.GetType()))
            {
                j[f.Name] = Write(f.GetValue(o), f.FieldType, table);
            }
            return j;
        }

        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments().FirstOrDefault() ?? typeof(object);

        static JsonNode Write(object v, Type t, List<Object> table)
        {
            if (v == null)
            {
                return null;
            }
            if (v is Object o)
            {
                string path = Assets.PathOf(o);
                if (!o || path == null && table == null)
                {
                    return null;
                }
                if (path != null)
                {
                    return new JsonObject { ["asset"] = path };
                }
                table.Add(o);
                return new JsonObject { ["object"] = table.Count - 1 };
            }
            if (t.IsPrimitive || t.IsEnum || v is string)
            {
                return JsonSerializer.SerializeToNode(v, t);
            }
            if (v is IList list)
            {
                return new JsonArray(list.Cast<object>().Select(e => Write(e, ElementType(t), table)).ToArray());
            }
            // Any class-typed field is written out with its own fields here, even without
            // [Serializable], which Unity requires before it serializes a field of a custom class.
            return WriteFields(v, table);
        }

        internal static void ReadFields(object o, JsonNode j, List<Object> table)
        {
            foreach (var f in Fields(o.GetType()))
            {
                if (j is JsonObject jo && jo.TryGetPropertyValue(f.Name, out var n))
                {
                    f.SetValue(o, Read(n, f.FieldType, table));
                }
            }
        }

        static object Read(JsonNode n, Type t, List<Object> table)
        {
            if (n == null)
            {
                // A null or missing value leaves a class-typed field null, where Unity's
                // serializer fills a field of a serializable class with a new instance.
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return n["asset"] != null ? Assets.Load((string)n["asset"], t) : table[(int)n["object"]];
            }
            if (t.IsPrimitive || t.IsEnum || t == typeof(string))
            {
                return n.Deserialize(t);
            }
            if (typeof(IList).IsAssignableFrom(t))
            {
                var items = n.AsArray().Select(e => Read(e, ElementType(t), table)).ToArray();
                var list = t.IsArray ? Array.CreateInstance(ElementType(t), items.Length) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Length; i++)
                {
                    if (t.IsArray)
                    {
                        list[i] = items[i];
                    }
                    else
                    {
                        list.Add(items[i]);
                    }
                }
                return list;
            }
            var value = Activator.CreateInstance(t, true);
            ReadFields(value, n, table);
            return value;
        }
    }

    /// <summary>
    /// The stand-in's asset files, by path relative to the project folder. A loaded asset stays the same
    /// object until its file changes.
    /// </summary>
    internal static class Assets
    {
        static readonly Dictionary<string, (Object asset, DateTime time)> cache = new Dictionary<string, (Object, DateTime)>();

        internal static void Reset() => cache.Clear();

        /// <summary>
        /// Only assets loaded or saved since the last Reset have a path here, where Unity's
        /// AssetDatabase gives the path of any asset in the project.
        /// </summary>
        internal static string PathOf(Object o) => cache.Where(e => ReferenceEquals(e.Value.asset, o)).Select(e => e.Key).FirstOrDefault();

        internal static void Forget(string path)
        {
            foreach (var key in cache.Keys.Where(k => k == path || k.StartsWith(path + "/")).ToList())
            {
                cache.Remove(key);
            }
        }

        /// <summary>
        /// Only these three extensions load as textures; Unity also imports other image formats,
        /// such as tga, psd, bmp and exr, as textures.
        /// </summary>
        internal static bool IsImage(string path) => new[] { ".png", ".jpg", ".jpeg" }.Contains(Path.GetExtension(path).ToLowerInvariant());

        internal static Object Load(string path, Type type)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            var time = File.GetLastWriteTimeUtc(path);
            if (!cache.TryGetValue(path, out var entry) || entry.time != time)
            {
                try
                {
                    entry = (Read(path), time);
                }
                catch (Exception e) when (e is JsonException || e is InvalidOperationException)
                {
                    Debug.LogError("Could not read asset " + path + ": " + e.Message);
                    return null;
                }
                entry.asset.name = Path.GetFileNameWithoutExtension(path);
                cache[path] = entry;
            }
            return type.IsInstanceOfType(entry.asset) ? entry.asset : null;
        }

        static Object Read(string path)
        {
            if (IsImage(path))
            {
                return Texture2D.FromFile(path);
            }
            var j = JsonNode.Parse(File.ReadAllText(path));
            if (j["components"] != null)
            {
                return Serializer.ReadGameObject(j, null, null, null);
            }
            var o = (Object)Activator.CreateInstance(Serializer.FindType((string)j["type"]), true);
            Serializer.ReadFields(o, j["fields"], null);
            return o;
        }

        /// <summary>Writes a prefab, material or other asset and keeps the object as that asset.</summary>
        internal static void Save(Object o, string path)
        {
            Serializer.WriteFile(path, Serializer.Write(o));
            o.name = Path.GetFileNameWithoutExtension(path);
            cache[path] = (o, File.GetLastWriteTimeUtc(path));
        }

        /// <summary>Reads an image asset again into the same texture, as a reimport does.</summary>
        internal static void Reimport(string path)
        {
            if (cache.TryGetValue(path, out var entry) && entry.asset is Texture2D texture && File.Exists(path))
            {
                texture.Load(path);
                cache[path] = (texture, File.GetLastWriteTimeUtc(path));
            }
        }
    }

    /// <summary>A small JSON file of settings that outlasts a run.</summary>
    internal sealed class JsonStore
    {
        readonly string path;
        JsonObject data;

        internal JsonStore(string path)
        {
            this.path = path;
        }

        JsonObject Data => data ??= File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();

        internal bool Has(string key) => Data.ContainsKey(key);

        static readonly JsonSerializerOptions names = new JsonSerializerOptions { Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() } };

        internal T Get<T>(string key, T defaultValue) => Data[key] is JsonNode n ? n.Deserialize<T>(names) : defaultValue;

        internal void Set<T>(string key, T value)
        {
            Data[key] = JsonSerializer.SerializeToNode(value, names);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            Serializer.WriteFile(path, Data);
        }

        internal void Reset() => data = null;
    }
}
