/*
 * Keeps one LuaEnv on a persistent "_XLuaManager" object reached through Instance. Init must run
 * before SetCurVersion, SetPermissionVersion, CloseWeChatPay or SafeDoString, since each uses
 * luaEnv directly. StartHotfix requires the HotfixMain module; with restart it first disposes the
 * old env and builds a new one. CustomLoader resolves modules required from Lua inside the
 * LuaScripts bundle, which it gets from ResourceManager.
 */
using System;
using UnityEngine;
using XLua;

namespace MelmeLix
{
    /// <summary>
    /// Holds the game's LuaEnv. Scripts are read from the Lua scripts bundle, and the hotfix entry
    /// script runs first. A Lua error is logged and does not stop the caller.
    /// </summary>
    public class XLuaManager : MonoBehaviour
    {
        const string hotfixMainScriptName = "HotfixMain";

        private static XLuaManager _instance;

        public static XLuaManager Instance
        {
            get
            {
                return GameUtility.GetInstance<XLuaManager>(ref _instance, "_XLuaManager", true);
            }
        }

        /// <summary>
        /// Worked out once per instance: "Assets/AB/LuaScripts" maps to "luascripts.assetbundle".
        /// </summary>
        string luaAssetBundleName = AssetBundleUtility.AssetBundlePathToAssetBundleName(AssetBundleUtility.PackagePathToAssetsPath("LuaScripts"));
        LuaEnv luaEnv;

        public void Init()
        {
            // A second Init keeps the existing env and its state; Restart is the way to get a
            // fresh one.
            if (luaEnv == null)
            {
                luaEnv = new LuaEnv();
                luaEnv.AddLoader(CustomLoader);
            }
        }

        public LuaEnv GetLuaEnv()
        {
            return luaEnv;
        }

        public void StartHotfix(bool restart = false)
        {
            if (restart)
            {
                Restart();
            }
            // Lua's require runs a module once per env, so a second call without restart does not
            // run HotfixMain again.
            SafeDoString(string.Format("require '{0}'", hotfixMainScriptName));
        }

        public void Restart()
        {
            if (luaEnv != null)
            {
                // Disposing drops every Lua global, so values such as CUR_VERSION must be set
                // again after a restart.
                luaEnv.Dispose();
                luaEnv = null;
            }
            Init();
        }

        public void SetCurVersion(string version)
        {
            luaEnv.Global.Set("CUR_VERSION", version);
        }

        public void SetPermissionVersion(int version)
        {
            luaEnv.Global.Set("PERMISSION_VERSION", version);
        }

        public void CloseWeChatPay()
        {
            luaEnv.Global.Set("CLOSE_WECHAT_PAY", true);
        }

        public void SafeDoString(string scriptContent)
        {
            try
            {
                luaEnv.DoString(scriptContent);
            }
            catch (Exception e)
            {
                // Only the message is logged, and the caller goes on as if the script had run.
                Debug.LogError("xLua exception : " + e.Message);
            }
        }

        /// <summary>
        /// "a.b" is read from Assets/AB/LuaScripts/a/b.lua.bytes in the Lua scripts bundle.
        /// </summary>
        byte[] CustomLoader(ref string filepath)
        {
            // Returning null tells xLua that this loader has no such module.
            AssetBundle bundle = ResourceManager.Instance.GetAssetBundle(luaAssetBundleName);
            if (bundle == null)
            {
                return null;
            }
            // For example, "ui.main" becomes "Assets/AB/LuaScripts/ui/main.lua.bytes".
            string assetPath = AssetBundleUtility.PackagePathToAssetsPath("LuaScripts/" + filepath.Replace('.', '/') + ".lua.bytes");
            TextAsset script = bundle.LoadAsset<TextAsset>(assetPath);
            if (script == null)
            {
                return null;
            }
            // Replacing filepath with the asset path makes Lua name the chunk by that path, for
            // example in error messages.
            filepath = assetPath;
            return script.bytes;
        }
    }
}
