/*
 * Wizard that asks for a reference image, an item name and a collection. On Upload, it converts
 * the image to a JPEG within size bounds and saves it as SavedJPG.jpg in the project root. The
 * Upload button is enabled only once an image is chosen.
 */
using UnityEngine;
using UnityEditor;
using System.IO;

    public class CraftARItemContentUploadWizard : ScriptableWizard
    {
        public Texture2D ARReferenceImage = null;
        private byte[] imageJPG;
        public string ARItemName = "New ARItem";
        public string ARCollection = "My Collection";

        public CraftARItemContentUploadWizard()
        {

        }

        public static void CreateWizard()
        {
            ScriptableWizard.DisplayWizard<CraftARItemContentUploadWizard>("Upload AR Item", "Upload");
        }
        void OnWizardCreate()
        {
            try
            {
                Color32[] p = ARReferenceImage.GetPixels32();
                // Copying into an RGB24 texture without mipmaps needs a readable source; a
                // non-readable one throws the UnityException reported below.
                Texture2D toSave = new Texture2D(ARReferenceImage.width, ARReferenceImage.height, TextureFormat.RGB24, false);
                toSave.SetPixels32(p);
                toSave.Apply();

                // A side over 640x480 means the image is passed 640x480, as with 800x200;
                // otherwise a side under 400x300 means it is passed 400x300, as with 320x480.
                if (toSave.width > 640 || toSave.height > 480)
                {
                    // Scale image to max 640x480
                    TextureScale.Bilinear(toSave, 640, 480);
                }
                else if (toSave.width < 400 || toSave.height < 300)
                {
                    // Scale image to min 400x300
                    TextureScale.Bilinear(toSave, 400, 300);
                }

                imageJPG = toSave.EncodeToJPG();
                // dataPath is the Assets folder, so /.. places the file beside it in the project
                // root.
                File.WriteAllBytes(Application.dataPath + "/../SavedJPG.jpg", imageJPG);

                WWWForm form = new WWWForm();
                form.AddField("bundle_url_ios", "URL");
                form.AddField("bundle_url_android", "URL");
                form.AddBinaryData("fileUpload", imageJPG);

            }
            catch (UnityException e)
            {
                if (e.Message.StartsWith("Texture '" + ARReferenceImage.name + "' is not readable"))
                {
                    CDebug.LogError("Please enable read/write on texture [" + ARReferenceImage.name + "] in Import Settings -> Advanced -> Read/Write Enabled");
                }
            }
        }

        /// <summary>
        /// isValid controls the Upload button, so the button stays disabled until ARReferenceImage
        /// is set.
        /// </summary>
        void OnWizardUpdate()
        {
            titleContent.text = "Upload AR Item";
            helpString =
                    "Please fullfill the following fields.";

            if (ARReferenceImage == null)
            {
                errorString = "Please select an image or texture to act as the AR Item reference image marker.";
                isValid = false;
            }
            else
            {
                errorString = "";
                isValid = true;
            }
        }

    }
