/*
 * Static helpers used across the code. One finds or lazily creates a singleton component on a
 * named GameObject, others join paths with forward slashes, and the file helpers log errors
 * instead of throwing. Network reachability is read from Application.
 */
using System;
using System.IO;
using UnityEngine;

namespace MelmeLix
{
    /// <summary>
    /// Singletons, paths and files, and the network state.
    /// </summary>
    public static class GameUtility
    {
        /// <summary>
        /// Finds or creates the named GameObject holding T, once.
        /// </summary>
        public static T GetInstance<T>(ref T instance, string name, bool dontDestroy) where T : Component
        {
            // Unity's overloaded == also treats a destroyed component as null, so a destroyed
            // instance is found or made again.
            if (instance == null)
            {
                // An existing object with that name is reused, so repeated calls with one name
                // share one object; GameObject.Find sees only active objects.
                GameObject go = GameObject.Find(name) ?? new GameObject(name);
                // The component is added only when the object lacks one.
                instance = go.GetComponent<T>() ?? go.AddComponent<T>();
                if (dontDestroy)
                {
                    // Keeps the holder object alive across scene loads.
                    UnityEngine.Object.DontDestroyOnLoad(go);
                }
            }
            return instance;
        }

        public static string FormatToUnityPath(string path)
        {
            return path.Replace("\\", "/");
        }

        public static string CombineToUnityPath(string path, string subPath)
        {
            return FormatToUnityPath(Path.Combine(path, subPath));
        }

        public static void CheckFileAndCreateDirWhenNeeded(string filePath)
        {
            string dir = Path.GetDirectoryName(filePath);
            // A bare file name has an empty directory part and needs no folder. CreateDirectory on
            // an existing folder does nothing, so only missing folders are made.
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the folder or file can't be written, after
        /// logging the error.
        /// </summary>
        public static bool SafeWriteAllBytes(string outFile, byte[] outBytes)
        {
            try
            {
                CheckFileAndCreateDirWhenNeeded(outFile);
                File.WriteAllBytes(outFile, outBytes);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("SafeWriteAllBytes failed! path = {0} with err = {1}", outFile, e.Message));
                return false;
            }
        }

        /// <summary>
        /// The file's lines; none when it cannot be read.
        /// </summary>
        public static string[] SafeReadAllLines(string inFile)
        {
            try
            {
                return File.ReadAllLines(inFile);
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("SafeReadAllLines failed! path = {0} with err = {1}", inFile, e.Message));
                // An empty array lets callers treat an unreadable file as one with no lines, as
                // DownloadMd5File does with its local list.
                return new string[0];
            }
        }

        public static bool NetAvailable
        {
            // Any reachability other than NotReachable counts, whether carrier data or local
            // network.
            get { return Application.internetReachability != NetworkReachability.NotReachable; }
        }

        public static bool IsWifi
        {
            // Only local-area reachability counts, so carrier data gives false.
            get { return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork; }
        }
    }
}
