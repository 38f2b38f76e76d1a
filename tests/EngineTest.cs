/*
 * Base for the engine tests, rebuilt for each test. The constructor resets the engine, points the
 * data folders at new temporary directories and streaming assets at the repository's
 * StreamingAssets, aims GameConfig at a free loopback port with patching on, and copies the patch
 * server's release files into Release. A test may then call StartServer, whose certificate stays
 * trusted until Dispose, and StartPatch, after which the Tip helpers find, read and press the
 * notice tip cloned under Start.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MelmeLix;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh scene, fresh folders and default settings for each test, and the patch server on
/// loopback when a test asks for it.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected static readonly string Root = FindRoot();
    protected readonly string Release = Temp();
    protected readonly int Port = FreePort();
    protected PatchServer Server;
    protected GameObject Start;

    protected EngineTest()
    {
        Engine.Reset();
        Time.deltaTime = 1f / 30f;
        Application.persistentDataPath = Temp();
        Application.dataPath = Temp();
        Application.streamingAssetsPath = Path.Combine(Root, "StreamingAssets");
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        GameConfig.Uri = "127.0.0.1:" + Port;
        GameConfig.EnablePatch = true;
        // Copies the release tree into this test's own temporary Release folder, keeping relative
        // paths, so a test can change served files without touching the repository copy.
        foreach (string file in Directory.GetFiles(Path.Combine(Root, "stubs/PatchServer/release"), "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(Release, Path.GetRelativePath(Path.Combine(Root, "stubs/PatchServer/release"), file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
    }

    static string FindRoot()
    {
        string dir = AppContext.BaseDirectory;
        // Walks up from the build output folder until one holds Game.slnx, which is taken as the
        // repository root.
        while (!File.Exists(Path.Combine(dir, "Game.slnx")))
        {
            dir = Path.GetDirectoryName(dir);
        }
        return dir;
    }

    protected static string Temp()
    {
        return Directory.CreateTempSubdirectory().FullName;
    }

    static int FreePort()
    {
        // Port 0 lets the system pick a free loopback port, which is read and then released for
        // the patch server to bind later.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    protected string Url(string file)
    {
        return string.Format("https://127.0.0.1:{0}/Linux/{1}", Port, file);
    }

    protected void StartServer()
    {
        Server = new PatchServer(Port, Release);
        Engine.trustedCertificates.Add(Server.Certificate);
    }

    protected void StartPatch()
    {
        Start = new GameObject("Start");
        Start.AddComponent<Patch>();
    }

    protected static bool Loaded()
    {
        return SceneManager.GetActiveScene().name == "LoadScene";
    }

    protected Transform Tip
    {
        get { return Start.transform.Find("UINoticeTip(Clone)"); }
    }

    protected bool TipShown()
    {
        return Tip != null && Tip.gameObject.activeSelf;
    }

    protected string TipText
    {
        get { return Tip.Find("Content").GetComponent<Text>().text; }
    }

    protected void Press(string button)
    {
        Tip.Find(button).GetComponent<Button>().onClick.Invoke();
    }

    public void Dispose()
    {
        // Server is set only by StartServer, hence the null check.
        Server?.Stop();
        Engine.trustedCertificates.Clear();
    }
}
