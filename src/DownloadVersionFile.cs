/*
 * Fetches the server's version file through WWWManager, asking again on a null result until
 * maxTryCount downloads have failed, then parses the text as JSON into AppVersion and sorts the
 * outcome into a VersionResType for the callback. The local copy is version.txt in the
 * AssetBundles folder under the persistent path. GetLocalVersionForApp reads it back for the
 * comparison, GetLocalVersionMD5 hashes its bytes, and WriteLocalVersionFile replaces it with a
 * given version written as JSON.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MelmeLix;
using UnityEngine;

/// <summary>
/// Downloads the server's version file, trying again after a delay, and tells how it compares with
/// the local version.txt.
/// </summary>
public class DownloadVersionFile
{
    string url;
    /// <summary>
    /// Counts failed downloads so far, starting at 0.
    /// </summary>
    int tryCount;
    int maxTryCount;
    float delay;
    Action<VersionResType, AppVersion> callback;

    public DownloadVersionFile(string url, int maxTryCount, float delay, Action<VersionResType, AppVersion> callback)
    {
        this.url = url;
        this.maxTryCount = maxTryCount;
        this.delay = delay;
        this.callback = callback;
        WWWManager.Instance.Download(url, OnDownloaded);
    }

    void OnDownloaded(WWW www)
    {
        if (www == null)
        {
            // The failure is counted before the test. With maxTryCount 3, failures 1 and 2 ask
            // again and failure 3 reports DownloadFail, so three downloads in all; a maxTryCount
            // of 0 or 1 gives no second try.
            if (++tryCount < maxTryCount)
            {
                WWWManager.Instance.Download(url, OnDownloaded, delay);
            }
            else
            {
                callback(VersionResType.DownloadFail, null);
            }
            return;
        }

        AppVersion version = Parse(Encoding.UTF8.GetString(www.bytes));
        // Parse gives null for text that is not valid JSON. A missing or empty version field fails
        // the same test, and both cases report Unusual with no version.
        if (version == null || string.IsNullOrEmpty(version.version))
        {
            callback(VersionResType.Unusual, null);
            return;
        }
        AppVersion local = GetLocalVersionForApp();
        // A missing or unparsable local file counts as different, so a first run gets Different.
        // The version strings are compared for equality only, not ordered.
        bool same = local != null && local.version == version.version;
        callback(same ? VersionResType.DownloadSuccess : VersionResType.Different, version);
    }

    /// <summary>
    /// Any exception from JsonUtility becomes null, so callers have one case to test.
    /// </summary>
    static AppVersion Parse(string json)
    {
        try
        {
            return JsonUtility.FromJson<AppVersion>(json);
        }
        catch (Exception)
        {
            return null;
        }
    }

    static string LocalVersionPath
    {
        get { return AssetBundleUtility.GetPersistentDataPath("version.txt"); }
    }

    /// <summary>
    /// The md5 of the local version.txt in lower-case hex, as the server names its version file.
    /// </summary>
    public static string GetLocalVersionMD5()
    {
        if (!File.Exists(LocalVersionPath))
        {
            return "";
        }
        using (MD5 md5 = MD5.Create())
        {
            // BitConverter gives "AB-CD-…"; removing the dashes and lowering the case leaves plain
            // lower-case hex, 32 characters for an MD5.
            return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(LocalVersionPath))).Replace("-", "").ToLower();
        }
    }

    public static AppVersion GetLocalVersionForApp()
    {
        return File.Exists(LocalVersionPath) ? Parse(File.ReadAllText(LocalVersionPath)) : null;
    }

    public static void WriteLocalVersionFile(AppVersion version)
    {
        // The folder is created when needed; a failed write is only logged, and the result is not
        // checked here.
        GameUtility.SafeWriteAllBytes(LocalVersionPath, Encoding.UTF8.GetBytes(JsonUtility.ToJson(version)));
    }
}
