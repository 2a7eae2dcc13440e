/*
 * An editor window that publishes a selected GameObject tagged ARItem to the CraftAR service, plus
 * menu entries that open the window or call the CreateWizard methods of NewAppWizard and
 * CraftARItemContentWizard. On each OnGUI pass the window reads the current selection, uses Select
 * to load its reference texture once, and draws the export toggles, a collection popup and a
 * Publish button. Publishing runs ValidateItemAndUpload. That method builds per-platform asset
 * bundles with ExportGOAsBundles, uploads them, and posts an item whose content lists the bundle
 * URLs. It then uploads the reference image and deletes the item again if that last step fails.
 * All window instances share one static settings object that holds the API key and collections;
 * SaveAPIKey stores the key in EditorPrefs and OnEnable reads it back. Each network call waits for
 * its response before it returns, so the editor waits on each step in turn.
 */
using UnityEngine;
using UnityEditor;
using UnityEditorInternal;
using System.Net;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System;

    public class CraftAREditor : EditorWindow
    {
        /// <summary>
        /// EditorPrefs key under which SaveAPIKey stores the API key and OnEnable restores it, so
        /// the key is kept between editor sessions.
        /// </summary>
        public static string PREF_API_KEY = "CRAFTAR_API_KEY";
        /// <summary>
        /// Root folder for per-item output; ExportGOAsBundles writes its prefabs and bundles under
        /// ARItems_dir/itemName.
        /// </summary>
        public static string ARItems_dir = "Assets/ARItems";

        /// <summary>
        /// Shared by every instance of this window; each method that uses it first recreates it
        /// through ReloadSettings if it is null.
        /// </summary>
        static CraftAREditorSettings settings;

		static Texture2D logo;
		/// <summary>
		/// Name of the child object whose MeshRenderer carries the reference image; Select reads
		/// its texture and ExportGOAsBundles removes it from the bundled prefab.
		/// </summary>
		private static string AR_Reference = "AR_Reference";

		/// <summary>
		/// Set once Select has run for the current selection, so the texture is copied once per
		/// selection rather than on every repaint; it is cleared when the selection changes.
		/// </summary>
		bool itemSelected = false;
		/// <summary>
		/// Index into settings.collection_names, set by the popup and passed to GetCollection when
		/// publishing.
		/// </summary>
		int collectionSelected = 0;
		
		/// <summary>
		/// The selection seen on the previous OnGUI pass, compared with ARItemGO to detect that a
		/// different object was selected.
		/// </summary>
		GameObject ARItemGOLast;
		GameObject ARItemGO;
		
		/// <summary>
		/// Readable copy of the AR_Reference texture made by Select; null means there is no usable
		/// reference image, and the item editor then stops before the publish controls.
		/// </summary>
		Texture2D referenceTexture = null;

		string itemName = "My Item";

        // bundling
		bool copyToResources = false;
		bool exportIOS = true;
		bool exportAndroid = true;
        /// <summary>
        /// exportWindows has no toggle in this window; its value here is passed as is to
        /// ExportGOAsBundles.
        /// </summary>
        [HideInInspector]
        bool exportWindows = false;


		private CraftAREditor(){
            
        }
		
		private void OnEnable(){
            // The settings object must exist before the saved API key can be restored into it
            // below.
            ReloadSettings();

			logo = AssetDatabase.LoadAssetAtPath ("Assets/CraftAR/Assets/logo_craftar_small.png",typeof(Texture2D)) as Texture2D;

		    if (settings == null)
		    {
		        CDebug.LogError("Error: CraftAREditorSettingsObject not found");
		        return;
		    }
            
            // Restores the last saved key and fetches its collections, so the popup is filled
            // without pressing Load Collections.
            if (EditorPrefs.HasKey(PREF_API_KEY)) {
                settings.API_KEY = EditorPrefs.GetString(PREF_API_KEY);  
                settings.ReloadCollections();
            }   
            
            bool exportingWindowsAvailable = false;
            if (exportingWindowsAvailable && !InternalEditorUtility.HasPro()) {
                copyToResources = true;
                exportIOS = false;
                exportAndroid = false;
            }
		}

        /// <summary>
        /// Refreshes the asset database, then replaces the shared settings with a new instance; a
        /// key typed into the previous instance is not carried over unless SaveAPIKey stored it.
        /// </summary>
        void ReloadSettings()
        {
            AssetDatabase.Refresh();
            settings = new CraftAREditorSettings();
            CDebug.Log("CraftAREditorSettings class: " + typeof(CraftAREditorSettings));
            CDebug.Log("settings object: " + settings);
        }
		
        [MenuItem("CraftAR/Open CraftAR Item Editor",false,0)]
		public static void ShowWindow () {
            // GetWindow returns the open window of this type if there is one and otherwise creates
            // it, so repeated menu use leads to a single window.
            EditorWindow window = EditorWindow.GetWindow(typeof(CraftAREditor));
            window.titleContent.text = "CraftAR Item Editor";
            window.Show();
		}
        
        [MenuItem("CraftAR/Create new CraftAR App", false, 0)]
        public static void NewApp()
        {        
           NewAppWizard.CreateWizard();       
        }

        [MenuItem("CraftAR/Create new CraftAR Item", false, 0)]
        public static void NewARItem()
        {
           CraftARItemContentWizard.CreateWizard();           
        }
            
		
		/// <summary>
		/// Draw order is logo, item editor, then account box; the item editor returns early when
		/// the selection is unusable, and the account box is still drawn below it.
		/// </summary>
		void OnGUI(){
				
            EditorGUILayout.Space();    

            EditorGUILayout.Space();    
			CreateLogoBox();

            EditorGUILayout.Space();    
            CreateItemManagerBox();
            
            EditorGUILayout.Space();            
			CreateAPIKeyBox();		
            
		}
		
		void CreateLogoBox(){
			EditorGUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Box(logo);
			GUILayout.FlexibleSpace();
			EditorGUILayout.EndHorizontal();
		}
		
        void CreateAPIKeyBox()
        {

            GUILayout.BeginVertical("Box");

            EditorGUILayout.LabelField("CraftAR account",EditorStyles.boldLabel);
            EditorGUI.indentLevel++;



            GUILayout.BeginHorizontal();
            EditorGUILayout.LabelField("API Key", GUILayout.Width(90));

            if (settings == null)
                ReloadSettings();

            // The text field writes straight into the shared settings on every repaint; the key
            // only reaches EditorPrefs when Load Collections is pressed, which saves it before
            // reloading so the stored key matches the loaded collections.
            settings.API_KEY = EditorGUILayout.TextField(settings.API_KEY);
            if (GUILayout.Button("Load Collections", GUILayout.Width(120)))
            {
                SaveAPIKey();
                settings.ReloadCollections();
            }


            EditorGUI.indentLevel--;
            GUILayout.EndHorizontal();

            GUILayout.EndVertical();
        }
		
		
		/// <summary>
		/// Publishes the selected item in four steps: export bundles, upload them, create the item
		/// with their URLs, and upload the reference image. Any exception in these steps lands in
		/// the catch, so the user always sees exactly one dialog; created becomes true only after
		/// the image upload succeeds.
		/// </summary>
		void ValidateItemAndUpload(){
			bool created = false;
            string errorTitle = "", errorMessage = "";
			try{

                if (settings == null)
                    ReloadSettings();
                // The name is read before the Count check, so an index outside the list throws
                // here and is reported through the catch.
                string collName = settings.collection_names[collectionSelected];

			    if (settings.collections.Count > 0) {
			        string title = "Publishing ARItem";
			        string message = "Please wait while your item is being published...";
                
			        CDebug.Log ("Creating Item '" + itemName + "' in Collection '"+collName+"' with GameObject '"+ARItemGO.name+"'... Item type:"+ARItemGO.GetType());

			        // Keys are platform suffixes (windows, android, ios) mapped to local bundle
			        // paths. A null return, when the temporary build directory already exists,
			        // fails inside UploadBundles and is reported by the catch.
			        Dictionary<string,string> resultPaths = ExportGOAsBundles (ARItemGO, exportAndroid, exportIOS, exportWindows);
			        EditorUtility.DisplayProgressBar (title, message, 0.25f);
			        message = "Uploading media...";

			        // Same platform keys, now mapped to the URLs the media endpoint returned.
			        Dictionary<string,string> resultURLs = UploadBundles (resultPaths);            
			        message = "Creating item...";
			        EditorUtility.DisplayProgressBar (title, message, 0.75f);

			        // GetCollection with the same index gives the resource URI of the collection
			        // the item is created in.
			        string collUrl = settings.GetCollection (collectionSelected).resource_uri;
                
			        JSONObject contentsObject = GetContentsForBundles (resultURLs);

			        // Null when the POST reports a transport error; otherwise the parsed response
			        // must carry resource_uri and uuid, which are read next.
			        JSONObject jsonResponseItem = PostItemWithContents (itemName, collUrl, contentsObject);
			        if (jsonResponseItem != null) {
			            string itemUrl = jsonResponseItem ["resource_uri"].str;
                        string uuid = jsonResponseItem["uuid"].str;
					
			            message = "Uploading reference image...";
			            EditorUtility.DisplayProgressBar (title, message, 0.95f);
                    
			            // Uses the copy made by Select; images whose shorter edge is under 288
			            // pixels are refused before any request is sent.
			            bool sucess = UploadReferenceImage (itemUrl, referenceTexture);

			            message = "Finishing up...";
			            EditorUtility.DisplayProgressBar (title, message, 0.99f);
			            if (sucess) {
			                CDebug.Log ("Upload Finished");                
			                created = true;                    
			                AssetDatabase.Refresh ();
			            } else {
                            // Removes the item just created, so a failed image upload does not
                            // leave an item without its reference image on the service.
                            deleteItem(uuid);
                            errorTitle = "Error uploading reference image";
                            errorMessage = "Error uploading reference image, check the console for more details";
			            }
			            EditorUtility.DisplayCancelableProgressBar (title, message, 1);


			        } else {
                        errorTitle = "Unable to create item";
                        errorMessage = "Some error occurred creating the item";
			        }
			    } else {
                    errorTitle = "Collections list is empty";
                    errorMessage = "Please, reload the collections and try again";
			    }
			}catch (Exception e) {
                errorTitle = "Unable to create item";
                errorMessage = "Some error ocurred creating the item. Check the console for details.";
                CDebug.LogError("Unable to create item. "+e);
                CDebug.LogException(e);
			}
            // The progress bar is cleared before the dialog so it does not stay on screen over the
            // dialog.
            EditorUtility.ClearProgressBar();
            if(!created) {
                EditorUtility.DisplayDialog(errorTitle, errorMessage, "Ok", "");
            }else{
                EditorUtility.DisplayDialog("Sucess", "Item "+itemName+" published succesfully", "Ok", "");
            }
		}

		

        void CreateItemManagerBox()
        {
            // Repainting on every pass keeps the window redrawing, so selection changes and
            // texture errors appear without further interaction.
            Repaint();

            GUILayout.BeginVertical("Box");

            EditorGUILayout.LabelField("CraftAR Item Editor", EditorStyles.boldLabel);
            EditorGUI.indentLevel++;

            // Follows the editor selection live; when it differs from the last pass, the cached
            // name, texture and Select flag are reset so that Select reads the new object.
            ARItemGO = Selection.activeGameObject;
            if (ARItemGOLast != ARItemGO)
            {
                itemSelected = false;
                referenceTexture = null;
                itemName = "No Name";
                ARItemGOLast = ARItemGO;
            }
            
            LoadCraftAR.CreateTag("ARItem");			
            // Anything other than a non-null GameObject tagged ARItem shows a warning and stops;
            // both vertical groups are closed before returning so that layout begin and end calls
            // stay balanced.
            if (!(ARItemGO != null && ARItemGO.CompareTag ("ARItem") && !ARItemGO.CompareTag ("Untagged")))
            {
                EditorGUILayout.BeginVertical ("Box");
                EditorGUILayout.HelpBox("Please select a valid ARItem.", MessageType.Warning , true);
                EditorGUILayout.EndVertical();
                GUILayout.EndVertical();
                return;
            }
            // Select returns false only when reading the texture raised an error, and it has
            // already logged the cause.
            if (!Select(ARItemGO))
            {
                GUILayout.EndVertical();
                return;
            }
            // Reached when Select found no AR_Reference child with a MeshRenderer, or its material
            // had no Texture2D main texture; itemSelected is already true, so this error stays
            // until another object is selected.
            if (referenceTexture == null)
            {
                EditorGUILayout.BeginVertical ("Box");
                EditorGUILayout.HelpBox("Reference texture deleted or modified. This item is not longer valid. Please, create a new ARItem and import the contents again", MessageType.Error, true);
                EditorGUILayout.EndVertical();
                GUILayout.EndVertical();
                return;
            }

            EditorGUILayout.BeginHorizontal();
            EditorGUILayout.LabelField ("Item Name:", GUILayout.Width (90));
            EditorGUILayout.HelpBox(itemName, MessageType.None);
            EditorGUILayout.EndHorizontal();

            // Show the selected textre
            EditorGUILayout.LabelField("Reference Image:"); 

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();

            // Box height keeps the image's aspect ratio at a fixed width of 120: a 640x480 texture
            // gives rel 1.333 and a height of 5 + 120/1.333 = 95.
            float rel = (float)referenceTexture.width / (float)referenceTexture.height;
            int menuWidth = 120;
            int padding   = 5;
            GUILayout.Box(referenceTexture, GUILayout.Width(menuWidth), GUILayout.Height(padding + menuWidth/rel));

            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

        
            bool exportingWindowsAvailable = false;
            if (!exportingWindowsAvailable || InternalEditorUtility.HasPro()) {
                exportAndroid = EditorGUILayout.Toggle("Android Asset Bundle", exportAndroid); 
                exportIOS = EditorGUILayout.Toggle("iOS Asset Bundle", exportIOS);

                // Building either bundle forces Copy to Resources off and greys out its toggle;
                // the toggle can be changed only when both bundle exports are unchecked.
                if (exportAndroid || exportIOS) {
                    EditorGUI.BeginDisabledGroup(true);
                   
                    copyToResources = false;
                }
                copyToResources = EditorGUILayout.Toggle("Copy to Resources", copyToResources);                 
                if (exportAndroid || exportIOS) {
                    EditorGUI.EndDisabledGroup();
                }
            } else {
                EditorGUI.BeginDisabledGroup(true);
                EditorGUILayout.Toggle("Android Asset Bundle", exportAndroid);
                exportAndroid = false;
                EditorGUILayout.Toggle("iOS Asset Bundle", exportIOS);
                exportIOS = false;
                EditorGUI.EndDisabledGroup();
                copyToResources = EditorGUILayout.Toggle("Copy to Resources", copyToResources);
                EditorGUILayout.HelpBox("Uploading bundles in Unity 4 requieres Unity Pro. \n\nYou will have to add the contents to the item at runtime by placing them in the Resources/ folder (see the example ExampleLocalContent for more information)", MessageType.Warning, true);
            }

            EditorGUILayout.PrefixLabel("Collection:");
            GUILayout.BeginHorizontal();

            if (settings == null)
                ReloadSettings();

            // The popup returns the chosen index, which is stored and later used both for the
            // collection name and for GetCollection.
            collectionSelected = EditorGUILayout.Popup (collectionSelected, settings.collection_names);
            GUILayout.EndHorizontal();


            // The Publish button appears only once collections have loaded; otherwise the message
            // points to the API key, because collections are fetched with it.
            if (settings.HasCollections () && ARItemGO != null && referenceTexture != null)
            {
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();

                if (GUILayout.Button("Publish New Item", GUILayout.Width(128)))
                {
                    ValidateItemAndUpload();
                }

                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            else
            {
                EditorGUILayout.HelpBox("You need to set a valid API key to publish the item.", MessageType.Error, true);
            }

            EditorGUI.indentLevel--;
            GUILayout.EndVertical();
        }
		
		/// <summary>
		/// Clears the cached item state and the editor selection, so the next pass shows the
		/// invalid-selection warning.
		/// </summary>
		void Deselect(){
            ARItemGO = null;
            itemSelected = false;
			referenceTexture = null;
			itemName = "No Name";
            Selection.activeGameObject = null;
		}

		/// <summary>
		/// Loads the selected item's name and a readable copy of its reference texture, once per
		/// selection. It returns false only when copying the pixels throws; a true result does not
		/// mean a texture was found.
		/// </summary>
		bool Select(GameObject g) 
		{
			if (itemSelected)
				return true;
			
			itemSelected = true;
            // Removes the prefix, so ARItem_Poster gives Poster; this name is used for the
            // published item and for its output folder.
            itemName = g.name.Replace("ARItem_", "");

            // Placeholder, so tex.name in the catch refers to an existing texture until the
            // material texture is assigned.
            Texture2D tex = new Texture2D(640, 480);
            foreach (Transform child in g.transform)
            {
                if (child.name.Equals(AR_Reference) && child.GetComponent<MeshRenderer>() != null)
                {                    
                    try
                    {
                        // GetPixels32 below throws a UnityException when this texture is not
                        // readable, and the catch reports that.
                        tex = child.GetComponent<MeshRenderer>().sharedMaterial.mainTexture as Texture2D;
                        if(tex == null)
                            return true;


                        // The pixels are copied into a new texture; this copy is the one later
                        // size-checked and encoded to JPEG on upload.
                        Color32[] p = tex.GetPixels32();
                        referenceTexture = new Texture2D(tex.width, tex.height);
                        referenceTexture.SetPixels32(p);
                        referenceTexture.Apply();
                        return true;
                    }
                    catch (UnityException e)
                    {
                        if (e.Message.StartsWith("Texture '" + tex.name + "' is not readable"))
                        {
                            CDebug.LogError("Please enable read/write on texture [" + tex.name + "]");
                        }    
                        // itemSelected stays true, so later passes return true with no texture and
                        // show the reference-texture error.
                        return false;                                                                                                 
                    }
                }
            }
            return true;
		}
		

		/// <summary>
		/// Turns the item into a prefab and builds one asset bundle per enabled platform, returning
		/// a map from platform suffix to bundle path. For itemName Poster and object ARItem_Poster,
		/// the bundled prefab is Assets/ARItems/Poster/tmpAssetBuildDirectory/ARItem_Poster.prefab
		/// and the Android bundle is Assets/ARItems/Poster/Poster_bundle_android.
		/// </summary>
		Dictionary<string,string> ExportGOAsBundles(GameObject go, bool exportAndroid, bool exportiOS, bool exportWindows){
            Dictionary<string,string> exportPathDictionary = new Dictionary<string,string>();
			PrefabType type = PrefabUtility.GetPrefabType (go);

			string goName = go.name;
			string itemBasePath = ARItems_dir + '/' + itemName;
			string tempBundlingDir = itemBasePath + '/' + "tmpAssetBuildDirectory";
			string itemPrefabName = goName + ".prefab";
			string itemInResourcesPath = itemBasePath + "/" + itemPrefabName;			
			string itemInBundleDir = tempBundlingDir + "/" + itemPrefabName;


			// The temporary folder is deleted at the end of each run that gets that far, so this
			// check refuses to build over one that was left in place.
			if (Directory.Exists (tempBundlingDir)) {
                CDebug.LogError("Directory "+tempBundlingDir+" already exists. Please delete it and try again to proceed");
				return null;
			}
						
			Directory.CreateDirectory (itemBasePath);
			Directory.CreateDirectory (tempBundlingDir);			

			string itemBaseName = itemName + "_bundle";
			
			bool destroyAfter = false;
			// A prefab asset is first instantiated into the scene, so the temporary prefab below
			// is made from a scene object; the instance is destroyed at the end.
			if (type == PrefabType.Prefab) {
				GameObject goOriginal = go;
				GameObject goInstantiated = GameObject.Instantiate (goOriginal) as GameObject;
				goInstantiated.name = goOriginal.name;
				goInstantiated.tag = goOriginal.tag;				
				go = goInstantiated;
				destroyAfter = true;
			} else if (type == PrefabType.None || type == PrefabType.PrefabInstance) {
				PrefabUtility.CreatePrefab (itemInResourcesPath, go);
			}

			// This temporary prefab is the only asset placed in the bundles.
			GameObject clonedGO = PrefabUtility.CreatePrefab (itemInBundleDir, go);

            // The Resources copy is made before the AR_Reference child is removed below.
            if (copyToResources)
            {
                var resourcePath = AssetDatabase.GetAssetPath(clonedGO);
                var assetName = Path.GetFileName (resourcePath);
                AssetDatabase.Refresh();
                AssetDatabase.CopyAsset(resourcePath, "Assets/Resources/"+assetName);
            }

			// Removes the first child named AR_Reference from the prefab asset itself (the true
			// flag allows destroying assets), so the reference object is not bundled; a missing
			// child only logs a warning.
			bool found = false;
			for (int i = clonedGO.transform.childCount - 1; i >= 0; i--) {
				GameObject child = clonedGO.transform.GetChild (i).gameObject;
				if (child.name.Equals (AR_Reference)) {
					found = true;
					GameObject.DestroyImmediate (child, true);
					break;
				}
			}
			if (!found) {
				CDebug.LogWarning ("Gameobject " + AR_Reference + " not found in item " + itemName + ".");
			}

            // Three parallel arrays indexed as windows, android, ios; the suffix names both the
            // bundle and the dictionary key, and a failed build simply leaves its key out.
            bool[] exportPlatforms = new bool[] { exportWindows, exportAndroid, exportiOS };
            string[] targetSuffixes = new string[] { "windows","android", "ios" };
            BuildTarget[] buildTargets = new BuildTarget[] { BuildTarget.StandaloneWindows, BuildTarget.Android, BuildTarget.iOS };
            for(int platformIdx = 0; platformIdx < buildTargets.Length; platformIdx++){
                if (exportPlatforms[platformIdx]) {
                    string bundleName            = itemBaseName + "_" + targetSuffixes[platformIdx];
                    bool success                 = ExportResource(itemInBundleDir, itemBasePath, bundleName, buildTargets[platformIdx]);
                if (success)
                {
                    exportPathDictionary.Add(targetSuffixes[platformIdx], itemBasePath + "/" + bundleName);                    
                }				
                }
            }
			

			// The instance made from a prefab asset is removed; for a scene object, the editor
			// selection is set to it.
			if (destroyAfter) {
				DestroyImmediate (go);
			} else {
				Selection.activeObject = go;				
			}
			// Deleting the temporary folder lets the next export pass the existence check above.
			FileUtil.DeleteFileOrDirectory (tempBundlingDir);
            return exportPathDictionary;
		}
		
        Dictionary<string,string> UploadBundles(Dictionary<string,string> bundles)
        {
            Dictionary<string,string> resultUrls = new Dictionary<string, string>();
            foreach(KeyValuePair<string,string> target in bundles)
            {
                var path = target.Value;
                var platform = target.Key;
                byte[] fileBytes = File.ReadAllBytes(path);
                // A failed upload returns null; the exception stops the publish before the item is
                // created, and the caller's catch reports it.
                string assetUrl = UploadBundle(fileBytes, itemName+"_bundle_"+platform+".unity3d");
                if (assetUrl == null)
                    throw new Exception("Unable to upload the " + platform + " bundle");
                resultUrls.Add(platform, assetUrl);
            }
            return resultUrls;
        }

        /// <summary>
        /// Sends one bundle as the multipart field file to the media endpoint, with the API key in
        /// the query string. It returns the file URL from the JSON response, or null on failure.
        /// </summary>
        string UploadBundle(byte[] bytes, string fileName){
			WWWForm form = new WWWForm();
			form.headers["Method"] = "POST";
			form.AddBinaryData ("file", bytes, fileName, "application/unity3d");
			form.headers ["Content-Type"] = "multipart/form-data";

            if (settings == null)
                ReloadSettings();

			string URL = CraftAREditorSettings.CRAFTAR_BASE_URL + "/api/v0/media/?api_key=" + settings.API_KEY;
			CDebug.Log ("CraftAR API - " + CraftAREditorSettings.CRAFTAR_BASE_URL + "/api/v0/media/");

			// WWW takes headers as a plain dictionary, so the form's headers are copied into one.
			Dictionary<string, string> headers = new Dictionary<string, string>();
			foreach (string k in form.headers.Keys)
			{
				headers.Add(k, form.headers[k]);
			}

			WWW www = new WWW(URL, form.data, headers);

		    // Polls until the request completes, so the method returns only with a finished
		    // response.
		    while (!www.isDone)
		    {
		    }

		    // A quoted "error" in the response counts as failure, even with HTTP success; a file
		    // name holding the word, such as Terror_bundle_android.unity3d, does not.
		    if (www.error != null || www.text.Contains("\"error\""))
		    {
		        CDebug.LogError (www.error + " - " + www.text);		        
		        return null;
		    }

			CDebug.Log ("Received: " + www.text);
			JSONObject responseData = new JSONObject (www.text);

			// The response's file field holds the hosted URL, which becomes bundle_url_<platform>
			// in the item content.
			string result = responseData["file"].str;

			CDebug.Log ("File uploaded to: "+result);

			return result;
		}

        /// <summary>
        /// Builds the item content. With Android and iOS URLs it yields {version:2,
        /// contents_v2:[{type:unity_content, bundle_url_android:…, bundle_url_ios:…}]}. Every
        /// platform shares the one entry, and an empty map leaves that entry with only its type.
        /// </summary>
        JSONObject GetContentsForBundles(Dictionary<string,string> bundlesUrls)
        {
            JSONObject result = new JSONObject();
            result.AddField("version", 2);

            JSONObject bundleList = new JSONObject();
            JSONObject bundle = new JSONObject();
            bundle.AddField("type", "unity_content");
            foreach (KeyValuePair<string, string> bundlePair in bundlesUrls)
            {
                var bundleType = bundlePair.Key;
                var bundleUrl = bundlePair.Value;
                bundle.AddField("bundle_url_" + bundleType, bundleUrl);
            }

            bundleList.Add(bundle);

            result.AddField("contents_v2", bundleList);
            return result;
        }
        
        /// <summary>
        /// Creates a trackable item named itemName in the collection at collectionUrl and returns
        /// the parsed response, or null when the request reports an error; the response body is not
        /// searched for an error field here.
        /// </summary>
        JSONObject PostItemWithContents(string itemName, string collectionUrl, JSONObject contentsJSON)
        {
		    JSONObject outJson = new JSONObject();
		    outJson.AddField("collection", collectionUrl);
		    outJson.AddField("name", itemName);            
		    outJson.AddField("trackable", true);
		    outJson.AddField("content", contentsJSON);

            if (settings == null)
                ReloadSettings();

		    string URL = CraftAREditorSettings.CRAFTAR_BASE_URL + "/api/v0/item/?api_key="+settings.API_KEY;

		    Dictionary<string, string> headers = new Dictionary<string, string>();
		    headers.Add ("Content-Type","application/json");

			WWW www = new WWW(URL, Encoding.UTF8.GetBytes (outJson.ToString()), headers);
		    CDebug.Log ("CraftAR API - " + CraftAREditorSettings.CRAFTAR_BASE_URL + "/api/v0/item/");
		    while (!www.isDone)
		    {
		    }
		    if (www.error != null)
		    {
		        CDebug.LogError (www.error.ToString ());
                return null;
		    }

		    CDebug.Log ("Received: " + www.text);
			JSONObject responseData = new JSONObject (www.text);

            return responseData;
        }

        bool UploadReferenceImage(string itemUrl, Texture2D referenceImage)
        {

            if (ValidateReferenceImage(referenceImage))
            {
				// The JPEG bytes go in the file field together with the item URI, which links the
				// image to the item just created.
				byte[] imageAsBytes = referenceImage.EncodeToJPG();
				
		        WWWForm form = new WWWForm();
		        form.headers["Method"] = "POST";
		        form.AddField("item", itemUrl);
				form.AddBinaryData ("file", imageAsBytes);
		        form.headers ["Content-Type"] = "multipart/form-data";        
                
                string assetURI = CraftAREditorSettings.CRAFTAR_BASE_URL + "/api/v0/image/?api_key=" + settings.API_KEY;
		        CDebug.Log("CraftAR API - " + CraftAREditorSettings.CRAFTAR_BASE_URL + "/api/v0/image/");
		        

			    Dictionary<string, string> headers = new Dictionary<string, string>();
		        foreach(string k in form.headers.Keys) headers.Add(k, form.headers[k]);
				WWW www = new WWW(assetURI, form.data, headers);
			
			    while(!www.isDone)
			    {
			    }
		        
		        // Any occurrence of the word error in the body counts as failure, and the caller
		        // then deletes the item.
		        if (www.error != null || www.text.Contains("error"))
		        {
		            CDebug.LogError (www.error + " - " + www.text);
		            return false;						
		        }
		        

		        CDebug.Log ("Received: " + www.text);
                JSONObject responseData = new JSONObject(www.text);
                
                string result = responseData["file"].str;
                CDebug.Log("File uploaded to: " + result);
                return true;
            }
            else
            {
                // Reached when ValidateReferenceImage rejects the size; the caller then deletes
                // the item as well.
                CDebug.LogError("Reference Image shorter edge must be larger than " + 288 + " pixels");
                return false;
            }
        
        }
        
        /// <summary>
        /// Checks that the shorter edge is at least 288 pixels: 640x480 passes on its 480 height,
        /// 400x250 fails on 250, and a square image is measured by its width.
        /// </summary>
        bool ValidateReferenceImage(Texture2D referenceImage)
        {
            bool isLandscape = referenceImage.width > referenceImage.height;
            int shorterEdge = isLandscape ? referenceImage.height : referenceImage.width;

            bool imageOk = shorterEdge >= 288;
            return imageOk;
        }
		
		/// <summary>
		/// Builds one bundle named assetBundleName that holds only the prefab at prefabPath,
		/// written into itemDirectory for the given target; the returned manifest converts to false
		/// when the build produces none.
		/// </summary>
		public static bool ExportResource(string prefabPath,string itemDirectory, string assetBundleName, BuildTarget buildTarget) {
            AssetBundleBuild[] buildMap = new AssetBundleBuild[1];
            buildMap[0].assetNames = new string[]{ prefabPath };
            buildMap[0].assetBundleName = assetBundleName;
            bool success = (bool)BuildPipeline.BuildAssetBundles(itemDirectory, buildMap, BuildAssetBundleOptions.None, buildTarget);
            return success;
		}



		/// <summary>
		/// True while anything is selected in the editor.
		/// </summary>
		static bool ValidateExportResource() {
			return Selection.activeObject != null;
		}
		
		/// <summary>
		/// Creates an instance of T and passes it to the Project window, which saves it in the
		/// current folder as New &lt;TypeName&gt;.asset.
		/// </summary>
		public static void CreateAsset<T>() where T : ScriptableObject
		{
			T asset = ScriptableObject.CreateInstance<T>();
			
			ProjectWindowUtil.CreateAsset(asset, "New " + typeof(T).Name + ".asset");
		}
        
        /// <summary>
        /// Stores the key currently held in the settings, so OnEnable can restore it next time.
        /// </summary>
        void SaveAPIKey() {
            if (settings == null)
                ReloadSettings();
            
            EditorPrefs.SetString (PREF_API_KEY, settings.API_KEY);
        }

        /// <summary>
        /// Sends a synchronous DELETE for the item with this uuid and reads and discards the
        /// response body. An error status makes GetResponse throw, and the caller's catch reports
        /// that as a failed publish.
        /// </summary>
        void deleteItem(string uuid)
        {
            if (settings == null)
                ReloadSettings();
            
            var URL = CraftAREditorSettings.CRAFTAR_BASE_URL + "/api/v0/item/" + uuid + "/?api_key=" + settings.API_KEY;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL);
            request.Method = "DELETE";

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream data = response.GetResponseStream();
            StreamReader reader = new StreamReader(data, Encoding.UTF8);

            string deletedItemInfo = reader.ReadToEnd();
            response.Close();
            reader.Close();                        
        }
	}
