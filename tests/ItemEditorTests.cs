/*
 * Drives the item editor window through the host's text commands against a local web API server,
 * then checks both the captured console text and what the server stored. Each test instance starts
 * its own server on a free port, with "secret" as the only accepted key and the collections "Demo"
 * and "Posters". NewItem points the editor at that server, creates an item from the reference
 * image and opens the editor, then appends the test's own commands. The runs counter makes every
 * NewItem call name a new item (Poster0, Poster1, …), because the project folder lasts across the
 * Run calls of one test.
 */
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The item editor window against the web API replacement.</summary>
public class ItemEditorTests : InProject
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets an empty server; Dispose stops
    /// it.
    /// </summary>
    readonly WebApiServer server = WebApiServer.Start(FreePort(), "secret", "Demo", "Posters");
    readonly string url;
    /// <summary>
    /// Read and then incremented by each NewItem call, so the first test's three runs create
    /// ARItem_Poster0, ARItem_Poster1 and ARItem_Poster2.
    /// </summary>
    int runs;

    public ItemEditorTests()
    {
        // Sets the active build target to Android before any Run opens the project.
        Android();
        // At 640x480 the shorter edge is 480, which passes the 288-pixel limit; the refusal test
        // rewrites the image at 240 to fail it.
        Image("Assets/poster.jpg", 640, 480);
        url = "set CraftAREditorSettings.CRAFTAR_BASE_URL " + server.BaseUrl;
    }

    public override void Dispose()
    {
        server.Stop();
        base.Dispose();
    }

    /// <summary>
    /// The base URL is set first so that every later editor request goes to the local server.
    /// </summary>
    string[] NewItem(params string[] then) => new[] { url, "menu CraftAR/Create new CraftAR Item", "set itemName Poster" + runs++, "set referenceImage Assets/poster.jpg", "press",
        "menu CraftAR/Open CraftAR Item Editor" }.Concat(then).ToArray();

    [Fact]
    public void LoadCollectionsSavesTheKeyListsTheCollectionsAndReadsTheKeyBackNextTime()
    {
        var text = Run(NewItem("type API Key=wrong", "click Load Collections", "select ARItem_Poster0", "show"));
        Assert.Contains("Error: 401 Unauthorized", text);
        Assert.Contains("<None> of None", text);
        Assert.Contains("You need to set a valid API key to publish the item.", text);
        // A valid key loads both server collections, and the first collection "Demo" is shown as
        // the selected one.
        text = Run(NewItem("type API Key=secret", "click Load Collections", "select ARItem_Poster1", "show"));
        Assert.Contains("<Demo> of Demo | Posters", text);
        Assert.Contains("[Publish New Item]", text);
        // No key is typed here, yet "secret" appears, so the key typed in the previous run was
        // saved and read back.
        text = Run(NewItem("select ARItem_Poster2", "show"));
        Assert.Contains("[text: secret]", text);
        Assert.Contains("<Demo> of Demo | Posters", text);
    }

    [Fact]
    public void PublishUploadsBothBundlesCreatesTheItemAndItsImage()
    {
        var text = Run(NewItem("type API Key=secret", "click Load Collections", "select ARItem_Poster0", "choose Collection:=Posters", "click Publish New Item"));
        Assert.Contains("Dialog 'Sucess': Item Poster0 published succesfully", text);
        var item = server.Items.Values.Single();
        Assert.Equal("Poster0", (string)item["name"]);
        // Choosing "Posters" matches Collections[1] because the server was started with "Demo"
        // first and "Posters" second.
        Assert.Equal(server.Collections[1]["resource_uri"], (string)item["collection"]);
        var content = item["content"]["contents_v2"][0];
        // One media upload for each platform bundle: Android and iOS.
        Assert.Equal(2, server.Media.Count);
        Assert.EndsWith("Poster0_bundle_android.unity3d", (string)content["bundle_url_android"]);
        Assert.EndsWith("Poster0_bundle_ios.unity3d", (string)content["bundle_url_ios"]);
        // FF D8 FF is the JPEG start-of-image marker, so the uploaded image is the encoded JPEG
        // file.
        Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, server.Images.Values.Single().Take(3));
        // The AR_Reference child is kept in the prefab but left out of the built bundle, and the
        // temporary build folder is removed afterwards.
        Assert.DoesNotContain("AR_Reference", File.ReadAllText("Assets/ARItems/Poster0/Poster0_bundle_android"));
        Assert.Contains("AR_Reference", File.ReadAllText("Assets/ARItems/Poster0/ARItem_Poster0.prefab"));
        Assert.False(Directory.Exists("Assets/ARItems/Poster0/tmpAssetBuildDirectory"));
        // Continues in the same host, so the collections loaded earlier still apply and a second
        // item publishes without reloading them.
        text = Then("menu CraftAR/Create new CraftAR Item", "set itemName Terror", "set referenceImage Assets/poster.jpg", "press", "select ARItem_Terror", "click Publish New Item");
        Assert.Contains("Dialog 'Sucess': Item Terror published succesfully", text);
    }

    [Fact]
    public void ARefusedReferenceImageDeletesTheItemAgain()
    {
        Run(NewItem("type API Key=secret", "click Load Collections"));
        // 640x240 has a shorter edge of 240, below 288; the reimport makes the editor see the new
        // size.
        Image("Assets/poster.jpg", 640, 240);
        var text = Then("call UnityEditor.AssetDatabase.ImportAsset Assets/poster.jpg", "select ARItem_Poster0", "click Publish New Item");
        Assert.Contains("Reference Image shorter edge must be larger than 288 pixels", text);
        Assert.Contains("DELETE /api/v0/item/", text);
        Assert.Contains("Dialog 'Error uploading reference image'", text);
        // After the server refuses the image, the item that was already created is deleted again,
        // so none remains.
        Assert.Empty(server.Items);
    }

    [Fact]
    public void PublishFailuresAndBadSelectionsAreShown()
    {
        var text = Run(NewItem("type API Key=secret", "click Load Collections", "show", "select ARItem_Poster0/AR_Reference", "show"));
        // Splitting on the warning gives one more piece than there are matches; both "show" calls
        // warn, with nothing selected and with the AR_Reference child selected.
        Assert.Equal(2, text.Split("Warning: Please select a valid ARItem.").Length - 1);
        server.Media = null; // the server fails to store media: each bundle upload gets an error
        text = Then("select ARItem_Poster0", "click Publish New Item");
        Assert.Contains("POST /api/v0/media/ 400", text);
        Assert.Contains("Dialog 'Unable to create item'", text);
        Assert.Empty(server.Items);
        // A leftover build folder stops publishing before any upload, and no item is created.
        Directory.CreateDirectory("Assets/ARItems/Poster0/tmpAssetBuildDirectory");
        text = Then("select ARItem_Poster0", "click Publish New Item");
        Assert.Contains("Error: Directory Assets/ARItems/Poster0/tmpAssetBuildDirectory already exists", text);
        Assert.Contains("Dialog 'Unable to create item'", text);
        Assert.Empty(server.Items);

        // Marks the texture as not readable; after the reimport, selecting the item reports the
        // read/write error.
        File.WriteAllText("Assets/poster.jpg.meta", "{\"isReadable\": false}");
        text = Then("call UnityEditor.AssetDatabase.ImportAsset Assets/poster.jpg", "select", "show", "select ARItem_Poster0", "show");
        Assert.Contains("Error: Please enable read/write on texture [poster]", text);
    }
}
