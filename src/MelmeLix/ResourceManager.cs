/*
 * Keeps a registry of loaded AssetBundles keyed by bundle name, and resolves asset paths to
 * bundles through a map read from a text asset named AssetsMap.bytes inside one of those bundles.
 * The bundle holding the map must be added with AddAssetBundle before InitAssetsMap runs, and the
 * map must be filled before the bundle-based loaders can find anything; unmapped names yield null.
 * Synchronous loaders prefix the mapped name with Assets/AB before asking the bundle, while
 * LoadAssetAsync falls back to Resources when GameConfig.EnablePatch is false. A separate path
 * fetches textures from local files through UnityWebRequest coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XLua;
using UnityEngine.U2D;
using UnityEngine.Networking;

namespace MelmeLix
{
    /// <summary>
    /// 资源加载入口
    /// </summary>
    [LuaCallCSharp]
    [Hotfix]
    public class ResourceManager : MonoBehaviour
    {
        private static ResourceManager _instance;

        public static ResourceManager Instance
        {
            get
            {
                // The backing field is passed by reference so the GameUtility helper can fill it
                // on first access.
                return GameUtility.GetInstance<ResourceManager>(ref _instance, "_ResourceManager", true);
            }
        }

        #region Ab包调用
        //AB包
        Dictionary<string, AssetBundle> loadAssetBundles = new Dictionary<string, AssetBundle>();

        public void AddAssetBundle(AssetBundle ab)
        {
            UnityEngine.Debug.Log("加载资源  +++++++" + ab.name);
            // Dictionary.Add throws if a bundle with the same name is already registered, so a
            // bundle must be deleted before it is added again.
            loadAssetBundles.Add(ab.name, ab);
        }

        /// <summary>
        /// Returns null for unknown names; every loader below checks for null before using the
        /// bundle.
        /// </summary>
        public AssetBundle GetAssetBundle(string name)
        {
            if (loadAssetBundles.ContainsKey(name))
            {
                return loadAssetBundles[name];
            }
            return null;
        }

        public void DeleteAssetBundle(string name)
        {
            if (loadAssetBundles.ContainsKey(name))
            {
                // Unload(true) also destroys objects already loaded from this bundle, so sprites
                // or assets obtained through the loaders become invalid.
                loadAssetBundles[name].Unload(true);
                loadAssetBundles.Remove(name);
            }
        }

        public void ClearAllAssetBundle()
        {
            // Entries cannot be removed while enumerating the dictionary, so all bundles are
            // unloaded first and the dictionary is cleared afterwards.
            foreach (var item in loadAssetBundles)
            {
                item.Value.Unload(true);
            }
            loadAssetBundles.Clear();
        }
        #endregion
        /// <summary>
        /// Maps asset path (second field of a map line) to bundle name (first field); for example
        /// the line "ui/common|UI/icon.png" stores key "UI/icon.png" with value "ui/common".
        /// </summary>
        Dictionary<string, string> assetsMapDic = new Dictionary<string, string>();
        /// <summary>
        /// 初始化assetsMap
        /// </summary>
        public void InitAssetsMap()
        {
            // The map bundle's name is derived from its package path; if that bundle has not been
            // registered yet, the method logs and leaves the map empty.
            string fileLocalPath = AssetBundleUtility.PackagePathToAssetsPath("AssetsMap.bytes");
            string assetBundleName = AssetBundleUtility.AssetBundlePathToAssetBundleName(fileLocalPath, null);
            AssetBundle ab = GetAssetBundle(assetBundleName);
            if (ab == null)
            {
                Debug.LogError("get assetsMap assetBundle error!");
                return;
            }

            string all = ab.LoadAsset<TextAsset>("AssetsMap.bytes").text;
            if (string.IsNullOrEmpty(all))
            {
                Debug.LogError("assetsMap empty!");
                return;
            }
            // Normalising CRLF to LF keeps a trailing carriage return out of every key and value
            // after the split.
            all = all.Replace("\r\n", "\n");
            string[] allItems = all.Split('\n');
            foreach (string item in allItems)
            {
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }

                // Fields past the second are ignored, and lines with fewer than two fields are
                // logged and skipped.
                string[] temp = item.Split('|');
                if (temp.Length < 2)
                {
                    Debug.LogError("assetmap item length < 2 : " + item);
                    continue;
                }

                // Indexer assignment lets a later line for the same asset overwrite an earlier
                // one, and the map is never cleared, so calling InitAssetsMap again merges into
                // existing entries.
                assetsMapDic[temp[1]] = temp[0];

                #region debug

                // Debug logging only, limited to entries whose bundle name contains .spriteatlas;
                // it does not affect the map.
                if (temp[0].Contains(".spriteatlas"))
                {
                    Debug.Log("assetsMapDic put in " + temp[1] + " " + temp[0]);
                }

                #endregion
            }
            Debug.Log("init assetsMap over!");
        }

        /// <summary>
        /// 加载Sprite资源
        /// </summary>
        /// <param name="spriteName"></param>
        /// <returns></returns>
        public Sprite LoadSprite(string spriteName)
        {
            return LoadSpriteByPersistentDataAB(spriteName);
        }

        /// <summary>
        /// 通过预设加载：基于assetMap
        /// </summary>
        /// <param name="spriteName"></param>
        /// <returns></returns>
        private Sprite LoadSpriteByPersistentDataAB(string spriteName)
        {
            // The key is the path without the Assets/AB prefix; "UI/icon.png" is looked up as-is
            // and then loaded as "Assets/AB/UI/icon.png". Null results from an unmapped name, an
            // unregistered bundle or an asset missing from the bundle.
            if (assetsMapDic.ContainsKey(spriteName))
            {
                string abName = assetsMapDic[spriteName];
                AssetBundle ab = GetAssetBundle(abName);
                if (ab != null)
                {
                    spriteName = string.Format("{0}/{1}", "Assets/AB", spriteName);
                    return ab.LoadAsset<Sprite>(spriteName);
                }
            }
            return null;        
        }

        /// <summary>
        /// 加载资源
        /// </summary>
        /// <param name="assetName"></param>
        /// <returns></returns>
        public Object LoadAsset(string assetName)
        {
            return LoadObjectByPersistentDataAB(assetName);
        }

        /// <summary>
        /// 通过预设加载：基于assetMap
        /// </summary>
        /// <param name="assetName"></param>
        /// <returns></returns>
        private Object LoadObjectByPersistentDataAB(string assetName)
        {
            // Same lookup as the sprite loader, returning the asset as a plain Object.
            if (assetsMapDic.ContainsKey(assetName))
            {
                string abName = assetsMapDic[assetName];
                AssetBundle ab = GetAssetBundle(abName);
                if (ab != null)
                {
                    assetName = string.Format("{0}/{1}", "Assets/AB", assetName);
                    return ab.LoadAsset(assetName);
                }
            }
            return null;
        }

        /// <summary>
        /// 异步加载Asset
        /// </summary>
        /// <param name="assetName"></param>
        /// <returns></returns>
        public IEnumerator LoadAssetAsync(string assetName,System.Action<Object> callback)
        {
            Debug.Log("未使用方法 c# LoadAssetAsync " + assetName);
            Debug.Log("c#    LoadAssetAsync " + assetName);
            // Without patching, assets come from Resources, which takes paths without extensions;
            // "UI/icon.png" becomes "UI/icon" after cutting at the last dot.
            if (!GameConfig.EnablePatch)
            {
                int lastIdx = assetName.LastIndexOf(".");
                if (lastIdx != -1)
                {
                    assetName = assetName.Substring(0, lastIdx);
                }
                ResourceRequest request = Resources.LoadAsync(assetName);
                yield return request;
                if (request != null)
                {
                    callback(request.asset);
                }
                else
                {
                    callback(null);
                }
            }
            else
            {
                // With patching, the same map lookup as the synchronous loaders is used; each miss
                // passes null, so the callback runs once on every path. The callback has no null
                // guard and must be supplied.
                if (assetsMapDic.ContainsKey(assetName))
                {
                    string abName = assetsMapDic[assetName];
                    AssetBundle ab = GetAssetBundle(abName);
                    if (ab != null)
                    {
                        assetName = string.Format("{0}/{1}", "Assets/AB", assetName);
                        AssetBundleRequest request = ab.LoadAssetAsync<Object>(assetName);                 
                        yield return request;
                        if (request != null)
                        {
                            callback(request.asset);
                        }
                        else
                        {
                            callback(null);
                        }
                    }
                    else
                    {
                        callback(null);
                    }
                }
                else
                {
                    callback(null);
                }
            }
        }

        /// <summary>
        /// 加载Sprite
        /// </summary>
        /// <param name="assetName"></param>
        /// <returns></returns>
        public Object[] LoadAssetWithSubAssets(string assetName)
        {
            return LoadSubObjectsByPersistentDataAB(assetName);
        }

        private Object[] LoadSubObjectsByPersistentDataAB(string assetName)
        {
            if (assetsMapDic.ContainsKey(assetName))
            {
                string abName = assetsMapDic[assetName];
                AssetBundle ab = GetAssetBundle(abName);
                if (ab != null)
                {
                    // Atlases are loaded by bare file name: "UI/Atlas/common.spriteatlas" loses
                    // its 12-character extension to give "UI/Atlas/common", then its folders to
                    // give "common", with no Assets/AB prefix.
                    if (assetName.EndsWith(".spriteatlas"))
                    {
                        assetName = assetName.Substring(0, assetName.Length - 12);
                        string[] temp = assetName.Split('/');
                        assetName = temp[temp.Length - 1];

                        Debug.Log("assetName sub: " + assetName);

                        SpriteAtlas atlas = ab.LoadAsset<SpriteAtlas>(assetName);
                        if (atlas != null)
                        {
                            // GetSprites fills the array with copies whose names end in "(Clone)";
                            // the loop strips that suffix so callers can match sprites by their
                            // original names.
                            Sprite[] sprites = new Sprite[atlas.spriteCount];
                            atlas.GetSprites(sprites);
                            foreach (var item in sprites)
                            {
                                if (item.name.EndsWith("(Clone)"))
                                {
                                    item.name = item.name.Replace("(Clone)", "");
                                }
                            }
                            return sprites;
                        }

                        // A missing atlas falls through to the null return below.
                        Debug.Log("atlas is null " + assetName);
                    }
                    else
                    {
                        assetName = string.Format("{0}/{1}", "Assets/AB", assetName);
                        // Non-atlas assets return the main asset together with its sub-assets,
                        // such as a texture followed by its sliced sprites.
                        return ab.LoadAssetWithSubAssets(assetName);
                    }

                }
                else {
                    Debug.LogError("assetBundle is null " + abName);
                }
            }
            else
            {
                Debug.Log("assetsMapDic not contains  assetName " + assetName);
            }

            return null;
        }

        /// <summary>
        /// 加载webrequest
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path"></param>
        /// <param name="IsAsync"></param>
        /// <param name="callback"></param>
        public void ResourcesLoading<T>(string path, bool IsAsync, System.Action<UnityWebRequest> callback) where T : Object
        {
            // The IsAsync flag only triggers a log message; loading always runs as a coroutine.
            if (!IsAsync)
            {
                Debug.Log("unityWebRequest没有同步加载");
            }
            StartCoroutine(UnityWebRequestLoad(string.Format("file://{0}", path), callback));
        }


        /// <summary>
        /// 卸载资源
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        public void ResourcesUnLoading<T>(T t) where T : Object
        {
            // Unloads the given asset from memory through Resources.
            Resources.UnloadAsset(t);
        }
        /// <summary>
        /// unityWebRequest加载协程
        /// </summary>
        /// <param name="url"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public static IEnumerator UnityWebRequestLoad(string url, System.Action<UnityWebRequest> callback)
        {
            // On failure the request is disposed here and null is passed on; on success the live
            // request is handed to the callback, which then owns it and must dispose it.
            UnityWebRequest www = UnityWebRequestTexture.GetTexture(url);
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
                www.Dispose();
                callback(null);
            }
            else
            {
                callback(www);
                yield return null;
            }
        }

        /// <summary>
        /// Turns a finished texture request into a sprite covering the whole texture with its pivot
        /// at the bottom-left corner, then disposes the request.
        /// </summary>
        private Sprite unityWebRequestcallback(object obj)
        {
            UnityWebRequest req = obj as UnityWebRequest;
            Texture2D texture = DownloadHandlerTexture.GetContent(req);
            Sprite sp = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            req.Dispose();
            return sp;
        }

    }
}
