// Stand-in for the Unity Editor program: opens the current folder as the project, runs the
// [InitializeOnLoad] classes of the project's scripts, then typed commands (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public class Host
{
    static readonly Assembly[] scripts = { typeof(LoadCraftAR).Assembly, typeof(CraftARSDK).Assembly };
    static readonly HashSet<Type> loaded = new HashSet<Type>();
    readonly List<(Component component, Editor editor)> inspectors = new List<(Component, Editor)>();

    public static void Main(string[] args)
    {
        var host = new Host();
        int i = 0;
        for (; i + 1 < args.Length && args[i] == "-e"; i += 2)
        {
            host.Execute(args[i + 1]);
        }
        host.Open();
        var input = i < args.Length ? new StreamReader(args[i]) : Console.In;
        for (string line; (line = input.ReadLine()) != null && host.Execute(line);)
        {
        }
    }

    /// <summary>Drops what an earlier project left in memory; commands given now run before the project opens.</summary>
    public Host()
    {
        Project.Open();
    }

    public void Open()
    {
        Console.WriteLine("Opened project " + Directory.GetCurrentDirectory());
        Reload();
        Update();
    }

    /// <summary>A script reload: editor callbacks are reset and each [InitializeOnLoad] static constructor runs again.</summary>
    void Reload()
    {
        // Unlike a Unity domain reload, which starts scripts from fresh static state, this clears
        // only these two callbacks and reruns the [InitializeOnLoad] static constructors, so other
        // static fields of the scripts keep their values.
        EditorApplication.update = null;
        EditorUserBuildSettings.activeBuildTargetChanged = null;
        foreach (var type in scripts.SelectMany(a => a.GetTypes()).Where(t => t.IsDefined(typeof(InitializeOnLoadAttribute))))
        {
            if (loaded.Add(type))
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
            else
            {
                // Reflection runs a static constructor only once, so it is called as a plain method.
                unsafe
                {
                    ((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())();
                }
            }
        }
        foreach (var window in EditorWindow.windows.ToList())
        {
            Object.Message(window, "OnEnable");
        }
    }

    /// <summary>
    /// The editor update runs only after each command and about every 20 ms during wait, whereas
    /// the Unity Editor keeps calling EditorApplication.update on its own; time-based editor code
    /// advances only at those points.
    /// </summary>
    void Update()
    {
        EditorApplication.update?.Invoke();
        if (EditorApplication.reloadPending)
        {
            EditorApplication.reloadPending = false;
            Console.WriteLine("Scripts reloaded");
            Reload();
        }
    }

    /// <summary>Runs one command, then one editor update; false once the host is told to quit.</summary>
    public bool Execute(string line)
    {
        line = line.Trim();
        if (line == "" || line.StartsWith("#"))
        {
            return true;
        }
        Console.WriteLine("> " + line);
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space), arg = space < 0 ? "" : line.Substring(space + 1).Trim();
        int eq = arg.IndexOf('=');
        string label = eq < 0 ? arg : arg.Substring(0, eq).Trim(), value = eq < 0 ? "" : arg.Substring(eq + 1).Trim();
        try
        {
            switch (command)
            {
                case "menu":
                    var item = scripts.SelectMany(a => a.GetTypes()).SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                        .FirstOrDefault(m => m.GetCustomAttribute<MenuItem>()?.menuItem == arg) ?? throw new ArgumentException("No menu item " + arg);
                    item.Invoke(null, null);
                    break;
                case "call":
                    Call(arg);
                    break;
                case "set":
                    string name = arg.Split(' ')[0];
                    Set(name, arg.Substring(name.Length).Trim());
                    break;
                case "press":
                    var wizard = EditorWindow.windows.OfType<ScriptableWizard>().LastOrDefault() ?? throw new InvalidOperationException("No wizard is open");
                    if (!wizard.isValid)
                    {
                        Console.WriteLine("[" + wizard.createButtonName + "] is disabled: " + wizard.errorString);
                        break;
                    }
                    wizard.Close();
                    Object.Message(wizard, "OnWizardCreate");
                    break;
                case "select":
                    Select(arg);
                    break;
                case "click":
                    GUIRecord.clicks.Add(arg);
                    Draw(false);
                    break;
                case "type":
                case "toggle":
                case "choose":
                    GUIRecord.inputs[label] = value;
                    Draw(false);
                    break;
                case "show":
                    Draw(true);
                    break;
                case "hierarchy":
                    SceneManager.GetActiveScene().GetRootGameObjects().ToList().ForEach(g => Print(g, ""));
                    break;
                case "wait":
                    var end = DateTime.Now.AddMilliseconds(int.Parse(arg));
                    while (DateTime.Now < end)
                    {
                        Update();
                        Thread.Sleep(20);
                    }
                    break;
                case "answer":
                    Project.answers.Enqueue(arg);
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("Unknown command " + command);
                    break;
            }
        }
        catch (Exception e)
        {
            e = e is TargetInvocationException ? e.InnerException : e;
            Console.WriteLine("Failed: " + e.GetType().Name + ": " + e.Message);
        }
        Update();
        return true;
    }

    static Type FindType(string name) =>
        AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.FullName == name || t.Name == name)
        ?? throw new ArgumentException("No type " + name);

    static object Convert(string text, Type type)
    {
        if (typeof(Object).IsAssignableFrom(type))
        {
            return AssetDatabase.LoadAssetAtPath(text, type) ?? throw new ArgumentException("No asset at " + text);
        }
        return type.IsEnum ? Enum.Parse(type, text, true) : System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>Type.Method, Type.Method&lt;TypeArgument&gt;, followed by the arguments.</summary>
    static void Call(string arg)
    {
        var words = arg.Split(' ');
        string target = words[0], typeArgument = null;
        if (target.EndsWith(">"))
        {
            typeArgument = target.Substring(target.IndexOf('<') + 1).TrimEnd('>');
            target = target.Substring(0, target.IndexOf('<'));
        }
        var type = FindType(target.Substring(0, target.LastIndexOf('.')));
        var args = words.Skip(1).ToArray();
        var method = type.GetMethods(BindingFlags.Static | BindingFlags.Public)
            .FirstOrDefault(m => m.Name == target.Substring(target.LastIndexOf('.') + 1) && m.GetParameters().Length == args.Length) ?? throw new ArgumentException("No method " + target);
        if (typeArgument != null)
        {
            method = method.MakeGenericMethod(FindType(typeArgument));
        }
        method.Invoke(null, method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray());
    }

    /// <summary>A field of the open wizard (which then updates), or a public static field or property.</summary>
    static void Set(string name, string text)
    {
        var wizard = EditorWindow.windows.OfType<ScriptableWizard>().LastOrDefault();
        var field = wizard?.GetType().GetField(name);
        if (field != null)
        {
            field.SetValue(wizard, Convert(text, field.FieldType));
            Object.Message(wizard, "OnWizardUpdate");
            return;
        }
        var type = FindType(name.Substring(0, name.LastIndexOf('.')));
        string member = name.Substring(name.LastIndexOf('.') + 1);
        var staticField = type.GetField(member, BindingFlags.Static | BindingFlags.Public);
        if (staticField != null)
        {
            staticField.SetValue(null, Convert(text, staticField.FieldType));
            return;
        }
        var property = type.GetProperty(member, BindingFlags.Static | BindingFlags.Public) ?? throw new ArgumentException("No field " + name);
        property.SetValue(null, Convert(text, property.PropertyType));
    }

    /// <summary>Selects a scene object by its path in the hierarchy; the inspectors of its components open.</summary>
    void Select(string path)
    {
        inspectors.Clear();
        var parts = path.Split('/');
        var root = SceneManager.GetActiveScene().GetRootGameObjects().FirstOrDefault(g => g.name == parts[0]);
        var go = parts.Length > 1 ? root?.transform.Find(string.Join("/", parts.Skip(1)))?.gameObject : root;
        Selection.activeGameObject = go;
        Console.WriteLine(go ? "Selected " + go.name : "Nothing selected");
        if (go)
        {
            inspectors.AddRange(go.GetComponents<Component>().Select(c => (c, Editor.CreateEditor(c))));
        }
    }

    /// <summary>One GUI pass of each open window and inspector; printed when asked.</summary>
    void Draw(bool print)
    {
        var screen = new List<string>();
        foreach (var window in EditorWindow.windows.ToList())
        {
            GUIRecord.Begin();
            screen.Add("== " + window.titleContent.text + " ==");
            if (window is ScriptableWizard wizard)
            {
                screen.Add(wizard.helpString);
                screen.AddRange(wizard.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).Select(f => f.Name + ": " + Describe(f.GetValue(wizard))));
                screen.Add(wizard.errorString);
                screen.Add("[" + wizard.createButtonName + "]" + (wizard.isValid ? "" : "  (disabled)"));
            }
            else
            {
                Object.Message(window, "OnGUI");
            }
            screen.AddRange(GUIRecord.lines);
        }
        foreach (var (component, editor) in inspectors.Where(i => i.component && (i.component.hideFlags & HideFlags.HideInInspector) == 0))
        {
            GUIRecord.Begin();
            screen.Add("== Inspector: " + component.GetType().Name + " ==");
            editor?.OnInspectorGUI();
            screen.AddRange(GUIRecord.lines);
        }
        foreach (var unused in GUIRecord.Clear())
        {
            Console.WriteLine("Nothing on screen took '" + unused + "'");
        }
        if (print)
        {
            screen.ForEach(Console.WriteLine);
        }
    }

    static string Describe(object value) => value is Object o ? (o ? o.name : "None") : value?.ToString();

    static void Print(GameObject go, string indent)
    {
        var renderer = go.GetComponent<MeshRenderer>();
        var scale = go.transform.localScale;
        Console.WriteLine(indent + go.name + " [" + go.tag + "] " + string.Join(", ", go.GetComponents<Component>().Select(c => c.GetType().Name))
            + (renderer && renderer.sharedMaterial ? " material " + Describe(renderer.sharedMaterial) + (renderer.sharedMaterial.mainTexture ? " texture " + renderer.sharedMaterial.mainTexture.name : "") : "")
            + (scale.x != 1 || scale.y != 1 || scale.z != 1 ? " scale " + scale : ""));
        foreach (Transform child in go.transform)
        {
            Print(child.gameObject, indent + "  ");
        }
    }
}
