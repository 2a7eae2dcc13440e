// Stand-in for the Unity editor's windows, wizards, inspectors and editor GUI controls (UnityEditor,
// UnityEditorInternal): controls are recorded as lines of text by the engine stand-in's GUI.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public enum MessageType { None = 0, Info = 1, Warning = 2, Error = 3 }

    public class EditorWindow : ScriptableObject
    {
        internal static readonly List<EditorWindow> windows = new List<EditorWindow>();
        public GUIContent titleContent = new GUIContent();

        public static EditorWindow GetWindow(Type t)
        {
            var window = windows.FirstOrDefault(t.IsInstanceOfType) ?? (EditorWindow)CreateInstance(t);
            window.Show();
            return window;
        }

        public void Show()
        {
            if (!windows.Contains(this))
            {
                windows.Add(this);
            }
        }

        public void Close() => windows.Remove(this);

        /// <summary>
        /// Empty here; Unity schedules the window to be redrawn.
        /// </summary>
        public void Repaint() { }
    }

    public class ScriptableWizard : EditorWindow
    {
        public string helpString = "";
        public string errorString = "";
        public bool isValid = true;
        internal string createButtonName;

        /// <summary>OnWizardUpdate runs when the wizard opens and after each change of a field.</summary>
        public static T DisplayWizard<T>(string title, string createButtonName) where T : ScriptableWizard
        {
            var wizard = CreateInstance<T>();
            wizard.titleContent.text = title;
            wizard.createButtonName = createButtonName;
            wizard.Show();
            Message(wizard, "OnWizardUpdate");
            return wizard;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CustomEditor : Attribute
    {
        internal Type inspectedType;
        public CustomEditor(Type inspectedType) { this.inspectedType = inspectedType; }
    }

    public class Editor : ScriptableObject
    {
        SerializedObject serialized;
        public Object target;
        public SerializedObject serializedObject => serialized ??= new SerializedObject(target);

        public virtual void OnInspectorGUI() { }

        /// <summary>The [CustomEditor] inspector of the object's type, enabled, or null when there is none.</summary>
        public static Editor CreateEditor(Object targetObject)
        {
            // Only an editor for the exact type is found; Unity also matches subclasses when
            // editorForChildClasses is set.
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => typeof(Editor).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(CustomEditor), false).Cast<CustomEditor>().Any(c => c.inspectedType == targetObject.GetType()));
            if (type == null)
            {
                // Unity returns a default inspector here instead of null.
                return null;
            }
            var editor = (Editor)Activator.CreateInstance(type, true);
            editor.target = targetObject;
            Message(editor, "OnEnable");
            return editor;
        }
    }

    public static class EditorStyles
    {
        public static GUIStyle boldLabel => "boldLabel";
    }

    public static class EditorGUIUtility
    {
        public static float singleLineHeight => 18;
        public static void PingObject(Object obj) => Console.WriteLine("Pinged " + obj.name + " " + AssetDatabase.GetAssetPath(obj));
    }

    public static class EditorGUI
    {
        static readonly Stack<bool> disabledGroups = new Stack<bool>();

        public static int indentLevel { get => GUIRecord.indent; set => GUIRecord.indent = value; }

        public static void BeginDisabledGroup(bool disabled)
        {
            disabledGroups.Push(disabled);
            GUIRecord.disabled += disabled ? 1 : 0;
        }

        public static void EndDisabledGroup() => GUIRecord.disabled -= disabledGroups.Pop() ? 1 : 0;

        /// <summary>Typed input under the property's name is an asset path for its object field.</summary>
        public static void PropertyField(Rect position, SerializedProperty property, GUIContent label)
        {
            if (GUIRecord.Input(property.displayName, out var path))
            {
                property.SetAsset(path);
            }
            GUIRecord.Line(property.displayName + ": " + property.Describe());
        }
    }

    public static class EditorGUILayout
    {
        public static void Space() { }
        /// <summary>
        /// Layout groups do nothing here; Unity arranges the controls inside them.
        /// </summary>
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void LabelField(string label, params GUILayoutOption[] options) => GUIRecord.Label(label);
        public static void LabelField(string label, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Label(label);
        public static void PrefixLabel(string label) => GUIRecord.Label(label);
        public static void HelpBox(string message, MessageType type) => GUIRecord.Line((type == MessageType.None ? "" : type + ": ") + message);
        /// <summary>
        /// wide is ignored here.
        /// </summary>
        public static void HelpBox(string message, MessageType type, bool wide) => HelpBox(message, type);

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            if (GUIRecord.Input(GUIRecord.lastLabel, out var typed))
            {
                text = typed;
            }
            GUIRecord.Line("[text: " + text + "]");
            return text;
        }

        public static bool Toggle(string label, bool value, params GUILayoutOption[] options)
        {
            GUIRecord.lastLabel = label;
            if (GUIRecord.Input(label, out var typed))
            {
                value = typed == "on" || typed == "true";
            }
            GUIRecord.Line((value ? "[x] " : "[ ] ") + label);
            return value;
        }

        public static int Popup(int selectedIndex, string[] displayedOptions, params GUILayoutOption[] options)
        {
            if (GUIRecord.Input(GUIRecord.lastLabel, out var typed) && Array.IndexOf(displayedOptions, typed) >= 0)
            {
                selectedIndex = Array.IndexOf(displayedOptions, typed);
            }
            GUIRecord.Line("<" + (selectedIndex < displayedOptions.Length ? displayedOptions[selectedIndex] : "") + "> of " + string.Join(" | ", displayedOptions));
            return selectedIndex;
        }
    }
}

namespace UnityEditorInternal
{
    public static class InternalEditorUtility
    {
        /// <summary>
        /// Fixed false here; Unity returns true on a Pro licence.
        /// </summary>
        public static bool HasPro() => false;
    }

    /// <summary>
    /// Rows are labelled "Element i"; a click on that label selects the row. The add button "+" appends
    /// a copy of the last row and selects it; the remove button "-" takes out the selected row.
    /// </summary>
    public class ReorderableList
    {
        public delegate void SelectCallbackDelegate(ReorderableList list);
        public delegate void HeaderCallbackDelegate(Rect rect);
        public delegate void ElementCallbackDelegate(Rect rect, int index, bool isActive, bool isFocused);

        public SelectCallbackDelegate onSelectCallback;
        public HeaderCallbackDelegate drawHeaderCallback;
        public ElementCallbackDelegate drawElementCallback;
        public UnityEditor.SerializedProperty serializedProperty;
        public int index = -1;
        readonly bool displayAdd, displayRemove;

        public ReorderableList(UnityEditor.SerializedObject serializedObject, UnityEditor.SerializedProperty elements, bool draggable, bool displayHeader, bool displayAddButton, bool displayRemoveButton)
        {
            // draggable and displayHeader are ignored: rows can't be dragged and the header
            // callback runs regardless.
            serializedProperty = elements;
            displayAdd = displayAddButton;
            displayRemove = displayRemoveButton;
        }

        public void DoLayoutList()
        {
            drawHeaderCallback?.Invoke(new Rect());
            GUIRecord.indent++;
            if (serializedProperty.arraySize == 0)
            {
                GUIRecord.Line("List is Empty");
            }
            for (int i = 0; i < serializedProperty.arraySize; i++)
            {
                bool selected = GUIRecord.Take("Element " + i);
                if (selected)
                {
                    index = i;
                }
                drawElementCallback?.Invoke(new Rect(), i, i == index, false);
                if (selected)
                {
                    onSelectCallback?.Invoke(this);
                }
            }
            GUIRecord.indent--;
            if (displayAdd && GUIRecord.Button("+"))
            {
                serializedProperty.InsertArrayElementAtIndex(Math.Max(serializedProperty.arraySize - 1, 0));
                index = serializedProperty.arraySize - 1;
            }
            if (displayRemove)
            {
                UnityEditor.EditorGUI.BeginDisabledGroup(index < 0);
                bool remove = GUIRecord.Button("-");
                UnityEditor.EditorGUI.EndDisabledGroup();
                if (remove)
                {
                    ((System.Collections.IList)serializedProperty.value).RemoveAt(index);
                    index = Math.Min(index, serializedProperty.arraySize - 1);
                }
            }
        }
    }
}
