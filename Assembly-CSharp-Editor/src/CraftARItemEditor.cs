/*
 * Custom inspector for CraftARItem that loads a logo texture once in OnEnable, draws it centred
 * between flexible spaces, and shows the item's serialized uuid below it as a read-only label.
 */
using UnityEditor;
using UnityEngine;

[CustomEditor(typeof(CraftARItem))]
public class CraftARItemEditor : Editor
{

    Texture2D t;

    void OnEnable() {
        t = AssetDatabase.LoadAssetAtPath("Assets/CraftAR/Assets/logo_cylano.png", typeof(Texture2D)) as Texture2D;

        if (t == null)
        {
            CDebug.Log("Cylano logo not found");
        }
    }

    public override void OnInspectorGUI() {
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.Label(t);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        EditorGUILayout.BeginVertical();        
        EditorGUILayout.PrefixLabel("UUID");

        // Reads the string field uuid, which is displayed and not editable here.
        EditorGUILayout.LabelField(serializedObject.FindProperty("uuid").stringValue);

        EditorGUILayout.EndVertical();
        serializedObject.Update();
        serializedObject.ApplyModifiedProperties();
    }
}
