/*
 * Runs the startup patch flow against a local release server. The cases are a first run, a later
 * up-to-date run, a run with patching disabled, and each dialog the flow can raise. StartPatch
 * begins the flow, Engine.RunFrames waits for Loaded or TipShown, and Press drives the dialog
 * buttons.
 */
using System.IO;
using MelmeLix;
using UnityEngine;
using UnityEngine.UI;
using XLua;
using Xunit;

public class StartupTests : EngineTest
{
    [Fact]
    public void FirstRunDownloadsThePatchAndLoadsTheScene()
    {
        StartServer();
        StartPatch();
        Assert.True(Engine.RunFrames(Loaded));

        string local = AssetBundleUtility.GetPersistentDataPath();
        // After the first run, the persistent MD5 list must match the release's byte for byte.
        Assert.Equal(File.ReadAllText(Path.Combine(Release, "Linux/MD5File.bytes")), File.ReadAllText(local + "/MD5File.bytes"));
        Assert.Equal("1.0.1", DownloadVersionFile.GetLocalVersionForApp().version);
        Assert.True(File.Exists(local + "/ui/icons.assetbundle"));
        Assert.NotNull(ResourceManager.Instance.LoadAsset("UI/Shop/Shop.prefab"));
        Assert.Equal("100%", Start.transform.Find("Patch(Clone)/LoadingPercent").GetComponent<Text>().text);
        // The Lua globals are checked against the downloaded version 1.0.1.
        LuaTable lua = XLuaManager.Instance.GetLuaEnv().Global;
        Assert.Equal("1.0.1", lua.Get<string>("HOTFIX_MAIN"));
        Assert.Equal("1.0.1", lua.Get<string>("CUR_VERSION"));
        Assert.Equal(0, lua.Get<int>("PERMISSION_VERSION"));
        Assert.True(lua.Get<bool>("CLOSE_WECHAT_PAY"));
    }

    [Fact]
    public void LaterRunIsUpToDateAndLoadsFromPersistentData()
    {
        StartServer();
        StartPatch();
        Assert.True(Engine.RunFrames(Loaded));
        // With these release files deleted, the second run can succeed only by loading them from
        // persistent data instead of downloading them.
        File.Delete(Path.Combine(Release, "Linux/ui/shop.assetbundle"));
        File.Delete(Path.Combine(Release, "Linux/luascripts.assetbundle"));

        // The assertions after the reset rely on the first run's persistent files surviving it.
        Engine.Reset();
        StartPatch();
        Assert.True(Engine.RunFrames(Loaded));
        Assert.NotNull(ResourceManager.Instance.GetAssetBundle("ui/shop.assetbundle"));
        Assert.Equal("1.0.1", XLuaManager.Instance.GetLuaEnv().Global.Get<string>("HOTFIX_MAIN"));
    }

    [Fact]
    public void PatchingOffLoadsFromStreamingAssets()
    {
        // No server is started, and none is needed with patching off. No persistent version.txt
        // may be written.
        GameConfig.EnablePatch = false;
        StartPatch();
        Assert.True(Engine.RunFrames(Loaded));
        Assert.NotNull(ResourceManager.Instance.LoadSprite("UI/Icons/hero.png"));
        Assert.Null(ResourceManager.Instance.GetAssetBundle("ui/shop.assetbundle"));
        Assert.False(File.Exists(AssetBundleUtility.GetPersistentDataPath("version.txt")));
    }

    /// <summary>
    /// Each dialog shows its text; the left button quits, the right one goes on as named.
    /// </summary>
    [Theory]
    [InlineData("no network", "获取版本文件失败")]
    [InlineData("server down", "获取版本文件失败")]
    [InlineData("unusual version", "获取版本文件异常")]
    [InlineData("bundle fails", "获取补丁文件失败")]
    [InlineData("mobile data", "本次更新文件约为3KB")]
    [InlineData("app too old", "您的游戏版本过低")]
    public void StartDialogsQuitOrGoOn(string dialog, string text)
    {
        string shop = Path.Combine(Release, "Linux/ui/shop.assetbundle");
        string version = Path.Combine(Release, "Linux/version.txt");
        string shopText = File.ReadAllText(shop);
        string versionText = File.ReadAllText(version);
        // Only "mobile data" selects the carrier network, which leads to the size confirmation.
        Application.internetReachability = dialog == "no network" ? NetworkReachability.NotReachable
            : dialog == "mobile data" ? NetworkReachability.ReachableViaCarrierDataNetwork : NetworkReachability.ReachableViaLocalAreaNetwork;
        // Replacing version.txt with "<html>" makes it unreadable as a version file.
        File.WriteAllText(version, dialog == "unusual version" ? "<html>" : versionText);
        if (dialog == "bundle fails")
        {
            File.Delete(shop);
        }
        // In the "server down" case the server starts only later, before the right button is
        // pressed.
        if (dialog != "server down")
        {
            StartServer();
            Server.MinimumVer = dialog == "app too old" ? 2 : 1;
        }
        StartPatch();
        Assert.True(Engine.RunFrames(TipShown));
        Assert.Contains(text, TipText);

        // The left button must close the dialog and request quitting.
        Press("LeftButton");
        Assert.False(TipShown());
        Assert.True(Application.quitRequested);

        // The failure conditions are undone before going on. version.txt stays "<html>", so
        // "unusual version" shows its dialog again.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        File.WriteAllText(shop, shopText);
        if (dialog == "server down")
        {
            StartServer();
        }
        Press("RightButton");
        if (dialog == "app too old")
        {
            Assert.Equal(string.Format("https://127.0.0.1:{0}/app", Port), Application.openedURL);
        }
        else if (dialog == "unusual version")
        {
            Assert.True(Engine.RunFrames(TipShown));
        }
        else
        {
            Assert.True(Engine.RunFrames(Loaded));
        }
    }
}
