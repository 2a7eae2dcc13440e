using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEditor;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests for what happens when the editor loads: the platform prompt, the plugin swap, player
/// settings, tags and stored preferences.
/// </summary>
public class EditorLoadTests : InProject
{
    /// <summary>
    /// Both helpers read the file again on every call, so each assertion sees what the latest Run
    /// wrote rather than an earlier copy.
    /// </summary>
    static JsonNode Settings() => JsonNode.Parse(File.ReadAllText("ProjectSettings/ProjectSettings.json"));
    static JsonNode Prefs() => JsonNode.Parse(File.ReadAllText("Library/EditorPrefs.json"));

    /// <summary>
    /// Writes six files, one for each of dll, dll.mdb and pdb for both android and ios, each
    /// holding its own name and platform (CraftARSDKLib.dll.android holds "dll-android"), so later
    /// assertions can tell by content which variant was copied.
    /// </summary>
    static void Plugins()
    {
        foreach (var os in new[] { "android", "ios" })
        {
            foreach (var name in new[] { "dll", "dll.mdb", "pdb" })
            {
                Write("Assets/Plugins/CraftARSDKLib." + name + "." + os, name + "-" + os);
            }
        }
    }

    [Fact]
    public void FirstLoadAsksThePlatformSwitchesAndReimportsJsonAfterASecond()
    {
        // The wait runs past the one-second delay named in the test, so the Newtonsoft.Json import
        // line is already in the transcript.
        var text = Run("answer iOS", "open", "wait 1300");
        Assert.Contains("-> iOS", text);
        Assert.Contains("Switched active build target to iOS", text);
        Assert.Contains("Imported Assets/Plugins/Newtonsoft.Json.dll", text);
        Assert.Equal("NET_2_0", (string)Settings()["apiCompatibilityLevel.iOS"]);
        Assert.True((bool)Settings()["useDefaultGraphicsAPIs.iOS"]);
        Assert.Equal("dev-ios", (string)Prefs()["CRAFTAR_SELECTED_PLATFORM"]);
    }

    [Fact]
    public void AndroidLoadSwapsThePlatformDllOnceForcesGles2AndCreatesTheTagOnce()
    {
        Plugins();
        // On the OSX editor the dll.mdb debug file is swapped beside the dll; the Windows test
        // below checks the pdb instead.
        Application.platform = RuntimePlatform.OSXEditor;
        Run("answer Android", "open");
        // A second load with no answers must not add the ARItem tag again, so the tag list below
        // still holds exactly one entry.
        Run();
        Assert.Equal("dll-android", File.ReadAllText("Assets/Plugins/CraftARSDKLib.dll"));
        Assert.Equal("dll.mdb-android", File.ReadAllText("Assets/Plugins/CraftARSDKLib.dll.mdb"));
        Assert.Equal(new[] { "OpenGLES2" }, Settings()["graphicsAPIs.Android"].AsArray().Select(n => (string)n));
        Assert.Equal(new[] { "ARItem" }, JsonNode.Parse(File.ReadAllText("ProjectSettings/TagManager.asset"))["fields"]["tags"].AsArray().Select(n => (string)n));
        // The android source changes after the first swap; the next load must leave the copied dll
        // at "dll-android", showing that the swap is not repeated.
        File.WriteAllText("Assets/Plugins/CraftARSDKLib.dll.android", "changed");
        Run();
        Assert.Equal("dll-android", File.ReadAllText("Assets/Plugins/CraftARSDKLib.dll"));
    }

    [Fact]
    public void WindowsEditorSwapsThePdbBesideTheDll()
    {
        Plugins();
        Android();
        Application.platform = RuntimePlatform.WindowsEditor;
        Run();
        Assert.Equal("pdb-android", File.ReadAllText("Assets/Plugins/CraftARSDKLib.pdb"));
        Assert.Equal("android", (string)Prefs()["CRAFTAR_SELECTED_PLATFORM"]);
    }

    [Fact]
    public void AnUnsupportedEditorPlatformIsReportedAndNotRemembered()
    {
        Plugins();
        Android();
        // Application.platform is not set here, and the expected message shows the editor running
        // as LinuxEditor, where no pdb is copied and no platform is stored.
        var text = Run();
        Assert.Contains("Error: Application platform LinuxEditor not supported", text);
        Assert.False(File.Exists("Assets/Plugins/CraftARSDKLib.pdb"));
        Assert.False(EditorPrefs.HasKey("CRAFTAR_SELECTED_PLATFORM"));
    }

    [Fact]
    public void TheNewAppProgressBarGivesUpAfterItsTimeout()
    {
        Android();
        // Reflection lowers the listener's private static MAX_PROGRESS_BAR_TIME to 600, so the
        // timeout is reached inside the following wait 900 and the flag is cleared.
        Run("call UnityEditor.EditorPrefs.SetBool CRAFTAR_CREATING_NEW_APP true");
        Type.GetType("CraftAREditorUpdateListener, Assembly-CSharp-Editor").GetField("MAX_PROGRESS_BAR_TIME", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 600);
        host.Execute("wait 900");
        // host.Execute returns nothing here, so the whole transcript is read from output instead.
        var text = output.ToString();
        Assert.Contains("Progress 'Creating CraftAR App': Please wait... 20%", text);
        Assert.Contains("Warning: Create new app is taking too long...", text);
        Assert.Contains("Progress bar cleared", text);
        Assert.False(EditorPrefs.GetBool("CRAFTAR_CREATING_NEW_APP"));
    }

    [Fact]
    public void CDebugDropsLogsButNotWarningsErrorsOrExceptions()
    {
        CDebug.Log("dropped");
        CDebug.LogWarning("w");
        CDebug.LogError("e");
        CDebug.LogException(new InvalidOperationException("x"));
        // Log must print nothing, so exactly three lines remain; carriage returns are stripped so
        // the comparison also holds with Windows line ends.
        Assert.Equal("Warning: w\nError: e\nException: InvalidOperationException: x\n", output.ToString().Replace("\r", ""));
    }
}

public class WizardTests : InProject
{
    /// <summary>
    /// Every wizard test starts from Android().
    /// </summary>
    public WizardTests()
    {
        Android();
    }

    [Fact]
    public void NewAppChecksTheNameThenCreatesScriptAndSceneAfterTheReload()
    {
        Directory.CreateDirectory("Assets/Applications/Taken");
        // Each press tries Create with the current name: empty, then 9lives, then CraftARSDK (an
        // existing class), then Taken (the folder made above), and each of these gives its own
        // disabled message until MyApp is accepted.
        var text = Run("menu CraftAR/Create new CraftAR App", "press", "set appScriptName 9lives", "press", "set appScriptName CraftARSDK", "press",
            "set appScriptName Taken", "press", "set appScriptName MyApp", "press", "hierarchy");
        Assert.Contains("[Create] is disabled: Please set a name for your CraftAR app script.", text);
        Assert.Contains("[Create] is disabled: Name 9lives is invalid", text);
        Assert.Contains("[Create] is disabled: A class named CraftARSDK already exists", text);
        Assert.Contains("[Create] is disabled: App Taken already exists", text);
        Assert.Contains("public class MyApp : MonoBehaviour", File.ReadAllText("Assets/Applications/MyApp/MyApp.cs"));
        // The script file is written, but the transcript must report that attaching it failed, so
        // the CraftARSDK object carries only Transform and MeshRenderer.
        Assert.Contains("Script MyApp could not be attached to the CraftARSDK gameobject", text);
        Assert.Contains("CraftARSDK [Untagged] Transform, MeshRenderer, CraftARSDK material CameraFrame", text);
        // Only the hierarchy printed after the last command is searched, so a Main Camera from an
        // earlier scene does not count.
        Assert.DoesNotContain("Main Camera", text.Substring(text.LastIndexOf("> hierarchy")));
        Assert.Contains("\"CraftARSDK\"", File.ReadAllText("Assets/Applications/MyApp/MyApp.unity"));
        text = Run("menu CraftAR/Create new CraftAR App", "set appScriptName Second", "press");
        Assert.True(File.Exists("Assets/Applications/Second/Second.unity"));
        // Creating a second app must log no "Created asset" line, so nothing from the first app's
        // assets is written again.
        Assert.DoesNotContain("Created asset", text);

        Image("Assets/poster.jpg", 640, 480);
        text = Run("menu CraftAR/Create new CraftAR Item", "set itemName Poster", "set referenceImage Assets/poster.jpg", "press",
            "answer Cancel", "menu CraftAR/Create new CraftAR App", "answer Cancel", "menu CraftAR/Create new CraftAR Item", "show", "hierarchy");
        // Both menu calls made while the item scene is unsaved must show the save prompt answered
        // with Cancel: two matches split the text into three pieces, and 3 - 1 = 2.
        Assert.Equal(2, text.Split("[Save] [Don't Save] [Cancel] -> Cancel").Length - 1);
        // After both cancels, show prints nothing and the hierarchy still holds the item scene.
        Assert.Contains("> show\n> hierarchy\nARItem_Poster [ARItem]", text.Replace("\r", ""));
    }

    [Fact]
    public void NewItemChecksItsInputAndBuildsTheItemScene()
    {
        // At 400x287 small.jpg is rejected as too small, while 640x480 poster.jpg is accepted.
        Image("Assets/small.jpg", 400, 287);
        Image("Assets/poster.jpg", 640, 480);
        Directory.CreateDirectory("Assets/ARItems/Taken");
        var text = Run("menu CraftAR/Create new CraftAR Item", "press", "set itemName Taken", "press", "set referenceImage Assets/small.jpg", "press",
            "set itemName Poster", "press", "set referenceImage Assets/poster.jpg", "press", "hierarchy");
        Assert.Contains("[Create] is disabled: Please set a name for the new CraftARItem.", text);
        Assert.Contains("[Create] is disabled: Please select an image", text);
        Assert.Contains("[Create] is disabled: Item Taken already exists", text);
        Assert.Contains("[Create] is disabled: Reference image is too small", text);
        // The reference image must be imported exactly once, however many times Create was
        // pressed.
        Assert.Equal(1, text.Split("Imported Assets/poster.jpg").Length - 1);
        var meta = JsonNode.Parse(File.ReadAllText("Assets/poster.jpg.meta"));
        Assert.True((bool)meta["isReadable"]);
        Assert.Equal("None", (string)meta["npotScale"]);
        // The reference quad's scale keeps the image's shape: 480 / 640 = 0.75 on y.
        Assert.EndsWith("> hierarchy\nARItem_Poster [ARItem] Transform, CraftARItem\n  AR_Reference [Untagged] Transform, MeshRenderer, DestroyOnStart material AR_Reference_Poster texture poster scale (1, 0.75, 1)\n", text.Replace("\r", ""));
        var material = JsonNode.Parse(File.ReadAllText("Assets/ARItems/Poster/AR_Reference_Poster.mat"))["fields"];
        Assert.Equal("Transparent/Diffuse", (string)material["m_Shader"]);
        Assert.Equal(0.5, (double)material["color"]["a"]);
    }

    [Fact]
    public void NewItemNamesTheFolderOfAnUnreadablePrefab()
    {
        Image("Assets/poster.jpg", 640, 480);
        // A file that is not a prefab sits in the prefab folder; the error must still name
        // ARItem.prefab and the folder it was looked for in.
        File.WriteAllText("Assets/CraftAR/Prefabs/ARItem.pfx", "not a prefab");
        var text = Run("menu CraftAR/Create new CraftAR Item", "set itemName Poster", "set referenceImage Assets/poster.jpg", "press");
        Assert.Contains("Could not find 'ARItem.prefab' at 'Assets/CraftAR/Prefabs/'", text);
    }

    [Fact]
    public void UploadWizardResizesIntoBoundsAndWritesAJpegBesideAssets()
    {
        Image("Assets/big.jpg", 1000, 800);
        Image("Assets/tiny.jpg", 300, 200);
        Image("Assets/fits.jpg", 500, 400);
        // Expected sizes after saving: 1000x800 comes down to 640x480 and 300x200 goes up to
        // 400x300, neither keeping its aspect ratio, while 500x400 is kept.
        foreach (var (image, w, h) in new[] { ("big", 640, 480), ("tiny", 400, 300), ("fits", 500, 400) })
        {
            // The meta marks each image as readable; without it the next test's read/write error
            // appears and no JPEG is written.
            File.WriteAllText("Assets/" + image + ".jpg.meta", "{\"isReadable\": true}");
            var text = Run("call CraftARItemContentUploadWizard.CreateWizard", "press", "set ARReferenceImage Assets/" + image + ".jpg", "press");
            Assert.Contains("[Upload] is disabled: Please select an image", text);
            // The JPEG is written to the working folder, beside Assets rather than inside it.
            var saved = Texture2D.FromFile("SavedJPG.jpg");
            Assert.Equal((w, h), (saved.width, saved.height));
        }
    }

    [Fact]
    public void UploadWizardGivesTheReadWriteHintForAnUnreadableImage()
    {
        Image("Assets/big.jpg", 1000, 800);
        // No meta file is written for this image, so it is left unreadable.
        var text = Run("call CraftARItemContentUploadWizard.CreateWizard", "set ARReferenceImage Assets/big.jpg", "press");
        Assert.Contains("Error: Please enable read/write on texture [big] in Import Settings", text);
        Assert.False(File.Exists("SavedJPG.jpg"));
    }

    [Fact]
    public void CreateAssetWritesANewScriptableObjectAsset()
    {
        Run("call CraftAREditor.CreateAsset<ScriptableObject>", "call CraftAREditor.CreateAsset<ScriptableObject>");
        // The second call must not overwrite the first asset; it gets the suffix " 1".
        Assert.True(File.Exists("Assets/New ScriptableObject.asset") && File.Exists("Assets/New ScriptableObject 1.asset"));
    }
}

public class InspectorTests : InProject
{
    [Fact]
    public void InspectorsShowTheSdkItemsWithPingTheItemUuidAndHideReferenceComponents()
    {
        Android();
        Image("Assets/poster.jpg", 640, 480);
        // The first "click -" on the empty list must find nothing to press; then "+" adds an
        // element, which is filled, shown, clicked (which pings the prefab) and removed again.
        var text = Run("menu CraftAR/Create new CraftAR App", "set appScriptName MyApp", "press", "select CraftARSDK", "click -", "click +",
            "type Element 0=Assets/CraftAR/Prefabs/CraftARSDK.prefab", "show", "click Element 0", "click -", "show").Replace("\r", "");
        Assert.Contains("Nothing on screen took '-'", text);
        Assert.Contains("== Inspector: CraftARSDK ==\n[image logo_craftar_small 128x32]\nARItems\n  Element 0: Prefab: CraftARSDK\n[+]\n[-]\n", text);
        Assert.Contains("Pinged CraftARSDK Assets/CraftAR/Prefabs/CraftARSDK.prefab", text);
        // Once the list is empty again the "-" button shows as disabled.
        Assert.EndsWith("ARItems\n  List is Empty\n[+]\n[-]  (disabled)\n", text);
        // The selection's Transform never gets an inspector section.
        Assert.DoesNotContain("== Inspector: Transform", text);

        text = Run("menu CraftAR/Create new CraftAR Item", "set itemName Poster", "set referenceImage Assets/poster.jpg", "press",
            "select ARItem_Poster", "show", "select ARItem_Poster/AR_Reference", "show", "show").Replace("\r", "");
        Assert.Contains("== Inspector: CraftARItem ==\n[image logo_cylano 128x32]\nUUID\n\n", text);
        Assert.Contains("== Inspector: DestroyOnStart ==", text);
        // The second show on AR_Reference prints nothing, so the transcript ends with the command
        // itself.
        Assert.EndsWith("> show\n", text);
    }
}
