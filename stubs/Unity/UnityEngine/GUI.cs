// Stand-in for Unity's immediate-mode GUI: each control drawn in a pass is recorded as a line of text
// (the window's screen); pending clicks and input from the host are answered by label.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class GUIContent
    {
        public string text = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public static GUIContent none => new GUIContent();
    }

    public class GUIStyle
    {
        public string name = "";
        public static implicit operator GUIStyle(string name) => new GUIStyle { name = name };
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public static bool changed;
        public static void Label(Rect position, string text) => GUIRecord.Label(text);
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void FlexibleSpace() { }
        public static void Box(Texture image, params GUILayoutOption[] options) => GUIRecord.Image(image);
        public static void Label(Texture image, params GUILayoutOption[] options) => GUIRecord.Image(image);
        public static bool Button(string text, params GUILayoutOption[] options) => GUIRecord.Button(text);
    }

    /// <summary>What the GUI stand-in drew in the current pass, and the input waiting for it.</summary>
    internal static class GUIRecord
    {
        internal static readonly List<string> lines = new List<string>();
        internal static readonly List<string> clicks = new List<string>();
        internal static readonly Dictionary<string, string> inputs = new Dictionary<string, string>();
        internal static string lastLabel;
        internal static int indent;
        internal static int disabled;

        internal static void Line(string text) => lines.Add(new string(' ', 2 * Math.Max(indent, 0)) + text + (disabled > 0 ? "  (disabled)" : ""));

        internal static void Label(string text)
        {
            lastLabel = text;
            Line(text);
        }

        internal static void Image(Texture image) => Line(image ? "[image " + image.name + " " + image.width + "x" + image.height + "]" : "[no image]");

        internal static bool Take(string label) => disabled == 0 && clicks.Remove(label);

        internal static bool Button(string label)
        {
            Line("[" + label + "]");
            return Take(label);
        }

        /// <summary>Input for the control drawn after the given label, if the host typed any.</summary>
        internal static bool Input(string label, out string value)
        {
            value = null;
            return label != null && disabled == 0 && inputs.Remove(label, out value);
        }

        /// <summary>Starts a pass; the input that no control took in the last one is returned.</summary>
        internal static List<string> Clear()
        {
            var unused = clicks.Concat(inputs.Keys).ToList();
            clicks.Clear();
            inputs.Clear();
            Begin();
            return unused;
        }

        /// <summary>Starts drawing a window or inspector: indent and disabled groups start afresh.</summary>
        internal static void Begin()
        {
            lines.Clear();
            lastLabel = null;
            indent = 0;
            disabled = 0;
        }
    }
}
