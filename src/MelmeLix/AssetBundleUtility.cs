/*
 * Maps packed asset paths under Assets/AB to lower-case bundle names, and builds the folder paths
 * where bundles are kept. There are two such folders, one under the persistent data path and one
 * under StreamingAssets, each an AssetBundles subfolder joined with forward slashes.
 * GetPlatformName turns Unity's runtime platform into a short folder-style name.
 */
using System.IO;
using UnityEngine;

namespace MelmeLix
{
    /// <summary>
    /// Asset paths, bundle names and the folders bundles are kept in.
    /// </summary>
    public static class AssetBundleUtility
    {
        public const string AssetsFolderName = "Assets/AB";
        public const string AssetBundlesFolderName = "AssetBundles";
        public const string AssetBundleSuffix = ".assetbundle";

        /// <summary>
        /// "LuaScripts" gives "Assets/AB/LuaScripts".
        /// </summary>
        public static string PackagePathToAssetsPath(string packagePath)
        {
            return AssetsFolderName + "/" + packagePath;
        }

        /// <summary>
        /// The bundle an asset path is packed in: "Assets/AB/AssetsMap.bytes" gives
        /// "assetsmap.assetbundle", with the suffix given or the bundle suffix.
        /// </summary>
        public static string AssetBundlePathToAssetBundleName(string assetPath, string suffix = null)
        {
            // Substring drops "Assets/AB/" (the folder name's length plus one for the slash), so
            // the path must start with that folder, and a shorter path throws. ChangeExtension
            // with null removes only the last extension: "Assets/AB/LuaScripts" gives
            // "LuaScripts", while "Assets/AB/a.lua.bytes" gives "a.lua".
            string name = Path.ChangeExtension(assetPath.Substring(AssetsFolderName.Length + 1), null);
            return name.ToLower() + (suffix ?? AssetBundleSuffix);
        }

        public static string GetPlatformName(RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "Windows";
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    return "OSX";
                // Any platform not listed above, Linux itself included, falls through to "Linux".
                default:
                    return "Linux";
            }
        }

        public static string GetPersistentDataPath(string assetBundleName = "")
        {
            // With the default empty name, Path.Combine returns the AssetBundles folder itself,
            // and backslashes become forward slashes.
            return GameUtility.CombineToUnityPath(Path.Combine(Application.persistentDataPath, AssetBundlesFolderName), assetBundleName);
        }

        public static string GetStreamingAssetsDataPath(string assetBundleName = "")
        {
            return GameUtility.CombineToUnityPath(Path.Combine(Application.streamingAssetsPath, AssetBundlesFolderName), assetBundleName);
        }
    }
}
