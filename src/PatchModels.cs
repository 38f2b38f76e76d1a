using System;

/// <summary>
/// One line of MD5File.bytes: "name|md5|size", the size in KB.
/// </summary>
[Serializable]
public class MD5Data
{
    public string name;
    public string md5;
    public int size;
}

/// <summary>
/// The version file, version.txt: the app's version and where the app and resources are.
/// </summary>
[Serializable]
public class AppVersion
{
    public string version;
    public string app_download_url;
    public string res_download_url;
    public string md5file;

    public override string ToString()
    {
        return string.Format("version = {0}, res_download_url = {1}, md5file = {2}", version, res_download_url, md5file);
    }
}

public enum VersionResType
{
    DownloadFail,
    DownloadSuccess,
    Different,
    Unusual
}

[Serializable]
public class VersionNameArgsModel
{
    public string platform;
    public int gameid;
}

/// <summary>
/// The patch server's command, posted to php.action.
/// </summary>
[Serializable]
public class VersionNameCmdModel
{
    public string cmd;
    public VersionNameArgsModel args;
}

/// <summary>
/// The server's answer to "version": the version file's name, where it is, and the lowest
/// version and the review version.
/// </summary>
[Serializable]
public class VersionNameResultModel
{
    public string version;
    public string url;
    public int minimumVer;
    public int permissionsVer;
}
