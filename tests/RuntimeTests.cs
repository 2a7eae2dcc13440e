/*
 * Tests the runtime side: the on-device collection manager and its collections, AR item tracking,
 * the native helpers in CommonsIOS, DestroyOnStart and the camera frame view. CollectionTests
 * implements both callback interfaces itself and logs each callback as a string in seen, so a test
 * checks the exact order of events. Its constructor writes one bundle JSON both as bundle.json and
 * under the collection token's file name, then sets the temp folder as the sync URL. Adding by
 * token and syncing find their data there, and an unknown token finds no file. DeviceTests seeds
 * the native error stack through the _PushLastError entry point and then reads it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

/// <summary>On-device collections and AR items on the Android stand-in.</summary>
public class CollectionTests : ICraftARCollectionManagerInterface, CraftAROnDeviceCollection.CraftAROnDeviceCollectionCallbacks, IDisposable
{
    /// <summary>
    /// Callback log in arrival order; tests clear it before the part they check.
    /// </summary>
    readonly List<string> seen = new List<string>();
    readonly string folder = Directory.CreateTempSubdirectory("device").FullName;
    /// <summary>
    /// A fresh uuid per test; lookups filter by it, so other collections the manager holds do not
    /// affect the asserts.
    /// </summary>
    readonly string id = Guid.NewGuid().ToString("N");
    readonly CraftARCollectionManagerInterface manager;

    void ICraftARCollectionManagerInterface.AddCollectionFailed() => seen.Add("add failed");
    void ICraftARCollectionManagerInterface.CollectionAdded(String uuid) => seen.Add("added " + uuid);
    void ICraftARCollectionManagerInterface.CollectionDeleted() => seen.Add("deleted");
    void ICraftARCollectionManagerInterface.DeleteCollectionFailed() => seen.Add("delete failed");
    void ICraftARCollectionManagerInterface.AddCollectionProgress(float progress) => seen.Add("progress " + progress);
    void CraftAROnDeviceCollection.CraftAROnDeviceCollectionCallbacks.SyncFinished(CraftAROnDeviceCollection c) => seen.Add("sync finished " + c.GetUUID());
    void CraftAROnDeviceCollection.CraftAROnDeviceCollectionCallbacks.SyncProgress(CraftAROnDeviceCollection c, float progress) => seen.Add("sync progress " + progress);
    void CraftAROnDeviceCollection.CraftAROnDeviceCollectionCallbacks.SyncFailed(CraftAROnDeviceCollection c, CraftARError error) => seen.Add("sync failed " + error.errorCode);

    public CollectionTests()
    {
        // One AR item with a content bundle and a 640x480 reference size, plus one non-AR item
        // with no contents.
        var bundle = "{\"uuid\":\"" + id + "\",\"name\":\"Posters\",\"tokens\":[\"tok-" + id + "\"],\"items\":["
            + "{\"uuid\":\"ar-" + id + "\",\"name\":\"Poster\",\"url\":\"http://poster\",\"custom\":\"c\",\"ar\":true,\"contents\":[\"http://bundle\"],\"width\":640,\"height\":480},"
            + "{\"uuid\":\"info-" + id + "\",\"name\":\"Flyer\",\"ar\":false}]}";
        File.WriteAllText(Path.Combine(folder, "bundle.json"), bundle);
        // The token-named copy is what addCollectionWithToken and Sync with a token load;
        // "unknown" has no such file and fails.
        File.WriteAllText(Path.Combine(folder, "tok-" + id + ".json"), bundle);
        manager = CraftARCollectionManagerInterface.CreateCraftARCollectionManagerInterface(this);
        manager.setCollectionSyncURL(folder);
    }

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void ManagerAddsListsFindsAndDeletesCollections()
    {
        Assert.IsType<CraftARCMInterfaceAndroid>(manager);
        manager.addCollectionFromBundle(Path.Combine(folder, "bundle.json"));
        // Adding reports progress 0.5 and then 1 before the added callback with the collection's
        // uuid.
        Assert.Equal(new[] { "progress 0.5", "progress 1", "added " + id }, seen);
        var collection = manager.getCollections().Single(c => c.GetUUID() == id);
        Assert.Same(collection, manager.getCollectionWithToken("tok-" + id));
        Assert.Null(manager.getCollectionWithToken("unknown"));
        seen.Clear();
        // The first delete succeeds; the second finds the collection already gone and reports
        // "delete failed".
        manager.deleteCollectionWithToken("tok-" + id);
        manager.deleteCollectionWithToken("tok-" + id);
        manager.addCollectionWithToken("tok-" + id);
        manager.deleteCollection(collection);
        manager.addCollectionFromBundle(Path.Combine(folder, "missing.json"));
        manager.addCollectionWithToken("unknown");
        // Trace: deleted, delete failed, re-add by token (two progress steps and added), deleted
        // by object, then a missing bundle file and an unknown token each give "add failed".
        Assert.Equal(new[] { "deleted", "delete failed", "progress 0.5", "progress 1", "added " + id, "deleted", "add failed", "add failed" }, seen);
        Assert.DoesNotContain(manager.getCollections(), c => c.GetUUID() == id);
    }

    [Fact]
    public void CollectionSyncsListsAndGivesItsItems()
    {
        manager.addCollectionFromBundle(Path.Combine(folder, "bundle.json"));
        var collection = manager.getCollectionWithToken("tok-" + id);
        Assert.Equal("Posters", collection.GetName());
        Assert.Equal(new[] { "tok-" + id }, collection.GetTokens());
        collection.setCraftAROnDeviceCollectionCallbacksHandler(this);
        seen.Clear();
        collection.Sync("tok-" + id);
        // Sync without a token gives the same events as syncing with the collection's own token.
        collection.Sync();
        collection.Sync("unknown");
        Assert.Equal(new[] { "sync progress 0.5", "sync progress 1", "sync finished " + id, "sync progress 0.5", "sync progress 1", "sync finished " + id, "sync failed COLLECTION_MISSING_FILES" }, seen);
        Assert.Equal(new List<string> { "ar-" + id, "info-" + id }, collection.ListItems());
        // Only items marked "ar": true come back as CraftARItemAR; an unknown uuid gives null.
        var item = Assert.IsType<CraftARItemAR>(collection.GetItem("ar-" + id));
        // A tuple comparison checks all five fields in one assert.
        Assert.Equal(("ar-" + id, "Poster", "http://poster", "c", "http://bundle"), (item.uuid, item.itemName, item.url, item.custom, item.contentBundleURL));
        Assert.IsNotType<CraftARItemAR>(collection.GetItem("info-" + id));
        Assert.Null(collection.GetItem("unknown"));
    }

    [Fact]
    public void ARItemFollowsTheTrackerAndShowsItsContentAccordingly()
    {
        manager.addCollectionFromBundle(Path.Combine(folder, "bundle.json"));
        var item = (CraftARItemAR)manager.getCollectionWithToken("tok-" + id).GetItem("ar-" + id);
        item.contentInstance = new GameObject("Content");
        var tracker = new AndroidJavaClass("craftar.device.Item");
        // Pose for this uuid: rotation as x, y, z, w of 0.5 each, and translation (1, 2, 3);
        // Update reads it into the item.
        tracker.CallStatic("setPose", "ar-" + id, new double[] { 0.5, 0.5, 0.5, 0.5 }, new double[] { 1, 2, 3 });
        item.Update();
        Assert.True(item.IsTracked);
        Assert.Equal((new Vector3(1, 2, 3), new Quaternion(0.5f, 0.5f, 0.5f, 0.5f), new Vector2(640, 480)), (item.ItemTranslation, item.ItemRotation, item.ReferenceImageSize));
        // When the item is lost, IsTracked turns false but the last translation is kept.
        tracker.CallStatic("lost", "ar-" + id);
        item.Update();
        Assert.False(item.IsTracked);
        Assert.Equal(new Vector3(1, 2, 3), item.ItemTranslation);
        // Following tracking while the item is lost hides the content; turning it off shows the
        // content again.
        item.SetUpdateWithTracking(true);
        Assert.False(item.isContentEnabled());
        item.SetUpdateWithTracking(false);
        Assert.True(item.isContentEnabled());
    }
}

public class DeviceTests
{
    /// <summary>
    /// Pushes a code and message onto the native last-error stack that CommonsIOS.getLastError
    /// pops.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "_PushLastError")]
    static extern void PushLastError(int code, string message);

    [Fact]
    public void NativeErrorsAreMappedAndPopped()
    {
        PushLastError(24, "already added");
        PushLastError(1, "internal");
        PushLastError(21, "bad token");
        // The query is lazy, so the pops happen while Assert.Equal enumerates; they still come out
        // last-pushed first: 21, then 1, then 24.
        var errors = Enumerable.Range(0, 3).Select(_ => CommonsIOS.getLastError()).Select(e => e.errorCode + " " + e.errorMessage);
        Assert.Equal(new[] { "INVALID_TOKEN bad token", "SEARCH_ERROR internal", "ADD_ITEM_ERROR already added" }, errors);
        // Single native codes map directly: 16 to SEARCH_ERROR_IMAGE_TOO_SMALL and 28 to
        // INTERNAL_ERROR.
        Assert.Equal(CraftARError.SEARCH_ERROR_IMAGE_TOO_SMALL, CommonsIOS.ErrorCodeFromNative(16));
        Assert.Equal(CraftARError.INTERNAL_ERROR, CommonsIOS.ErrorCodeFromNative(28));
    }

    [Fact]
    public void NativeStringListsAreReadToTheirEnd()
    {
        // Three pointer slots, where the third is a null terminator that ends the read after "a"
        // and "bc".
        var array = Marshal.AllocHGlobal(3 * IntPtr.Size);
        Marshal.WriteIntPtr(array, Marshal.StringToHGlobalAnsi("a"));
        Marshal.WriteIntPtr(array, IntPtr.Size, Marshal.StringToHGlobalAnsi("bc"));
        Marshal.WriteIntPtr(array, 2 * IntPtr.Size, IntPtr.Zero);
        Assert.Equal(new List<string> { "a", "bc" }, CommonsIOS.StringListFromPtrArr(array));
        // A null string pointer reads as null, not as an empty string.
        Assert.Null(CommonsIOS.StringFromPtr(IntPtr.Zero));
    }

    [Fact]
    public void DestroyOnStartRemovesItsObject()
    {
        var reference = new GameObject("AR_Reference");
        reference.AddComponent<DestroyOnStart>();
        reference.SendMessage("Start");
        // Unity's bool conversion of an Object is false once the object is destroyed.
        Assert.False(reference);
    }

    /// <summary>
    /// Each row gives the screen orientation and size, the camera rotation passed in, and the
    /// expected frame rotation and quad scale.
    /// </summary>
    [Theory]
    [InlineData(ScreenOrientation.Portrait, 1080, 1920, 0, 0, -17.7778f, 10f)]
    [InlineData(ScreenOrientation.LandscapeLeft, 1920, 1080, 0, 90, -31.6049f, 17.7778f)]
    [InlineData(ScreenOrientation.Portrait, 1080, 1920, 90, 90, -10f, 5.625f)]
    public void FrameViewStaysOffUntilTheCameraDeliversThenFillsTheView(ScreenOrientation orientation, int width, int height, int cameraRotation, float rotation, float scaleX, float scaleY)
    {
        // A device width of zero means the camera has not delivered a frame yet.
        WebCamTexture.deviceWidth = 0;
        Screen.orientation = orientation;
        (Screen.width, Screen.height) = (width, height);
        var sdk = new GameObject("CraftARSDK");
        sdk.AddComponent<CraftARSDK>();
        var quad = new GameObject("CameraFrame");
        var frameRenderer = quad.AddComponent<MeshRenderer>();
        frameRenderer.enabled = false;
        frameRenderer.material = new Material(Shader.Find("Unlit/Texture"));
        var view = quad.AddComponent<FrameTextureToUI>();
        view.guiCamera = new GameObject("GUICamera").AddComponent<Camera>();
        // The SDK wakes first, so CraftARSDK.instance is set before the frame view's Awake and
        // Update use it.
        sdk.SendMessage("Awake");
        quad.SendMessage("Awake");
        view.setCameraRotation(cameraRotation);
        quad.SendMessage("Update");
        // While the camera has no size, Update keeps the renderer off and no video frame settings
        // exist yet.
        Assert.False(frameRenderer.enabled);
        Assert.Null(CraftARSDK.instance.GetVideoFrameSettings());
        (WebCamTexture.deviceWidth, WebCamTexture.deviceHeight) = (1280, 720);
        // With a 1280x720 camera, Update shows the frame texture and sets the rotation and scale
        // for the row's orientation.
        quad.SendMessage("Update");
        Assert.True(frameRenderer.enabled);
        Assert.Same(CraftARSDK.instance.getFrameTexture(), frameRenderer.material.mainTexture);
        Assert.Equal(rotation, view.getCurrentFrameRotation());
        // Scales are compared to three decimal places, which matches the rounded values in the
        // rows.
        Assert.Equal(scaleX, quad.transform.localScale.x, 3);
        Assert.Equal(scaleY, quad.transform.localScale.y, 3);
    }
}
