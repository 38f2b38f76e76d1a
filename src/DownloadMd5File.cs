using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelmeLix;
using UnityEngine;

/// <summary>
/// Downloads the server's MD5 list and hands on its entries that are new or changed against the
/// local MD5File.bytes. The list is kept until WriteLocalMD5File makes it the local one.
/// </summary>
public class DownloadMd5File
{
    static byte[] downloadedMd5File;

    public DownloadMd5File(string url, string md5FileName, Action<DownloadStatus, List<MD5Data>> callback)
    {
        Debug.Log("Download md5 file " + md5FileName);
        WWWManager.Instance.Download(url, (www) =>
        {
            if (www == null)
            {
                callback(DownloadStatus.Failed, null);
                return;
            }
            downloadedMd5File = www.bytes;
            Dictionary<string, string> local = Parse(GameUtility.SafeReadAllLines(LocalMd5FilePath)).ToDictionary(d => d.name, d => d.md5);
            string[] lines = Encoding.UTF8.GetString(downloadedMd5File).Replace("\r\n", "\n").Split('\n');
            callback(DownloadStatus.Done, Parse(lines).Where(d => !local.ContainsKey(d.name) || local[d.name] != d.md5).ToList());
        });
    }

    static string LocalMd5FilePath
    {
        get { return AssetBundleUtility.GetPersistentDataPath("MD5File.bytes"); }
    }

    /// <summary>
    /// Lines "name|md5|size"; shorter lines are passed over.
    /// </summary>
    static IEnumerable<MD5Data> Parse(string[] lines)
    {
        return lines.Select(l => l.Split('|')).Where(p => p.Length >= 3)
            .Select(p => new MD5Data() { name = p[0], md5 = p[1], size = Convert.ToInt32(p[2]) });
    }

    public static void WriteLocalMD5File()
    {
        if (downloadedMd5File != null)
        {
            GameUtility.SafeWriteAllBytes(LocalMd5FilePath, downloadedMd5File);
        }
    }
}
