/*
 * Editor wizard that takes an item name and a reference texture, checks them each time a field
 * changes, and on Create builds a new AR item scene. OnWizardUpdate enables the Create button
 * through isValid. When the chosen texture asset differs from the last one, it also reimports that
 * texture as readable with no power-of-two scaling. OnWizardCreate then regenerates the ARItem
 * prefab from its .pfx copy, saves a half-transparent material for the texture in the item's
 * folder, opens a fresh scene with the prefab in it, and resizes the AR_Reference child to the
 * image's proportions. CreateWizard offers to save the active scene first and opens nothing if the
 * user cancels, because Create replaces the current scene.
 */
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CraftARItemContentWizard : ScriptableWizard {
    
    /// <summary>
    /// Minimum length, in pixels, of the reference image's shorter side; a 300x200 image fails
    /// because 200 &lt; 288.
    /// </summary>
    static int REFERENCE_IMAGE_MIN_SHORTER_EDGE = 288;
    
    public Texture2D referenceImage;
    
    public string itemName = "";

    /// <summary>
    /// Asset path of the texture last reimported, so repeated OnWizardUpdate calls with the same
    /// image skip the reimport.
    /// </summary>
    string referencePath = "";
        
    public static void CreateWizard(){
        if (!EditorSceneManager.SaveModifiedScenesIfUserWantsTo( new Scene[]{SceneManager.GetActiveScene()} ))
            return;
        // Create wizard window
        ScriptableWizard.DisplayWizard<CraftARItemContentWizard>("New AR Item", "Create");
        
    }

    void OnWizardCreate(){
        /**
         * SETUP CRAFTAR ITEM
         **/
        //Delete any remaining ARItem inside the app resources
        FileUtil.DeleteFileOrDirectory ("Assets/CraftAR/Prefabs/ARItem.prefab");
        // Refreshing after each file operation keeps the asset database matched to the files on
        // disk, so the load below finds the freshly copied prefab.
        AssetDatabase.Refresh ();
        
        //Create new ARItem from resource file
        FileUtil.ReplaceFile ("Assets/CraftAR/Prefabs/ARItem.pfx", "Assets/CraftAR/Prefabs/ARItem.prefab");        
        AssetDatabase.Refresh ();

        //Load item resource file
        GameObject itemPrefab = AssetDatabase.LoadAssetAtPath ("Assets/CraftAR/Prefabs/ARItem.prefab",typeof(GameObject)) as GameObject;
        // Returns before any material, folder or scene is created.
        if (itemPrefab == null) {
            EditorUtility.DisplayDialog("Error creating ARItem", "Could not find 'ARItem.prefab' at 'Assets/CraftAR/Prefabs/'", "OK", "");
            return;
        } 

                
        //Configure and save new reference material
        Material refMaterial = new Material(Shader.Find("Transparent/Diffuse"));        
        refMaterial.mainTexture = referenceImage;
        refMaterial.hideFlags = HideFlags.HideInInspector;        

        Color color = refMaterial.color;
        // Sets the material's alpha to 0.5, so the reference image is drawn at half opacity.
        color.a = .5f;
        refMaterial.color = color;
        
        
        // OnWizardUpdate rejects names whose folder already exists, so this directory is new when
        // Create runs.
        string itemDirectory = CraftAREditor.ARItems_dir + "/" + itemName;
        System.IO.Directory.CreateDirectory (itemDirectory);
        AssetDatabase.CreateAsset (refMaterial, itemDirectory + "/AR_Reference_" + itemName +  ".mat");
        
        /**
         * SETUP THE SCENE IN WHICH THE ARITEM CAN BE EDITED
         */
        //Clear current scene
        EditorSceneManager.NewScene( NewSceneSetup.DefaultGameObjects );
        

        //Create instance in current scene
        GameObject item = (GameObject)GameObject.Instantiate (itemPrefab, Vector3.zero, Quaternion.identity);
        // LoadCraftAR's static constructor adds this tag when the build target is Android or iOS.
        item.tag = "ARItem";
        item.name = "ARItem_" + itemName;        
        // The prefab must have a direct child named AR_Reference with a MeshRenderer; otherwise
        // this throws after the scene has already been replaced.
        GameObject refGO = item.transform.Find ("AR_Reference").gameObject;
        refGO.GetComponent<MeshRenderer>().material = refMaterial;

        
        // Removes the main camera that the default scene setup added.
        GameObject.DestroyImmediate (Camera.main.gameObject);

        // Width over height: a 640x480 image gives 1.333, so the y scale becomes 0.75 while x
        // stays 1, matching the image's proportions.
        float scale = (float)referenceImage.width / (float)referenceImage.height;

        Vector3 refScale = refGO.transform.localScale;
        refScale.x = 1f;
        refScale.y = 1f / scale;
        refScale.z = 1f;

        refGO.transform.localScale = refScale;
    }

    void OnWizardUpdate() {
        
        string itemPath = CraftAREditor.ARItems_dir + "/" + itemName;

        titleContent.text = "Create new CraftARItem";
        helpString = "\tSet the name and reference image for this CraftARItem. This image should have " +
                     "\n\tat least 288 pixels in its shortest edge." + 
                     "\n" +
                     "\n\tOnce created, you can design the Augmented Reality scene that will appear when" +
                     "\n\tthis reference image is recognized.";
        // Checks run in order and the first failure wins: name, then image, then folder, then
        // size.
        if(itemName == "") {
            errorString = "Please set a name for the new CraftARItem.";
            isValid = false;
        }else if(referenceImage == null) {
            errorString = "Please select an image or texture to act as the CraftARItem reference image.";
            isValid = false;
        }else if(System.IO.Directory.Exists( itemPath )){
            errorString = "Item " + itemName + " already exists. Please, delete it or choose another name to proceed (item found in " + itemPath + ").";
            isValid = false;
        }else{

            //If valid CraftARItem, configure reference image to be readable
            string newReferencePath = AssetDatabase.GetAssetPath (referenceImage);
            // Reimports only when the selected texture's path changes.
            if (referencePath != newReferencePath) {
                referencePath = newReferencePath;
                string assetPath = AssetDatabase.GetAssetPath(referenceImage);
                TextureImporter textureImporter = AssetImporter.GetAtPath(assetPath) as TextureImporter;
                // Readable and unscaled so the width and height read below, and in OnWizardCreate,
                // are the image's own pixel size.
                textureImporter.isReadable = true;
                textureImporter.npotScale = TextureImporterNPOTScale.None;
                AssetDatabase.ImportAsset(assetPath);
                AssetDatabase.SaveAssets();
            } 


            // For example, a 1024x256 image gives 256 < 288 and is rejected.
            int minSide = Mathf.Min ( referenceImage.width, referenceImage.height );
            if(  minSide < REFERENCE_IMAGE_MIN_SHORTER_EDGE ){
                errorString = "Reference image is too small. Please select a reference image with the shortest edge larger than " + REFERENCE_IMAGE_MIN_SHORTER_EDGE + " pixels.";
                isValid = false;
            }else{
                errorString = "";
                isValid = true;
            }    
        }    
    }
}
