/*
 * Custom inspector for CraftARSDK that shows a centred logo and edits the serialized items array
 * through a reorderable list. OnEnable builds the list once. OnInspectorGUI brings the serialized
 * object up to date before drawing, writes changes back afterwards, and marks the target dirty
 * when the GUI changed.
 */
using UnityEngine;
using UnityEditor;
using UnityEditorInternal;



[CustomEditor(typeof(CraftARSDK))]
public class CraftARSDKEditor : Editor
{
    
    ReorderableList list;    
    Texture2D t;

    void OnEnable()
    {
        t = AssetDatabase.LoadAssetAtPath("Assets/CraftAR/Assets/logo_craftar_small.png", typeof(Texture2D)) as Texture2D;

        if (t == null)
        {
            Debug.Log("CraftAR logo not found");
        }

        // The four flags enable dragging, the header, and the add and remove buttons.
        list = new ReorderableList(serializedObject, serializedObject.FindProperty("items"), true, true, true, true);
        list.onSelectCallback = (ReorderableList l) =>
        {            
            // Selecting a row pings the object in its Prefab field; rows with no prefab set are
            // skipped.
            var d = l.serializedProperty.GetArrayElementAtIndex(l.index).FindPropertyRelative("Prefab").objectReferenceValue as GameObject;

            if (d)
            {
                EditorGUIUtility.PingObject(d.gameObject);
            }
        };

        list.drawHeaderCallback += (Rect rect) => {
            GUI.Label(rect, "ARItems");
        };

        list.drawElementCallback =  (Rect rect, int index, bool isActive, bool isFocused) =>
        {            
            var element = list.serializedProperty.GetArrayElementAtIndex(index);
            // Moves the field down 2 pixels within the row and keeps it one line high.
            rect.y += 2;            
            EditorGUI.PropertyField(new Rect(rect.x, rect.y, rect.width, EditorGUIUtility.singleLineHeight), element, GUIContent.none);
        };
    }

    public override void OnInspectorGUI()
    {        
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.Label(t);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        serializedObject.Update();
        list.DoLayoutList();
        serializedObject.ApplyModifiedProperties();
        if (GUI.changed) {
            EditorUtility.SetDirty(target);
        }
    }
}
