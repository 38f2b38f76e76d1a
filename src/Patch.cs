/*
 * Runs the startup patch screen. It loads the patch and notice UI prefabs from asset bundles,
 * loads the Lua bundle and starts XLua. When patching is enabled it extracts the bundled resources
 * on first run, asks the server for version info, downloads the MD5 list and then each changed
 * file one at a time, and finally loads every .assetbundle/.spriteatlas listed in MD5File.bytes
 * before switching to "LoadScene"; when patching is disabled, bundles load straight from streaming
 * assets. Steps hand off through coroutines and completion callbacks, and fields such as
 * appVersion, needUpdateResource and the size counters carry state between them. Update reads
 * downloading and those counters every frame to draw progress, and failures show a two-button tip
 * whose confirm button re-enters an earlier step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using MelmeLix;
using System.Linq;
using UnityEngine.Networking;
using XLua;

/// <summary>
/// The XLua attributes configure how XLua treats this class; the flow itself starts in the Start
/// coroutine of this MonoBehaviour.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[LuaCallCSharp(GenFlag.No)]
public class Patch : MonoBehaviour
{
    /// <summary>
    /// 下载URL
    /// </summary>
    private string _downloadUrl =  "http://downloads.example/game/joinroom/";
    /// <summary>
    /// Bundle paths are relative and resolve under either the persistent or the streaming data
    /// root; prefab names are joined under "Assets/AB/" in GenGameObject.
    /// </summary>
    string patchAssetBundleName = "ui/patch.assetbundle";
    string noticeAssetBundleName = "ui/uinoticetip.assetbundle";
    string patchPrefabName = "UI/Patch/Patch.prefab";
    string noticePrefabName = "UI/UINoticeTip/UINoticeTip.prefab";
    string wowPrefabName = "UI/Patch/WorldOfWar.prefab";
    /// <summary>
    /// Relative bundle path of the Lua scripts, derived from the "LuaScripts" package path;
    /// InitLuaAssetBundle copies it and OnLoadLuaAssetBundle loads it from the persistent root.
    /// </summary>
    string luaAssetBunleName = AssetBundleUtility.AssetBundlePathToAssetBundleName(AssetBundleUtility.PackagePathToAssetsPath("LuaScripts"));

    // UI部分  
    Slider sliderLoad;
    /// <summary>
    /// These UI references are bound in OnLoadPatchPrefab; SetLoadDesc, the progress setters and
    /// Update dereference them, so no later step may run before the prefabs are instantiated.
    /// </summary>
    Text txtLoadPercent;
    Text txtLoadDesc;
    UINoticeTip noticeTip;

    string _randomStr;
    /// <summary>
    /// Set in Start after Lua init; sent lowercased in the version request and used as-is in
    /// download URL paths.
    /// </summary>
    string currentPlatform;
    bool isMobilePlatform;

    //需要下载的资源列表(检查md5文件返回)
    List<MD5Data> needUpdateResource = new List<MD5Data>();

    //统计当前版本更新数据 总文件大小
    int assetSize = 0;
    /// <summary>
    /// loadAssetSize sums the sizes of files already downloaded and currentAssetSize holds the size
    /// of the file in flight; Update blends both with the live download fraction.
    /// </summary>
    int loadAssetSize = 0;
    int currentAssetSize = 0;

    //统计更新文件失败重试次数
    int failCount = 0;

    //更新时进行下载进度统计由这个变量控制是否需要更新
    bool downloading = false;

    //全局的app版本信息
    AppVersion appVersion;

    //persistentData 下是否已存在版本文件
    private bool isExistAssetBundle;
    //需要加载的资源列表
    private List<MD5Data> needLoadAssetbundle = new List<MD5Data>();

    //安卓 游戏最低版本 小于强制更新
    private int minimumVer = 0;

    //需要审核的版本号 当前版本大于它时关闭微信支付
    private int permissionVer = 0;

    /// <summary>
    /// Set by CheckiOSAPI when the version response arrives and applied to XLua in ResetXLuaEnv.
    /// </summary>
    private bool isCloseWeChatPay = false;

    // 游戏启动时只进行本地patchAssetbundle的资源加载
    IEnumerator Start()
    {
        // Order matters here: the UI must exist before any text is set, and the Lua bundle must be
        // registered before XLua is initialised and hotfixes start.
        Debug.Log("进入启动界面");
        CheckMobilePlatform();
        // 设置现存新版本的副本
        SetLocalVersionExist();

        // 先检测是否有patch内的名字
        MelmeLix.ResourceManager.Instance.ClearAllAssetBundle();
        yield return InitPatchPrefab();

        // 加载lua
        yield return InitLuaAssetBundle();

        MelmeLix.XLuaManager.Instance.Init();
        MelmeLix.XLuaManager.Instance.StartHotfix(false);

        currentPlatform = AssetBundleUtility.GetPlatformName(Application.platform);

        // With patching the flow is extract (first run only), check version, patch, then load from
        // persistent data; without it, bundles load from streaming assets with no network step.
        if (GameConfig.EnablePatch)
        {
            if (isMobilePlatform)
            {
                PlatformWrapper.StaticUmengOnEvent("EnterPatch", "启动游戏");
            }
            // streaming assets 里有资源则解压到 persistent Assets
            CheckExtractResource();
        }
        else
        {
            // 加载游戏内置bundle
            StartCoroutine(LoadSteamAssetBundle());
        }
    }

    private void CheckMobilePlatform()
    {
        // Only Android and iOS count as mobile; the flag gates the analytics events only.
        isMobilePlatform = (Application.platform == RuntimePlatform.Android ||
                                        Application.platform == RuntimePlatform.IPhonePlayer);
    }

    private void CheckExtractResource()
    {
        Debug.Log("  CheckExtractResource  isExistAssetBundle " + isExistAssetBundle.ToString());
        // A persistent version.txt is the marker of a finished extraction, so its presence skips
        // straight to the version check.
        if (isExistAssetBundle)
        {
            DownloadVerFile();
        }
        else
        {
            StartCoroutine(OnExtractResource());
        }
    }

    void SetExtractProgress(float value)
    {
        sliderLoad.value = value;
        // Percent is truncated, not rounded: 0.456 shows "45%".
        txtLoadPercent.text = ((int)(value * 100)) + "%";
    }

    /// <summary>
    /// Copies MD5File.bytes from streaming to persistent data first, then every file it lists, then
    /// version.txt last. Because version.txt is the marker SetLocalVersionExist checks, a run
    /// interrupted before the last copy re-extracts on the next launch.
    /// </summary>
    IEnumerator OnExtractResource(bool isEnablePatch = true)
    {
        SetLoadDesc("解压资源文件");
        string sourcePath = AssetBundleUtility.GetPersistentDataPath();

        string dataPath = AssetBundleUtility.GetStreamingAssetsDataPath();

        string infile = "";

        //先复制md5file
        string inputFile = GameUtility.CombineToUnityPath(dataPath, "MD5File.bytes");
        string outputFile = GameUtility.CombineToUnityPath(sourcePath, "MD5File.bytes");

        yield return AsyncCopyFile(inputFile, outputFile);

        string[] extractResourceFiles = File.ReadAllLines(outputFile);
        var fileCounts = extractResourceFiles.Length;
        var startIndex = 0;
        foreach (var content in extractResourceFiles)
        {
            // Each line is "name|md5|size"; only the name field is used for copying here.
            string[] files = content.Split('|');
            infile = GameUtility.CombineToUnityPath(dataPath, files[0]);
            outputFile = GameUtility.CombineToUnityPath(sourcePath, files[0]);

            Debug.Log("正在解包文件" + (startIndex) + ":>" + infile);

            GameUtility.CheckFileAndCreateDirWhenNeeded(outputFile);
            yield return AsyncCopyFile(infile, outputFile);
            // Progress counts files, not bytes: with 50 listed files, after the 10th copy the bar
            // is 10/50 = 0.2.
            SetExtractProgress((float)(startIndex + 1) / fileCounts);
            startIndex++;
        }
        // for end
        extractResourceFiles = null;

        Debug.Log(" 哪里来的 versionName version.txt");
        inputFile = GameUtility.CombineToUnityPath(dataPath, "version.txt");
        outputFile = GameUtility.CombineToUnityPath(sourcePath, "version.txt");
        yield return AsyncCopyFile(inputFile, outputFile);

        // Both callers pass nothing, so the default true always continues into the version check.
        if (isEnablePatch)
        {
            DownloadVerFile();
        }
    }

    private void DownloadVerFile()
    {
        // 重置界面文本
        SetLoadDesc("获取版本文件");
        // Without network, the tip's cancel button quits and confirm retries the version download.
        if (!GameUtility.NetAvailable)
        {
            Debug.Log("网络错误，请检查网络");
            noticeTip.ShowTwoBtnTip("提示", "获取版本文件失败，请检查网络后重试~", "取消", "确定", QuitGame, OnDownloadVerFile);
            return;
        }
        OnDownloadVerFile();
    }

    /// <summary>
    /// 下载服务器的md5文件 
    /// 主要版本校验
    /// </summary>
    public void OnDownloadVerFile()
    {
        StartCoroutine(AsyncDownloadVersion());
    }

    /// <summary>
    /// Posts {cmd:"version", args:{platform, gameid}} as JSON to the server's "php.action"
    /// endpoint; UnityWebRequest.Put builds the request with the body attached and the method is
    /// then switched to POST.
    /// </summary>
    IEnumerator AsyncDownloadVersion()
    {
        Debug.Log("Download Version file");
        // downloading with assetSize at 0 makes Update show WWWManager's raw progress while the
        // version step runs.
        downloading = true;
        assetSize = 0;

        VersionNameArgsModel args = new VersionNameArgsModel()
        {
            platform = currentPlatform.ToLower(),
            gameid = GameConfig.GetGameID()
        };

        VersionNameCmdModel cmdModel = new VersionNameCmdModel()
        {
            cmd = "version",
            args = args
        };

        string jsonData = JsonUtility.ToJson(cmdModel);

        string url = GetServerUrl() + "php.action";

        UnityWebRequest request = UnityWebRequest.Put(url, jsonData);

        request.method = "POST";
        yield return request.Send();

        // Only a completed request with HTTP 200 is parsed; anything else reports DownloadFail,
        // which offers a retry.
        if (!request.isNetworkError && request.responseCode == 200)
        {
            VersionNameResultModel result = JsonUtility.FromJson<VersionNameResultModel>(request.downloadHandler.text);

            if (isMobilePlatform)
            {
                PlatformWrapper.StaticUmengOnEvent("GetVerNameSucc", "版本名称获取成功");
            }

            minimumVer = result.minimumVer;
            permissionVer = result.permissionsVer;
            CheckiOSAPI(permissionVer);

            // The local key is the local version MD5, '!' and "version.txt"; if it differs from
            // the server's version string, the new version file is fetched from
            // url/platform/version; if it matches, the stored local version is reported as a
            // success with no download.
            if (string.Format("{0}{1}{2}", DownloadVersionFile.GetLocalVersionMD5(), '!', "version.txt") != result.version)
            {
                new DownloadVersionFile(string.Format("{0}/{1}/{2}", result.url, currentPlatform, result.version), 3, 1f, DownloadVersionCompleted);
            }
            else
            {
                DownloadVersionCompleted(VersionResType.DownloadSuccess, DownloadVersionFile.GetLocalVersionForApp());

            }
        }
        else
        {
            Debug.Log(request.error);
            DownloadVersionCompleted(VersionResType.DownloadFail, null);
        }
        // Reached on both branches, so the request is disposed whether or not parsing happened.
        request.Dispose();
    }

    private void QuitGame()
    {
        Application.Quit();
    }

    private bool CheckBigVersion()
    {
        // A minimum of zero or less disables the forced-update check.
        if (minimumVer <= 0)
        {
            return false;
        }

        // The client version string is parsed as an int: client 105 with minimum 110 gives true,
        // which shows the update prompt, and DownloadVersionCompleted then stops.
        bool flag = Convert.ToInt32(GameConfig.GetCsVersion()) < minimumVer;

        if (flag)
        {
            noticeTip.ShowTwoBtnTip("提示", "您的游戏版本过低，请点击\"确认\"下载最新版本~", "取消", "确定", QuitGame, DownloadApp);
        }

        return flag;
    }

    private void DownloadApp()
    {
        // appVersion is assigned in DownloadVersionCompleted before CheckBigVersion can show the
        // prompt that leads here.
        Application.OpenURL(appVersion.app_download_url);
    }

    /// <summary>
    /// Clears the download flag, stores the version and runs the forced-update gate before
    /// dispatching on the result. On DownloadFail the version is null, so the gate is skipped.
    /// </summary>
    private void DownloadVersionCompleted(VersionResType type, AppVersion version)
    {
        downloading = false;
        if (version != null)
        {
            appVersion = version;

            if (CheckBigVersion())
            {
                return;
            }
        }
        switch (type)
        {
            // 没网络 或者获取不到version
            case VersionResType.DownloadFail:
                Debug.Log("Version 下载失败");
                noticeTip.ShowTwoBtnTip("提示", "获取版本文件失败，请检查网络后重试~", "取消", "确定", QuitGame, OnDownloadVerFile);
                break;
            case VersionResType.DownloadSuccess:
                Debug.Log("版本号一致 开始加载资源");
                StartCoroutine(LoadAssetBundle());
                break;
            // A version mismatch moves on to fetching the MD5 list, which decides which files to
            // download.
            case VersionResType.Different:
                DownloadMD5File();
                break;
            case VersionResType.Unusual:
                Debug.Log("Version 解析异常");
                noticeTip.ShowTwoBtnTip("提示", "获取版本文件异常，请检查网络后重试~", "取消", "确定", QuitGame, OnDownloadVerFile);
                break;
        }
    }

    private void DownloadMD5File()
    {
        // 重置界面文本
        SetLoadDesc("获取补丁列表");
        if (!GameUtility.NetAvailable)
        {
            Debug.Log("获取MD5文件,网络错误，请检查网络");
            noticeTip.ShowTwoBtnTip("提示", "获取补丁列表文件失败，请检查网络后重试~", "取消", "确定", QuitGame, OnDownloadVerFile);
            return;
        }
        OnDownloadMD5File();
    }

    /// <summary>
    /// 下载服务器的md5文件 
    /// 用于计算文件md5 更新资源用
    /// </summary>
    private void OnDownloadMD5File()
    {
        downloading = true;
        assetSize = 0;

        // The list is fetched from res_download_url/platform/md5file; the callback receives only
        // the entries whose MD5 differs.
        new DownloadMd5File(string.Format("{0}/{1}/{2}", appVersion.res_download_url, currentPlatform, appVersion.md5file), 
            appVersion.md5file, DownloadMD5FileCompleted);
    }

    private void DownloadMD5FileCompleted(DownloadStatus status, List<MD5Data> differentMD5)
    {
        // On failure the retry button restarts from the version download, not from the MD5 list.
        downloading = false;
        switch (status)
        {
            case DownloadStatus.Done:
                Debug.Log("MD5 文件下载完成");
                needUpdateResource = differentMD5;
                DownloadFileSizeHint();
                break;
            case DownloadStatus.Failed:
                Debug.Log("MD5 文件下载失败！");
                noticeTip.ShowTwoBtnTip("提示", "获取补丁列表文件失败，请检查网络后重试~", "取消", "确定", QuitGame, OnDownloadVerFile);
                break;
            default:
                Debug.Log("MD5 文件异常");
                noticeTip.ShowTwoBtnTip("提示", "获取补丁列表文件异常，请检查网络后重试~", "取消", "确定", QuitGame, OnDownloadVerFile);
                break;
        }
    }

    // 格式化文件大小
    private string FileSizeFormat(int size)
    {
        //size is KB
        if (size < 1024)
        {
            // Size is in KB: 512 gives "512KB", and 2560 gives 2560/1024 = "2.50MB".
            return size + "KB";
        }
        else
        {
            return string.Format("{0:N2}MB", size / 1024f);
        }
    }

    /// <summary>
    /// Sums the pending file sizes into assetSize (reset to 0 in OnDownloadMD5File), then asks for
    /// confirmation off Wi-Fi or starts downloading directly on Wi-Fi.
    /// </summary>
    private void DownloadFileSizeHint()
    {
        downloading = true;
        SetLoadDesc("更新资源文件");
        foreach (var content in needUpdateResource)
        {
            assetSize += content.size;
        }

        if (!GameUtility.NetAvailable)
        {
            Debug.Log("下载补丁,网络错误，请检查网络");
            // The retry button calls UpdateResource directly, so assetSize is not summed a second
            // time.
            noticeTip.ShowTwoBtnTip("提示", "获取补丁文件失败，请检查网络后重试~", "取消", "确定", QuitGame, UpdateResource);
            return;
        }

        if (!GameUtility.IsWifi)
        {
            Debug.Log("不是wifi,提示下载大小");
            string content = string.Format("本次更新文件约为{0},点击确定即可进行下载更新，点击取消退出游戏。\n当前为非Wifi网络环境，建议使用Wifi下载。", FileSizeFormat(assetSize));
            noticeTip.ShowTwoBtnTip("提示", content, "取消", "确定", QuitGame, UpdateResource);
        }
        else
        {
            UpdateResource();
        }


    }


    /// <summary>
    /// Downloads only the head of the queue; the next file starts from the completion callback, so
    /// files download one at a time in list order. An empty list finishes at once.
    /// </summary>
    private void UpdateResource()
    {
        Debug.Log("Update resource count = " + needUpdateResource.Count);

        if (needUpdateResource.Count > 0)
        {
            MD5Data content = needUpdateResource[0];
            currentAssetSize = content.size;

            string directPath = Path.GetDirectoryName(content.name);
            string fileName = Path.GetFileName(content.name);

            // The server stores files as dir/md5!name: "ui/a.assetbundle" with md5 "abc" becomes
            // "ui/abc!a.assetbundle", saved locally as "AssetBundles/ui/a.assetbundle".
            fileName = string.Format("{0}/{1}{2}{3}", directPath, content.md5, '!', fileName);
            string url = string.Format("{0}/{1}/{2}", appVersion.res_download_url, currentPlatform, fileName);
            string output = string.Format("{0}/{1}", "AssetBundles", content.name);

            WWWManager.Instance.BackgroupDownload(url, output, DoneUpdateResource);
        }
        else
        {
            UpdateFinish();
        }
    }

    /// <summary>
    /// A failure retries the same head file automatically up to twice; from the third failure on,
    /// each failure shows the prompt until a success resets failCount in CheckAllUpdateDone.
    /// </summary>
    private void DoneUpdateResource(DownloadStatus status)
    {
        switch (status)
        {
            case DownloadStatus.Done:
                CheckAllUpdateDone();
                break;
            case DownloadStatus.Failed:
                failCount++;
                if (failCount >= 3)
                {
                    noticeTip.ShowTwoBtnTip("提示", "获取补丁文件失败，请检查网络后重试~", "取消", "确定", QuitGame, UpdateResource);
                }
                else
                {
                    UpdateResource();
                }
                break;
        }
    }

    /// <summary>
    /// Moves the finished file's size into loadAssetSize so Update's overall progress keeps
    /// climbing, then pops the head and continues or finishes.
    /// </summary>
    private void CheckAllUpdateDone()
    {
        failCount = 0;
        loadAssetSize += currentAssetSize;
        currentAssetSize = 0;

        needUpdateResource.RemoveAt(0);
        if (needUpdateResource.Count == 0)
        {
            UpdateFinish();
        }
        else
        {
            UpdateResource();
        }
    }

    /// <summary>
    /// The local version and MD5 files are written only after every listed file has downloaded, so
    /// the stored version changes only once the files are in place.
    /// </summary>
    private void UpdateFinish()
    {
        downloading = false;
        // Writes the local version record that the next launch compares against the server.
        DownloadVersionFile.WriteLocalVersionFile(appVersion);
        PlatformWrapper.StaticUmengOnEvent("UpdatePatch", appVersion.ToString());
        DownloadMd5File.WriteLocalMD5File();
        StartCoroutine(LoadAssetBundle());
    }

    /// <summary>
    /// Resets the Lua environment before loading "LoadScene"; the analytics event is sent only when
    /// a server version was obtained.
    /// </summary>
    private void JumpLoginScene()
    {
        ResetXLuaEnv();
        if (appVersion != null)
        {
            PlatformWrapper.StaticUmengOnEvent("PatchedVersion", appVersion.version);
        }
        SceneManager.LoadScene("LoadScene");
    }

    /// <summary>
    /// The restart discards the Lua state from the patch screen; hotfixes are started again, then
    /// the version, the pay switch and permissionVer are pushed into the fresh environment.
    /// </summary>
    private void ResetXLuaEnv()
    {
        XLuaManager.Instance.Restart();
        XLuaManager.Instance.StartHotfix(false);

        if (appVersion != null)
        {
            XLuaManager.Instance.SetCurVersion(appVersion.version);
        }

        if (isCloseWeChatPay)
        {
            XLuaManager.Instance.CloseWeChatPay();
        }

        XLuaManager.Instance.SetPermissionVersion(permissionVer);
    }


    /// <summary>
    /// Runs when patching is off. MD5File.bytes is copied to persistent data only as the list to
    /// read, while the bundles themselves load from streaming assets.
    /// </summary>
    IEnumerator LoadSteamAssetBundle()
    {
        yield return null;

        Debug.Log("复制md5 Files");
        string sourcePath = AssetBundleUtility.GetPersistentDataPath();

        string dataPath = AssetBundleUtility.GetStreamingAssetsDataPath();
        string inputFile = GameUtility.CombineToUnityPath(dataPath, "MD5File.bytes");
        string outputFile = GameUtility.CombineToUnityPath(sourcePath, "MD5File.bytes");

        yield return AsyncCopyFile(inputFile, outputFile);

        Debug.Log("加载AB资源");
        SetLoadDesc("加载AB资源");
        string[] md5Files = GameUtility.SafeReadAllLines(outputFile);

        Debug.Log("LoadSteamAssetBundle  md5Files len " + md5Files.Length);

        assetSize = 0;
        loadAssetSize = 0;

        foreach (var content in md5Files)
        {
            string[] files = content.Split('|');
            // Only .assetbundle and .spriteatlas entries are kept; the size field is parsed with
            // Convert.ToInt32, so a non-numeric size throws.
            if (Path.GetExtension(files[0]) == ".assetbundle" || Path.GetExtension(files[0]) == ".spriteatlas")
            {
                MD5Data md5Data = new MD5Data()
                {
                    name = files[0],
                    md5 = files[1],
                    size = Convert.ToInt32(files[2])
                };
                assetSize += md5Data.size;
                needLoadAssetbundle.Add(md5Data);
            }
        }
        int dirtyResourceCounts = needLoadAssetbundle.Count;
        int initIndex = 0;
        foreach (var content in needLoadAssetbundle)
        {
            string directPath = content.name;
            // Bundles already registered, such as the patch and notice bundles that GenGameObject
            // adds when patching is off, are skipped.
            if (ResourceManager.Instance.GetAssetBundle(directPath))
            {
                Debug.Log("StreamingAssetsData 资源重复 跳过  " + directPath);
                continue;
            }

            AssetBundle bundle = AssetBundle.LoadFromFile(AssetBundleUtility.GetStreamingAssetsDataPath(directPath));
            if (bundle != null)
            {
                ResourceManager.Instance.AddAssetBundle(bundle);
            }
            else
            {
                // The first bundle that fails to load clears the queue and ends the coroutine, so
                // the scene switch never happens.
                Debug.LogError("load assetbundle error!");
                needLoadAssetbundle.Clear();
                yield break;
            }

            // 加载资源导致卡顿,每加载100个资源休眠一帧
            if (initIndex % 100 == 0)
            {
                // Yields a frame after the 1st, 101st, 201st… loaded bundle to spread the loading
                // cost over frames.
                yield return null;
            }
            // With 250 bundles, the bar reads 0.5 after the 125th loads.
            SetLoadAssetBundleProgress((float)(++initIndex) / dirtyResourceCounts);
        }
        needLoadAssetbundle.Clear();
        // The asset map is built once every listed bundle has been added.
        ResourceManager.Instance.InitAssetsMap();

        JumpLoginScene();
    }
    //load patch内部的资源
    IEnumerator LoadAssetBundle()
    {
        yield return null;

        // 加载patch资源
        SetLoadDesc("加载资源文件");
        string loadfilePath = AssetBundleUtility.GetPersistentDataPath();

        // Reads the persistent MD5 list, which after an update is the one UpdateFinish wrote, and
        // queues its bundle entries for OnLoadAseetBundle.
        string[] md5Files = GameUtility.SafeReadAllLines(GameUtility.CombineToUnityPath(loadfilePath, "MD5File.bytes"));
        assetSize = 0;
        loadAssetSize = 0;
        foreach (var content in md5Files)
        {
            string[] files = content.Split('|');
            if (Path.GetExtension(files[0]) == ".assetbundle" || Path.GetExtension(files[0]) == ".spriteatlas")
            {
                MD5Data md5Data = new MD5Data()
                {
                    name = files[0],
                    md5 = files[1],
                    size = Convert.ToInt32(files[2])
                };
                assetSize += md5Data.size;
                needLoadAssetbundle.Add(md5Data);
            }
        }
        StartCoroutine(OnLoadAseetBundle());
    }

    private void SetLoadAssetBundleProgress(float value)
    {
        sliderLoad.value = value;
        txtLoadPercent.text = ((int)(value * 100)) + "%";
    }

    /// <summary>
    /// Each listed bundle is deleted from ResourceManager before loading from persistent data, so
    /// entries of the same name, such as the Lua bundle, are replaced by the file on disk.
    /// </summary>
    IEnumerator OnLoadAseetBundle()
    {
        int dirtyResourceCounts = needLoadAssetbundle.Count;
        int initIndex = 0;
        foreach (var content in needLoadAssetbundle)
        {
            string directPath = content.name;
            ResourceManager.Instance.DeleteAssetBundle(directPath);
            AssetBundle bundle = AssetBundle.LoadFromFile(AssetBundleUtility.GetPersistentDataPath(directPath));
            if (bundle != null)
            {
                ResourceManager.Instance.AddAssetBundle(bundle);
            }
            else
            {
                Debug.LogError("load assetbundle error!");
                needLoadAssetbundle.Clear();
                yield break;
            }

            // 加载资源导致卡顿,每加载100个资源休眠一帧
            if (initIndex % 100 == 0)
            {
                yield return null;
            }

            // Progress is the count of bundles loaded over the queue length, updated after each
            // successful load.
            SetLoadAssetBundleProgress((float)(++initIndex) / dirtyResourceCounts);
        }
        needLoadAssetbundle.Clear();
        ResourceManager.Instance.InitAssetsMap();
        JumpLoginScene();
    }

    /// <summary>
    /// During downloads, progress is weighted by file size: assetSize 1000, loadAssetSize 400 and a
    /// 200 KB file at 50% give (100 + 400) / 1000 = 50%.
    /// </summary>
    private void Update()
    {
        if (downloading)
        {
            float progress = WWWManager.Instance.GetProcess();
            if (assetSize > 0)
            {
                progress = (progress * currentAssetSize + loadAssetSize) / assetSize;
            }
            sliderLoad.value = progress;
            txtLoadPercent.text = ((int)(progress * 100)) + "%";

        }
    }

    /// <summary>
    /// Creates the target directory, then copies. On Android, streaming assets sit inside the APK
    /// and must be read through WWW; on other platforms File.Copy overwrites the target.
    /// </summary>
    public static IEnumerator AsyncCopyFile(string inFile, string outFile)
    {
        
        GameUtility.CheckFileAndCreateDirWhenNeeded(outFile);

        if (Application.platform == RuntimePlatform.Android)
        {
            WWW www = new WWW(inFile);
            yield return www;
            if (www.isDone)
            {
                File.WriteAllBytes(outFile, www.bytes);
            }
            yield return 0;
            www.Dispose();
            www = null;
        }
        else
        {
            File.Copy(inFile, outFile, true);
        }
        yield return new WaitForEndOfFrame();
    }


    /// <summary>
    /// 保证local版本与persistentData版本的一致性
    /// </summary>
    private void SetLocalVersionExist()
    {
        // With patching off the flag stays false, and only the patching branches read it.
        if (GameConfig.EnablePatch)
        {
            var filePath = AssetBundleUtility.GetPersistentDataPath("version.txt");
            filePath = GameUtility.FormatToUnityPath(filePath);
            isExistAssetBundle = File.Exists(filePath);
        }
    }


    /// <summary>
    /// On first run the Lua bundle is copied from streaming to persistent data (the variable
    /// outFile holds the source here), then loaded from persistent data. With patching off, nothing
    /// is loaded here.
    /// </summary>
    IEnumerator InitLuaAssetBundle()
    {
        if (GameConfig.EnablePatch)
        {
            Debug.Log("Init Lua Assetbundle " + isExistAssetBundle.ToString());
            if (!isExistAssetBundle)
            {
                string inFile = GameUtility.CombineToUnityPath(AssetBundleUtility.GetPersistentDataPath(),luaAssetBunleName);
                string outFile = GameUtility.CombineToUnityPath(AssetBundleUtility.GetStreamingAssetsDataPath(),luaAssetBunleName);
                yield return AsyncCopyFile(outFile, inFile);
            }
            OnLoadLuaAssetBundle();
        }
        yield return null;
    }

    void OnLoadLuaAssetBundle()
    {
        // Registers the bundle with ResourceManager so XLuaManager.Init in Start can load scripts
        // from it.
        AssetBundle bundle = AssetBundle.LoadFromFile(AssetBundleUtility.GetPersistentDataPath(luaAssetBunleName));
        ResourceManager.Instance.AddAssetBundle(bundle);
    }


    // 首先尝试加载patch
    IEnumerator InitPatchPrefab()
    {
        // 开启热更
        if (GameConfig.EnablePatch && !isExistAssetBundle)
        {
            // Only the patch and notice bundles are copied this early, because the UI is needed
            // before the full extraction runs.
            yield return CopyPatchAssetBundle();
        }
        yield return OnLoadPatchPrefab();
    }

    //异步复制patch文件
    IEnumerator CopyPatchAssetBundle()
    {
        string sourcePath = AssetBundleUtility.GetPersistentDataPath();
        string dataPath =  AssetBundleUtility.GetStreamingAssetsDataPath();
        string[] files = new string[] { patchAssetBundleName, noticeAssetBundleName };

        foreach (string fileName in files)
        {
            string infile = GameUtility.CombineToUnityPath(dataPath, fileName);
            string outfile = GameUtility.CombineToUnityPath(sourcePath, fileName);
            yield return AsyncCopyFile(infile, outfile);
        }
    }

    /// <summary>
    /// With patching on, the prefab is instantiated under this object from the persistent bundle,
    /// which is then unloaded with false so the instantiated objects keep their assets. With
    /// patching off, the streaming bundle stays loaded and registered. Returns null when the prefab
    /// is missing.
    /// </summary>
    GameObject GenGameObject(string assetName, string prefabName)
    {
        GameObject gameObj;
        AssetBundle bundle;
        string url;
        GameObject patchPrefab;

        if (GameConfig.EnablePatch)
        {
            //加载patch uipatch瓜运出来的Assetbundles
            bundle = AssetBundle.LoadFromFile(AssetBundleUtility.GetPersistentDataPath(assetName));
            url = string.Format("{0}/{1}", "Assets/AB", prefabName);
            // 从热更新 下的 预制体
            patchPrefab = bundle.LoadAsset<GameObject>(url);
            if (patchPrefab == null)
            {
                bundle.Unload(false);
                return null;
            }
            gameObj = GameObject.Instantiate(patchPrefab, transform);
            bundle.Unload(false);
        }
        else
        {
            bundle = AssetBundle.LoadFromFile(AssetBundleUtility.GetStreamingAssetsDataPath(assetName));
            if (bundle != null)
            {
                ResourceManager.Instance.AddAssetBundle(bundle);
            }
            url = string.Format("{0}/{1}", "Assets/AB", prefabName);
            GameObject patchPrefab2 = bundle.LoadAsset<GameObject>(url);
            if (patchPrefab2 == null)
            {
                Debug.LogError("url is null ");
                return null;
            }
            gameObj = GameObject.Instantiate(patchPrefab2, transform);
        }
        return gameObj;
    }

    IEnumerator OnLoadPatchPrefab()
    {
        GameObject goPatch = GenGameObject(patchAssetBundleName, patchPrefabName);
        GameObject goNoticeTip = GenGameObject(noticeAssetBundleName, noticePrefabName);

        // The child names LoadingBar, LoadingPercent and LoadingDesc must exist in the patch
        // prefab for these lookups to succeed.
        sliderLoad = goPatch.transform.Find("LoadingBar").GetComponent<Slider>();
        txtLoadPercent = goPatch.transform.Find("LoadingPercent").GetComponent<Text>();
        txtLoadDesc = goPatch.transform.Find("LoadingDesc").GetComponent<Text>();
        noticeTip = goNoticeTip.transform.GetComponent<UINoticeTip>();
        // The notice stays hidden until ShowTwoBtnTip is called.
        goNoticeTip.SetActive(false);
        yield break;
    }

    // 当前版本号 大于审核版本号时 关闭微信支付
    private void CheckiOSAPI(int permissionsVer)
    {
        // With client version 120 and permission version 110 the pay switch closes; with the value
        // 0, any positive client version closes it.
        if (permissionsVer >= 0)
        {
            int currentVer = Convert.ToInt32(GameConfig.GetCsVersion());
            if (currentVer > permissionsVer)
            {
                isCloseWeChatPay = true;
            }
        }
    }

    /// <summary>
    /// Each new stage resets the bar and the percent text to 0.
    /// </summary>
    private void SetLoadDesc(string desc)
    {
        txtLoadDesc.text = desc;
        txtLoadPercent.text = string.Format("{0}%", 0);
        sliderLoad.value = 0;
    }

    public string GetServerUrl()
    {
        // The URI and port are concatenated exactly as returned, with no separator added;
        // AsyncDownloadVersion appends "php.action" to the result.
        string url = "https://" + GameConfig.Uri + GameConfig.GetPort() + "/";
        return url;
    }
}
