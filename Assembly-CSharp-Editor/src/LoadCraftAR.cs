/*
 * Editor bootstrap that runs each time scripts load, through InitializeOnLoad. Its static
 * constructor hooks Update into the editor loop and SwitchDLLToActiveBuildTarget into build-target
 * changes. For a target other than Android or iOS, it asks the user to pick one, and the next
 * Update makes the switch. For Android or iOS, it swaps in the matching SDK DLL, sets the graphics
 * APIs, ensures the ARItem tag and finishes any pending new-app setup. Update also keeps the API
 * compatibility level at .NET 2.0 and, about a second after changing it, reimports the
 * Newtonsoft.Json plugin. EditorPrefs carries state across loads: the platform whose DLL is
 * installed, and the new-app flag and name.
 */
using System;
using System.Diagnostics;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

[InitializeOnLoad]
public static class LoadCraftAR{

	/// <summary>
	/// Holds "android", "ios", "dev-" followed by one of those, or "unsupported"; compared with the
	/// current target to decide whether DLLs must be swapped.
	/// </summary>
	public static string PREF_SELECTED_PLATFORM = "CRAFTAR_SELECTED_PLATFORM";
	/// <summary>
	/// Same key strings as NewAppWizard's constants; the wizard writes the flag and name, and the
	/// static constructor here reads them on the next load.
	/// </summary>
	public static string PREF_CREATE_NEW_APP = "CRAFTAR_CREATING_NEW_APP";
	public static string PREF_NEW_APP_NAME = "CRAFTAR_NEW_APP_NAME";
    /// <summary>
    /// True from the API level change until the delayed plugin reimport; while set, Update waits
    /// instead of checking the level again.
    /// </summary>
    static bool waitingToReloadLibrary = false;
    private static bool switchPlatform=false;

    /// <summary>
    /// Started when the API level is changed; Update reads its elapsed time to delay the reimport.
    /// </summary>
    static Stopwatch waitToReload = null;

    static BuildTarget toPlatform;
    static BuildTargetGroup toPlatformGroup;

    static LoadCraftAR(){
		EditorApplication.update += Update;
        // Android is the default until the dialog picks otherwise.
        toPlatform = BuildTarget.Android;
        toPlatformGroup = BuildTargetGroup.Android;

        // Switch the DLL to the target platform if e.g. target is android and current DLL is iOS
        // or the opposite way
        EditorUserBuildSettings.activeBuildTargetChanged = SwitchDLLToActiveBuildTarget;

        BuildTarget b = EditorUserBuildSettings.activeBuildTarget;
        // For other targets only the dialog runs; after the switch, activeBuildTargetChanged calls
        // SwitchDLLToActiveBuildTarget, but tag creation and new-app setup wait for the next load.
        if ( b != BuildTarget.Android && b != BuildTarget.iOS){
            DisplaySelectPlatformDialog();
        }else{
            SwitchDLLToActiveBuildTarget();
            CreateTag("ARItem");
			// Flag set by NewAppWizard; CreateNewApp clears it once it finds a name.
			if ( EditorPrefs.GetBool(PREF_CREATE_NEW_APP) ) {
				//CreateNewApp into new Unity project
				CreateNewApp();
			}
        }
    }    
    static void DisplaySelectPlatformDialog() {
      // DisplayDialog returns true for the first button (Android) and false for the second (iOS).
      bool result = EditorUtility.DisplayDialog ("Select active build target", "You can later change the active build target in Build Settings", "Android","iOS" );
      if(result) {
          toPlatform = BuildTarget.Android;
          toPlatformGroup = BuildTargetGroup.Android;
      }else{
          toPlatform = BuildTarget.iOS;
          toPlatformGroup = BuildTargetGroup.iOS;
      }
      // The switch happens on the next Update call, not inside the static constructor.
      switchPlatform = true;
    }

    static void Update() {

        // Cleared before switching so the switch is requested only once.
        if(switchPlatform) {
            switchPlatform = false;
            EditorUserBuildSettings.SwitchActiveBuildTarget(toPlatformGroup, toPlatform);
        }      
        

		// WORKAROUND: Unity disables non-CraftAR lib referencing when using .NET 4.0 API (Cylano DLL uses json.net).
		
		if (!waitingToReloadLibrary) {
            //Workaround to have CraftARSDK dll referenced in the project
            //Set API Compatibility to .NET 2.0
            if (PlayerSettings.GetApiCompatibilityLevel(EditorUserBuildSettings.selectedBuildTargetGroup) != ApiCompatibilityLevel.NET_2_0) {
                UnityEngine.Debug.LogWarning ("Player settings: The CraftARSDK Requires the API Compatibility level to be set to .NET 2.0.\nSwitching to .NET 2.0.\nIf you can't remove this error: [ Could not load type 'Newtonsoft.Json.Linq.JContainer'],\nrigth-click on Plugins/Newtonsoft.Json and reload it.");
				// The flag and stopwatch start before the level is set, so the next Update calls
				// wait for the timer.
				waitingToReloadLibrary = true;
				waitToReload = new Stopwatch();
				waitToReload.Start();
                PlayerSettings.SetApiCompatibilityLevel(EditorUserBuildSettings.selectedBuildTargetGroup, ApiCompatibilityLevel.NET_2_0);
            }

        }else{
			//Reload Newtonsoft.Json.dll (json.net issue)
			if(waitToReload.ElapsedMilliseconds > 1000){
				// After more than 1000 ms, clears the flag, reimports the JSON plugin and
				// refreshes; the level is checked again on the following Update.
				waitingToReloadLibrary = false;
				waitToReload.Stop();
				AssetDatabase.ImportAsset ("Assets/Plugins/Newtonsoft.Json.dll");
                AssetDatabase.Refresh();
            }            
		}           
    }

	static void CreateNewApp(){
		try{
			// An empty name, including an unset key, skips setup and leaves the flag set.
			String appName = EditorPrefs.GetString (PREF_NEW_APP_NAME);
			if ( appName.Length > 0 ) {
				// Cleared before any scene work, so a failure below doesn't repeat on every load.
				EditorPrefs.SetBool(PREF_CREATE_NEW_APP, false);
				//Delete main camera created by default
				GameObject.DestroyImmediate (Camera.main.gameObject);


				//Create new CraftARSDK instance into scene from Craft AR resource file
				FileUtil.DeleteFileOrDirectory ("Assets/CraftAR/Prefabs/CraftARSDK.prefab");
                AssetDatabase.Refresh ();
                // Regenerates the SDK prefab from its .pfx copy, in the same delete, refresh,
                // copy, refresh order as the item wizard.
                FileUtil.ReplaceFile ("Assets/CraftAR/Prefabs/CraftARSDK.pfx", "Assets/CraftAR/Prefabs/CraftARSDK.prefab");
                AssetDatabase.Refresh ();

				//Load craftarsdk prefab
				GameObject craftarsdkPrefab = AssetDatabase.LoadAssetAtPath(
                    "Assets/CraftAR/Prefabs/CraftARSDK.prefab",typeof(GameObject)) as GameObject;
				GameObject craftarsdkInstance = (GameObject)GameObject.Instantiate( craftarsdkPrefab );
				// Instantiate gives the copy a "(Clone)" suffix; this restores the prefab's name.
				craftarsdkInstance.name = craftarsdkPrefab.name;

				//Load and save new app script'
                string appDirectory = "Assets/Applications/" + appName;
                // Matches the path NewAppWizard writes: Assets/Applications/<name>/<name>.cs.
                string scriptPath = appDirectory + "/" + appName + ".cs";
                AssetDatabase.ImportAsset (scriptPath);
                AssetDatabase.Refresh ();

                // Assembly-qualified name in the Assembly-CSharp assembly; Type.GetType returns
                // null if that class isn't compiled yet, and then the user is told to attach the
                // script manually.
                string typeName = appName + ", Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null";
                Type appType = Type.GetType(typeName);

				if(appType != null){
                    craftarsdkInstance.AddComponent( appType );
                }else{
					UnityEngine.Debug.LogWarning ( "Script " + appName + " could not be attached to the CraftARSDK gameobject. Please, attach it manually" );
				}

				//CraftAR rendering behaviour
				Component[] c = craftarsdkInstance.GetComponents<Component> ();
				// Hides the Transform and MeshRenderer from the inspector; null entries are
				// skipped.
				foreach (Component t in c) {
					if(t!= null) {
						if (t.GetType () == typeof(Transform)) {
							t.hideFlags =  HideFlags.HideInInspector;
						}else if (t.GetType () == typeof(UnityEngine.MeshRenderer)) {                        
							t.hideFlags =  HideFlags.HideInInspector;
						}
					}
				}

				//Camera's frame material
				Material cameraFrameMaterial= AssetDatabase.LoadAssetAtPath("Assets/CraftAR/Assets/CameraFrame.mat",typeof(Material)) as Material;                
                // Reuses the saved CameraFrame material if present, otherwise creates and saves
                // one.
                if(cameraFrameMaterial == null){
                    cameraFrameMaterial = new Material( Shader.Find("Mobile/Unlit (Supports Lightmap)") );            
                    AssetDatabase.CreateAsset( cameraFrameMaterial, "Assets/CraftAR/Assets/CameraFrame.mat" );
                }

                if ( cameraFrameMaterial != null){
                    cameraFrameMaterial.hideFlags =  HideFlags.HideInInspector;
                    // Requires the SDK prefab to carry a MeshRenderer.
                    craftarsdkInstance.GetComponent<MeshRenderer>().material = cameraFrameMaterial;
                }else{
                    CDebug.LogError("Couldn't create the CameraFrame. Apps may not show the camera preview.");
                }

                AssetDatabase.Refresh();
                // Saves the scene as <appDirectory>/<appName>.unity.
                EditorSceneManager.SaveScene( SceneManager.GetActiveScene() , appDirectory+"/"+ appName +".unity");
			}else{
                CDebug.Log("appName is empty!");
            }
		} catch (Exception ex) {
            // Any exception becomes one error log with its message; the flag was already cleared,
            // so setup is not retried.
            CDebug.LogError("Error creating new app: "+ex.Message);
		}
	}

    static void SwitchDLLToActiveBuildTarget() {
        BuildTarget target = EditorUserBuildSettings.activeBuildTarget;
        String os = "";
        if ( target == BuildTarget.Android){
            CDebug.Log("On Android!!!");
            os = "android";
        } else if ( target == BuildTarget.iOS) {
            CDebug.Log("On iOS");
            os = "ios";
        } else {
            // Marks the stored platform "unsupported", so the next supported target always differs
            // and triggers a swap.
            CDebug.LogError("Build target " + target.ToString()+ " not supported. Please switch to Android or iOS build target.");
		    EditorPrefs.SetString(PREF_SELECTED_PLATFORM, "unsupported");
            return;
        }

        // The default "" never equals "android" or "ios", so the first call on a supported target
        // attempts the swap.
        String selectedPlatform = EditorPrefs.GetString(PREF_SELECTED_PLATFORM, "");
        // For example, a stored "android" with an iOS target copies CraftARSDKLib.dll.ios over
        // CraftARSDKLib.dll.
        if ( os != selectedPlatform ) {

            //Check if there is a suitable platform dll compilation to switch to
			if ( System.IO.File.Exists("Assets/Plugins/CraftARSDKLib.dll."+os) ) {
				//Replace main CraftARSDK dll (android or ios depending on the platform)
				FileUtil.ReplaceFile("Assets/Plugins/CraftARSDKLib.dll."+os,"Assets/Plugins/CraftARSDKLib.dll");
                
                //Replace debug info file. or pdb file, depending on the platform
                if ( Application.platform == RuntimePlatform.OSXEditor ) {
                    // Debug symbols: .mdb copies on macOS editors, .pdb on Windows editors; a
                    // missing symbol file is skipped.
                    if ( System.IO.File.Exists("Assets/Plugins/CraftARSDKLib.dll.mdb."+os) ) {
                        FileUtil.ReplaceFile("Assets/Plugins/CraftARSDKLib.dll.mdb."+os,"Assets/Plugins/CraftARSDKLib.dll.mdb");
                    }
                } else if ( Application.platform == RuntimePlatform.WindowsEditor ) {
                    if ( System.IO.File.Exists("Assets/Plugins/CraftARSDKLib.pdb."+os) ) {
                        FileUtil.ReplaceFile("Assets/Plugins/CraftARSDKLib.pdb."+os,"Assets/Plugins/CraftARSDKLib.pdb");
                    }
                } else {
                    // Returns after the DLL copy but before recording the platform, refreshing, or
                    // applying the graphics settings below.
                    CDebug.LogError("Application platform " + Application.platform + " not supported");
                    return;
                }

                //Save current chosen platform and refresh assets.
                EditorPrefs.SetString(PREF_SELECTED_PLATFORM, os);
                // Refresh makes the editor pick up the replaced DLL files.
                AssetDatabase.Refresh();
				CDebug.Log("Platform DLL updated!");

			} else {//..otherwise, probably in development mode
                // "dev-android" never equals "android", so the file check repeats on every call.
                EditorPrefs.SetString(PREF_SELECTED_PLATFORM, "dev-" + os);
				CDebug.Log("DLLs do not exist, probably in development mode.");
			}
		}


        //Platform settings
        //Apple
        if (target == BuildTarget.iOS ) {
            // iOS keeps the default graphics APIs; Android is limited to a single API, OpenGLES2.
            PlayerSettings.SetUseDefaultGraphicsAPIs( target, true );
        } else if ( target == BuildTarget.Android ) {
            PlayerSettings.SetUseDefaultGraphicsAPIs(target, false);
            GraphicsDeviceType[] graphicsDevices = { GraphicsDeviceType.OpenGLES2 };
            PlayerSettings.SetGraphicsAPIs( target, graphicsDevices);

            CDebug.Log("Forcing Target OpenGL ES version  to 2.0, the CraftAR SDK only supports this version.");
        }
    }

    public static void CreateTag(string s) {

        // Opens the project's tag settings as a serialized object; element 0 of the loaded assets
        // is the TagManager.
        SerializedObject tagManager = new SerializedObject(AssetDatabase.LoadAllAssetsAtPath("ProjectSettings/TagManager.asset")[0]);
        SerializedProperty tagsProp = tagManager.FindProperty("tags");
        bool found = false;
        
        // Linear search; an exact, case-sensitive match means the tag already exists.
        for (int i = 0; i < tagsProp.arraySize; i++) {
            
            SerializedProperty t = tagsProp.GetArrayElementAtIndex(i);
            if (t.stringValue.Equals(s)) {
                found = true; 
                break;
            }
        }

        if (!found) {
            
            // New tags go at the front of the list rather than the end.
            tagsProp.InsertArrayElementAtIndex(0);
            SerializedProperty n = tagsProp.GetArrayElementAtIndex(0);
            n.stringValue = s;
        }
        
        // Writes back even when no tag was added.
        tagManager.ApplyModifiedProperties();
    }
}
