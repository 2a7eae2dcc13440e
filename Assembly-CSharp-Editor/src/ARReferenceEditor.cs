/*
 * Custom inspector for DestroyOnStart objects; each time the inspector is drawn, it hides every
 * component on that GameObject from the Inspector.
 */
using UnityEngine;
using UnityEditor;


	[CustomEditor (typeof(DestroyOnStart))]
	public class ARReferenceEditor : Editor 
	{
		public override void OnInspectorGUI ()
		{
			DestroyOnStart myGO = target as DestroyOnStart;
			    var components = myGO.GetComponents<Component>();
			    foreach (Component comp in components) {
			        comp.hideFlags = HideFlags.HideInInspector;
			    }

		}



	}
