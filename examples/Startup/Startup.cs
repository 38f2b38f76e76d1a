// The start: does the engine's part for the start scene, a GameObject with Patch and then frames,
// and no more.
//   Startup <patch server host:port> <patch server certificate> <StreamingAssets folder> <persistent folder> [nopatch]
// The server's certificate is trusted as one installed on the device.
// Exits 0 once the scene "LoadScene" is loaded; 1 when a notice tip shows or time runs out.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using MelmeLix;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Startup
{
    public static int Main(string[] args)
    {
        GameConfig.Uri = args[0];
        Engine.trustedCertificates.Add(X509CertificateLoader.LoadCertificateFromFile(args[1]));
        Application.streamingAssetsPath = Path.GetFullPath(args[2]);
        Application.persistentDataPath = Path.GetFullPath(args[3]);
        GameConfig.EnablePatch = !(args.Length > 4 && args[4] == "nopatch");

        GameObject start = new GameObject("Patch");
        start.AddComponent<Patch>();
        Transform tip = null;
        Engine.RunFrames(() =>
        {
            tip = start.transform.Find("UINoticeTip(Clone)");
            return SceneManager.GetActiveScene().name == "LoadScene" || (tip != null && tip.gameObject.activeSelf);
        }, 60f);

        if (tip != null && tip.gameObject.activeSelf)
        {
            Console.WriteLine("Notice: " + tip.Find("Content").GetComponent<Text>().text);
        }
        Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name);
        return SceneManager.GetActiveScene().name == "LoadScene" ? 0 : 1;
    }
}
