// The start: does the engine's part for the start scene, a GameObject with Patch and then frames,
// and no more.
//   Startup <patch server host:port> <StreamingAssets folder> <persistent folder> [nopatch]
// Exits 0 once the scene "LoadScene" is loaded; 1 when a notice tip shows or time runs out.
using System;
using System.IO;
using MelmeLix;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Startup
{
    public static int Main(string[] args)
    {
        GameConfig.Uri = args[0];
        Application.streamingAssetsPath = Path.GetFullPath(args[1]);
        Application.persistentDataPath = Path.GetFullPath(args[2]);
        GameConfig.EnablePatch = !(args.Length > 3 && args[3] == "nopatch");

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
