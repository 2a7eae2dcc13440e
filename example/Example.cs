// The example: one short program that plays the device for the runtime scripts.
//   collection <bundle.json> [syncFolder]   on-device collections and AR items (Android)
//   frame <camW>x<camH> <screenW>x<screenH> <cameraRotation>   camera frame view
//   error <nativeCode> <message>   native iOS error
//   destroy   DestroyOnStart
using System;
using System.Linq;
using System.Runtime.InteropServices;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Implements both callback interfaces by printing each outcome, so one instance serves as the
/// manager's handler and as every collection's sync handler.
/// </summary>
public class Example : ICraftARCollectionManagerInterface, CraftAROnDeviceCollection.CraftAROnDeviceCollectionCallbacks
{
    /// <summary>
    /// Lets the error command place a native error that CommonsIOS.getLastError then reads back and
    /// prints.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "_PushLastError")]
    static extern void PushLastError(int code, string message);

    public void AddCollectionFailed() => Console.WriteLine("Add collection failed");
    public void CollectionAdded(String uuid) => Console.WriteLine("Collection added: " + uuid);
    public void CollectionDeleted() => Console.WriteLine("Collection deleted");
    public void DeleteCollectionFailed() => Console.WriteLine("Delete collection failed");
    public void AddCollectionProgress(float progress) => Console.WriteLine("Add progress: " + progress);
    public void SyncFinished(CraftAROnDeviceCollection collection) => Console.WriteLine("Sync finished: " + collection.GetName());
    public void SyncProgress(CraftAROnDeviceCollection collection, float progress) => Console.WriteLine("Sync progress: " + progress);
    public void SyncFailed(CraftAROnDeviceCollection collection, CraftARError error) => Console.WriteLine("Sync failed: " + error.errorCode + " " + error.errorMessage);

    public static void Main(string[] args)
    {
        // With no arguments FirstOrDefault gives null, which falls through to the usage text.
        switch (args.FirstOrDefault())
        {
            case "collection":
                // The sync folder is optional; without it an empty string is set as the sync URL.
                Collections(args[1], args.Length > 2 ? args[2] : "");
                break;
            case "frame":
                Frame(args[1], args[2], int.Parse(args[3]));
                break;
            case "error":
                PushLastError(int.Parse(args[1]), args[2]);
                CraftARError error = CommonsIOS.getLastError();
                Console.WriteLine("Error: " + error.errorCode + " " + error.errorMessage);
                break;
            case "destroy":
                var reference = new GameObject("AR_Reference");
                reference.AddComponent<DestroyOnStart>();
                // Start is sent by hand, and the next line reports, through the object's bool
                // conversion, whether the destroy has taken effect.
                reference.SendMessage("Start");
                Console.WriteLine("AR_Reference after Start: " + (reference ? "present" : "gone"));
                break;
            default:
                Console.WriteLine("Usage: Example collection <bundle.json> [syncFolder] | frame <camW>x<camH> <screenW>x<screenH> <cameraRotation> | error <code> <message> | destroy");
                break;
        }
    }

    static void Collections(string bundle, string syncFolder)
    {
        var handler = new Example();
        // The factory picks the platform's manager; the handler receives add and delete outcomes.
        CraftARCollectionManagerInterface manager = CraftARCollectionManagerInterface.CreateCraftARCollectionManagerInterface(handler);
        manager.setCollectionSyncURL(syncFolder);
        manager.addCollectionFromBundle(bundle);
        foreach (CraftAROnDeviceCollection collection in manager.getCollections())
        {
            Console.WriteLine("Collection " + collection.GetUUID() + " '" + collection.GetName() + "' tokens: " + string.Join(", ", collection.GetTokens()));
            // The handler is set before Sync, so the progress, finish or failure of this sync
            // reach this instance.
            collection.setCraftAROnDeviceCollectionCallbacksHandler(handler);
            collection.Sync();
            foreach (String uuid in collection.ListItems())
            {
                CraftARItem item = collection.GetItem(uuid);
                Console.WriteLine("Item " + item.uuid + " '" + item.itemName + "' url " + item.url + " custom " + item.custom + " (" + item.GetType().Name + ")");
                // Only AR items get content and a pose; on Android GetItem returns CraftARItemAR
                // for them.
                if (item is CraftARItemAR arItem)
                {
                    arItem.contentInstance = new GameObject("Content");
                    // The pose is set for this uuid through the Java Item class, with rotation w,
                    // x, y, z = 1, 0, 0, 0 and translation 0.1, 0.2, 1.5; the Update after it lets
                    // the item read the pose before its fields are printed.
                    new AndroidJavaClass("craftar.device.Item").CallStatic("setPose", uuid, new double[] { 1, 0, 0, 0 }, new double[] { 0.1, 0.2, 1.5 });
                    arItem.Update();
                    Console.WriteLine("  bundle " + arItem.contentBundleURL + ", tracked " + arItem.IsTracked + " at " + arItem.ItemTranslation + " rotation " + arItem.ItemRotation + " size " + arItem.ReferenceImageSize);
                    // After lost, Update runs again so the item sees the loss, and content
                    // visibility is then printed with tracking-following switched on and off.
                    new AndroidJavaClass("craftar.device.Item").CallStatic("lost", uuid);
                    arItem.Update();
                    arItem.SetUpdateWithTracking(true);
                    Console.WriteLine("  lost: tracked " + arItem.IsTracked + ", content shown " + arItem.isContentEnabled());
                    arItem.SetUpdateWithTracking(false);
                    Console.WriteLine("  not following tracking: content shown " + arItem.isContentEnabled());
                }
            }
            // The same unlisted token is then used for a lookup, a sync, an add and a delete, so
            // their outcomes print through the callbacks above.
            Console.WriteLine("Collection with token 'unknown': " + (manager.getCollectionWithToken("unknown") == null ? "none" : "found"));
            collection.Sync("unknown");
            manager.addCollectionWithToken("unknown");
            // foreach runs over the List built by getCollections, so deleting the collection here
            // does not change the sequence being iterated.
            manager.deleteCollection(collection);
            manager.deleteCollectionWithToken("unknown");
        }
    }

    /// <summary>
    /// Builds a CraftARSDK object, an orthographic GUI camera and a quad with a hidden renderer and
    /// a FrameTextureToUI, sends Awake, Start and Update by hand, and prints the view state before
    /// and after the camera size is known.
    /// </summary>
    static void Frame(string camera, string screen, int cameraRotation)
    {
        var sdk = new GameObject("CraftARSDK");
        sdk.AddComponent<CraftARSDK>();
        var guiCamera = new GameObject("GUICamera").AddComponent<Camera>();
        guiCamera.orthographic = true;
        var quad = new GameObject("CameraFrame");
        var frameRenderer = quad.AddComponent<MeshRenderer>();
        frameRenderer.enabled = false;
        frameRenderer.material = new Material(Shader.Find("Unlit/Texture"));
        var view = quad.AddComponent<FrameTextureToUI>();
        view.guiCamera = guiCamera;
        // Each size is parsed from WxH, so "720x1280" gives {720, 1280}.
        int[] screenSize = screen.Split('x').Select(int.Parse).ToArray(), cameraSize = camera.Split('x').Select(int.Parse).ToArray();
        Screen.width = screenSize[0];
        Screen.height = screenSize[1];
        Screen.orientation = ScreenOrientation.Portrait;
        sdk.SendMessage("Awake");
        quad.SendMessage("Awake");
        view.setCameraRotation(cameraRotation);
        sdk.SendMessage("Start");
        quad.SendMessage("Start");
        // This first Update runs before the camera size is set, showing the view state at that
        // point.
        quad.SendMessage("Update");
        Console.WriteLine("Before the camera delivers: view " + (frameRenderer.enabled ? "on" : "off"));
        WebCamTexture.deviceWidth = cameraSize[0];
        WebCamTexture.deviceHeight = cameraSize[1];
        // Each orientation sets the screen sides to match it: for a 720x1280 screen, Portrait
        // gives 720x1280 and LandscapeLeft 1280x720.
        foreach (var orientation in new[] { ScreenOrientation.Portrait, ScreenOrientation.LandscapeLeft })
        {
            Screen.width = orientation == ScreenOrientation.Portrait ? screenSize[0] : screenSize[1];
            Screen.height = orientation == ScreenOrientation.Portrait ? screenSize[1] : screenSize[0];
            Screen.orientation = orientation;
            quad.SendMessage("Update");
            quad.SendMessage("Update");
            Console.WriteLine(orientation + " " + Screen.width + "x" + Screen.height + ": view " + (frameRenderer.enabled ? "on" : "off") + ", texture " + frameRenderer.material.mainTexture.width + "x" + frameRenderer.material.mainTexture.height
                + ", frame rotation " + view.getCurrentFrameRotation() + ", scale " + quad.transform.localScale);
        }
    }
}
