/*
 * Tests ResourceManager's bundle registry, its assets map and its sync and coroutine loading, then
 * WWWManager's downloads from a local server. Three tests set up through MapWith. MapWith writes a
 * map file, registers it and the named streaming-asset bundles, then calls InitAssetsMap.
 * Callbacks store results in local arrays, and Engine.RunFrames is asserted to reach a condition
 * on those arrays. A callback that may receive null stores a placeholder instead, so the wait can
 * still end.
 */
using System.IO;
using System.Linq;
using MelmeLix;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class ResourceTests : EngineTest
{
    /// <summary>
    /// Loads a bundle from the streaming assets data path by the same relative name the map lines
    /// and registry lookups use.
    /// </summary>
    static AssetBundle Bundle(string name)
    {
        return AssetBundle.LoadFromFile(AssetBundleUtility.GetStreamingAssetsDataPath(name));
    }

    /// <summary>
    /// The map bundle made in the test: CRLF lines, a short line, and a bundle that is not loaded.
    /// </summary>
    ResourceManager MapWith(params string[] bundles)
    {
        string map = Path.Combine(Temp(), "map");
        // Each map entry is "bundle|asset path". The "short" line has no '|', which produces the
        // length error checked later. ui/gone.assetbundle is listed but never added, so its asset
        // has no loaded bundle to come from.
        File.WriteAllText(map, "AssetBundle assetsmap.assetbundle\n=== Assets/AB/AssetsMap.bytes TextAsset\n"
            + "ui/icons.assetbundle|UI/Icons/hero.png\r\nui/icons.assetbundle|UI/Icons/sheet.png\r\nshort\r\n"
            + "ui/common.spriteatlas|UI/Atlas/common.spriteatlas\r\nui/gone.assetbundle|UI/Gone.png\r\n");
        ResourceManager resources = ResourceManager.Instance;
        resources.AddAssetBundle(AssetBundle.LoadFromFile(map));
        foreach (string name in bundles)
        {
            resources.AddAssetBundle(Bundle(name));
        }
        // InitAssetsMap runs last, after the map bundle and every requested bundle are registered.
        resources.InitAssetsMap();
        return resources;
    }

    [Fact]
    public void BundleRegistryAddsFindsAndUnloads()
    {
        ResourceManager resources = ResourceManager.Instance;
        AssetBundle icons = Bundle("ui/icons.assetbundle");
        AssetBundle atlas = Bundle("ui/common.spriteatlas");
        resources.AddAssetBundle(icons);
        resources.AddAssetBundle(atlas);
        Assert.Same(icons, resources.GetAssetBundle("ui/icons.assetbundle"));
        Assert.Null(resources.GetAssetBundle("ui/none.assetbundle"));

        resources.DeleteAssetBundle("ui/icons.assetbundle");
        // Unity's overloaded == reports a destroyed object as null even though the local reference
        // remains, so this shows DeleteAssetBundle unloaded the bundle.
        Assert.True(icons == null);
        Assert.Null(resources.GetAssetBundle("ui/icons.assetbundle"));
        // ClearAllAssetBundle unloads the remaining atlas bundle as well as emptying the registry.
        resources.ClearAllAssetBundle();
        Assert.True(atlas == null);
        Assert.Null(resources.GetAssetBundle("ui/common.spriteatlas"));
    }

    [Fact]
    public void AssetsMapLeadsToSpritesAndAssets()
    {
        string errors = "";
        // Collects the text of Error-level messages only, while the map is parsed. The handler is
        // cleared right after so later logging is not captured.
        Application.logMessageReceived = (text, trace, type) => errors += type == LogType.Error ? text : "";
        ResourceManager resources = MapWith("ui/icons.assetbundle");
        Application.logMessageReceived = null;

        Assert.Contains("assetmap item length < 2 : short", errors);
        Assert.Equal("hero", resources.LoadSprite("UI/Icons/hero.png").name);
        Assert.IsType<Texture2D>(resources.LoadAsset("UI/Icons/sheet.png"));
        // An unmapped path and a path mapped to an unregistered bundle both give null.
        Assert.Null(resources.LoadSprite("UI/Icons/none.png"));
        Assert.Null(resources.LoadAsset("UI/Gone.png"));
    }

    [Fact]
    public void LoadAssetAsyncReadsBundlesOrResources()
    {
        ResourceManager resources = MapWith("ui/icons.assetbundle");
        Object[] got = new Object[3];
        resources.StartCoroutine(resources.LoadAssetAsync("UI/Icons/hero.png", a => got[0] = a));
        // A null result is replaced by a fresh Object so the wait below can finish. The empty name
        // then shows that the load returned null.
        resources.StartCoroutine(resources.LoadAssetAsync("UI/Gone.png", a => got[1] = a ?? new Object()));
        Assert.True(Engine.RunFrames(() => got[0] != null && got[1] != null));
        Assert.Equal("hero", got[0].name);
        Assert.Equal("", got[1].name);

        // With patching off, lookups are expected to fall back to the Resources folder under
        // Application.dataPath, where Hello.txt is written.
        GameConfig.EnablePatch = false;
        Directory.CreateDirectory(Path.Combine(Application.dataPath, "Resources/UI"));
        File.WriteAllText(Path.Combine(Application.dataPath, "Resources/UI/Hello.txt"), "hello");
        got = new Object[2];
        resources.StartCoroutine(resources.LoadAssetAsync("UI/Hello.txt", a => got[0] = a));
        resources.StartCoroutine(resources.LoadAssetAsync("UI/None.txt", a => got[1] = a ?? new Object()));
        Assert.True(Engine.RunFrames(() => got[0] != null && got[1] != null));
        Assert.Equal("hello", ((TextAsset)got[0]).text);
        Assert.Equal("", got[1].name);
    }

    [Fact]
    public void SubAssetsComeFromAtlasesAndTextures()
    {
        ResourceManager resources = MapWith("ui/icons.assetbundle", "ui/common.spriteatlas");
        // An atlas yields its sprites in order, while a sliced texture yields itself followed by
        // its slices.
        Assert.Equal(new[] { "btn_ok", "btn_cancel" }, resources.LoadAssetWithSubAssets("UI/Atlas/common.spriteatlas").Select(s => s.name));
        Assert.Equal(new[] { "sheet", "sheet_0", "sheet_1" }, resources.LoadAssetWithSubAssets("UI/Icons/sheet.png").Select(s => s.name));
        Assert.Null(resources.LoadAssetWithSubAssets("UI/None.png"));
        Assert.Null(resources.LoadAssetWithSubAssets("UI/Gone.png"));
    }

    [Fact]
    public void ResourcesLoadingReadsALocalImage()
    {
        string png = Path.Combine(Temp(), "a.png");
        File.WriteAllBytes(png, new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 3, 0, 0, 0, 2 });
        UnityWebRequest done = null;
        // The callback receives the finished UnityWebRequest, and the texture is read out of it
        // through DownloadHandlerTexture.
        ResourceManager.Instance.ResourcesLoading<Texture2D>(png, true, r => done = r);
        Assert.True(Engine.RunFrames(() => done != null));
        Texture2D texture = DownloadHandlerTexture.GetContent(done);
        Assert.Equal((3, 2), (texture.width, texture.height));
        // Unloading destroys the texture, which Unity's null equality then reports.
        ResourceManager.Instance.ResourcesUnLoading(texture);
        Assert.True(texture == null);
    }

    [Fact]
    public void DownloadWaitsAndHandsTheBytesOrNull()
    {
        StartServer();
        // Picking a quote-delimited piece by index ties this test to the exact layout of
        // version.txt. The piece is used as a server path whose bytes must equal MD5File.bytes.
        string name = File.ReadAllText(Path.Combine(Release, "Linux/version.txt")).Split('"')[15];
        WWW[] got = new WWW[2];
        bool failed = false;
        float doneAt = 0;
        // The third argument makes the handover wait: the callback's Time.time is checked to be at
        // least 1 second.
        WWWManager.Instance.Download(Url(name), www => { got[0] = www; doneAt = Time.time; }, 1f);
        // A 0 before '!' instead of the file's hash makes the download fail, so the callback
        // receives null.
        WWWManager.Instance.Download(Url("0!MD5File.bytes"), www => failed = www == null);
        // A null callback must be tolerated without stopping the other downloads.
        WWWManager.Instance.Download(Url(name), null);
        Assert.True(Engine.RunFrames(() => got[0] != null && failed));
        Assert.True(doneAt >= 1f);
        Assert.Equal(File.ReadAllBytes(Path.Combine(Release, "Linux/MD5File.bytes")), got[0].bytes);
    }

    [Fact]
    public void BackgroupDownloadWritesTheFileOrFails()
    {
        StartServer();
        // The hash is the second '|' field of the last MD5File.bytes line. Placed before '!' in
        // the URL, it makes the request succeed.
        string md5 = File.ReadAllLines(Path.Combine(Release, "Linux/MD5File.bytes")).Last().Split('|')[1];
        DownloadStatus?[] got = new DownloadStatus?[3];
        WWWManager.Instance.BackgroupDownload(Url("ui/" + md5 + "!shop.assetbundle"), "a/shop", s => got[0] = s);
        WWWManager.Instance.BackgroupDownload(Url("ui/0!shop.assetbundle"), "b/shop", s => got[1] = s);
        // Nothing listens on port 1, so this request fails at the connection.
        WWWManager.Instance.BackgroupDownload("http://127.0.0.1:1/x", "c/shop", s => got[2] = s);
        Assert.True(Engine.RunFrames(() => got.All(s => s != null)));
        Assert.Equal(new DownloadStatus?[] { DownloadStatus.Done, DownloadStatus.Failed, DownloadStatus.Failed }, got);
        Assert.Equal(File.ReadAllText(Path.Combine(Release, "Linux/ui/shop.assetbundle")), File.ReadAllText(Path.Combine(Application.persistentDataPath, "a/shop")));
        // A failed download leaves no file at its target path.
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "b/shop")));
    }

    [Fact]
    public void GetAssetBundleLoadsOverHttpAndReportsProgress()
    {
        StartServer();
        string md5 = File.ReadAllLines(Path.Combine(Release, "Linux/MD5File.bytes")).Last().Split('|')[1];
        AssetBundle[] got = new AssetBundle[2];
        bool failed = false;
        // GetProcess is 0 while idle, stays within 0 to 1 while a request is pending, and returns
        // to 0 once all are done.
        Assert.Equal(0f, WWWManager.Instance.GetProcess());
        WWWManager.Instance.GetAssetBundle(Url("ui/" + md5 + "!shop.assetbundle"), b => got[0] = b);
        Assert.InRange(WWWManager.Instance.GetProcess(), 0f, 1f);
        Assert.True(Engine.RunFrames(() => got[0] != null));
        WWWManager.Instance.GetAssetBundle(Url("ui/0!shop.assetbundle"), b => failed = b == null);
        Assert.True(Engine.RunFrames(() => failed));
        Assert.Equal("ui/shop.assetbundle", got[0].name);
        Assert.NotNull(got[0].LoadAsset<GameObject>("Shop.prefab"));
        Assert.Equal(0f, WWWManager.Instance.GetProcess());
    }
}
