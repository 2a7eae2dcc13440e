using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NewAppWizard : ScriptableWizard {
    
	/// <summary>
	/// These keys must match the ones in LoadCraftAR, which reads them after the reload.
	/// </summary>
	public static string PREF_CREATE_NEW_APP = "CRAFTAR_CREATING_NEW_APP";
	public static string PREF_NEW_APP_NAME   = "CRAFTAR_NEW_APP_NAME";
        
    public string appScriptName = "";
    
    string appsDirectory = "Assets/Applications";
    
    public static void CreateWizard(){        
        if (!EditorSceneManager.SaveModifiedScenesIfUserWantsTo( new Scene[]{SceneManager.GetActiveScene()} ))
            return;
        try {
            // The exception is logged and the wizard opens anyway.
            EditorSceneManager.NewScene( NewSceneSetup.DefaultGameObjects );
        } catch (NullReferenceException ex) {
            CDebug.LogException(ex);
        }
        // Create wizard window
        ScriptableWizard.DisplayWizard<NewAppWizard>("New AR Item", "Create");  
    }

    void OnWizardCreate(){

        //Save new script into app resources
		string template = "Template.cs.txt";
		string scriptCode = File.ReadAllText ("Assets/CraftAR/Editor/Templates/" + template);
		// Every "#appName#" in the template becomes the class name, which is why the name must be
		// a valid identifier.
		scriptCode = scriptCode.Replace ("#appName#", appScriptName);
		        
        string appDirectory = appsDirectory + "/" + appScriptName;
        Directory.CreateDirectory (appDirectory);
        string appPath = appScriptName + ".cs";
        StreamWriter outStream = File.CreateText (appDirectory + "/" + appPath);
		outStream.Write (scriptCode);
		// The Refresh that follows compiles the new script.
		outStream.Close();		
        
		AssetDatabase.Refresh();
        
        //Thread sync ans save state
		EditorPrefs.SetString ( PREF_NEW_APP_NAME, appScriptName );
		// Stored in EditorPrefs because static state is lost on the reload that the reimport below
		// causes.
		EditorPrefs.SetBool ( PREF_CREATE_NEW_APP, true );

        // Reimports the editor script or DLL so that LoadCraftAR's static constructor runs again
        // and calls CreateNewApp.
        if (File.Exists("Assets/CraftAR/Editor/CraftAREditor.cs")) {
			AssetDatabase.ImportAsset ("Assets/CraftAR/Editor/CraftAREditor.cs");
		} else {
			AssetDatabase.ImportAsset ("Assets/CraftAR/Editor/CraftARSDKEditor.dll");
		}

    }

    void OnWizardUpdate() {
        
        string appPath = appsDirectory + "/" + appScriptName;
        titleContent.text = "New CraftAR Script";
        helpString = "Set a name for your CraftAR app script";
        
        if(appScriptName == "") {
            errorString = "Please set a name for your CraftAR app script.";
            isValid = false;
        }else if(Directory.Exists( appPath )){
            errorString = "App " + appScriptName + " already exists. Please, delete it or choose another name to proceed (found in " + appPath + ").";
            isValid = false;
        }else if ( !isValidAppName ( appScriptName ) ) {
            errorString = "Name " + appScriptName + " is invalid . Please, choose a name that starts with a letter, and only contains characters, numbers and underscores.";
            isValid = false;
        }else if ( GetType( appScriptName ) != null ) {
            errorString = "A class named " + appScriptName + " already exists. Please choose a different name.";
            isValid = false;
        }else{
            errorString = "";
            isValid = true;
        }    
        
    }

    /// <summary>
    /// Must not be given an empty string (input[0] would throw); OnWizardUpdate checks for that
    /// first.
    /// </summary>
    bool isValidAppName( string input ) {
        //rules: name starts with a letter
        //only characters, numbers and underscore
        if ( !Regex.IsMatch(input[0]+"", "^[a-zA-Z]+$") ) {
            return false;
        }
        
        if ( !Regex.IsMatch(input, "^[a-zA-Z0-9_]+$") ) {
            return false;
        }
        
        return true;
    }
	
	// Get Type from string:
	// http://social.msdn.microsoft.com/Forums/en-US/ad56cdba-c48f-404a-9329-2af348cb24c7/c-how-to-get-a-data-type-from-a-string
	public static Type GetType(string TypeName)
	{        
		// Try Type.GetType() first. This will work with types defined
		// by the Mono runtime, in the same assembly as the caller, etc.
		var type = Type.GetType(TypeName);
		// If it worked, then we're done here
		if (type != null)
			return type;

		// For a dotted name, the text before the first dot is tried as an assembly name.
		// Assembly.Load throws rather than returning null when that assembly is missing.
		if(TypeName.Contains(".")){
			var firstDotIndex = TypeName.IndexOf('.');
			var firstPart = TypeName.Substring(0, firstDotIndex);
			var asmbly = Assembly.Load(firstPart);

			if (asmbly == null)
				return null;

			type = asmbly.GetType(TypeName);
			if (type != null)
				return type;
		}

		// Get the list of all assemblies referenced by this assembly
		var assemblies = Assembly.GetExecutingAssembly().GetReferencedAssemblies();
		// Searches only the assemblies this editor assembly references, not every assembly that is
		// loaded.
		foreach (var assemblyToCheck in assemblies)
		{
			// attempt to load the indicated Assembly
			var assembly = Assembly.Load(assemblyToCheck);
			if (assembly != null)
			{
				// Ask that assembly to return the proper Type
				type = assembly.GetType(TypeName);
				if (type != null)
					return type;
			}
		}

		// The type just couldn't be found...
		return null;
	}
}
