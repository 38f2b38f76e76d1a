/*
 * Exposes the SettingsLocation enum to Lua through xLua. __Register builds an instance table with
 * no members and a class table that holds the three named values plus __CastFrom. Lua code calls
 * __CastFrom to turn a number or a member name into the enum value. Both methods look up the
 * ObjectTranslator bound to the given Lua state and push their results through it.
 */
using System;
using XLua.LuaDLL;
using LuaAPI = XLua.LuaDLL.Lua;
using RealStatePtr = System.IntPtr;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;


namespace XLua.CSObjectWrap
{
    public class DGTweeningCoreDOTweenSettingsSettingsLocationWrap
    {
        /// <summary>
        /// Builds the Lua-side type for one Lua state. Each Begin call is paired with its End call,
        /// and the class entries are added between BeginClassRegister and EndClassRegister.
        /// </summary>
        public static void __Register(RealStatePtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			Utils.BeginObjectRegister(typeof(DG.Tweening.Core.DOTweenSettings.SettingsLocation), L, translator, 0, 0, 0, 0, -1);
			
			
			Utils.EndObjectRegister(typeof(DG.Tweening.Core.DOTweenSettings.SettingsLocation), L, translator, null, null,
			    null, null, null);

		    // The 4 matches the entries added below: three enum constants plus __CastFrom.
		    Utils.BeginClassRegister(typeof(DG.Tweening.Core.DOTweenSettings.SettingsLocation), L, null, 4, 0, 0);
			Utils.RegisterObject(L, translator, Utils.CLS_IDX, "AssetsDirectory", DG.Tweening.Core.DOTweenSettings.SettingsLocation.AssetsDirectory);
			Utils.RegisterObject(L, translator, Utils.CLS_IDX, "DOTweenDirectory", DG.Tweening.Core.DOTweenSettings.SettingsLocation.DOTweenDirectory);
			Utils.RegisterObject(L, translator, Utils.CLS_IDX, "DemigiantDirectory", DG.Tweening.Core.DOTweenSettings.SettingsLocation.DemigiantDirectory);			
			
			Utils.RegisterFunc(L, Utils.CLS_IDX, "__CastFrom", __CastFrom);
			Utils.EndClassRegister(typeof(DG.Tweening.Core.DOTweenSettings.SettingsLocation), L, translator);
        }
        
        /// <summary>
        /// The attribute marks the method as a native Lua callback, which AOT platforms need before
        /// a managed method can be handed to native code.
        /// </summary>
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static int __CastFrom(RealStatePtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            LuaTypes lua_type = LuaAPI.lua_type(L, 1);

            // Numbers are cast straight to the enum with no check against the named members, so an
            // integer such as 7 yields a SettingsLocation value that none of the three names
            // matches.
            if (lua_type == LuaTypes.LUA_TNUMBER)
            {
                translator.PushDGTweeningCoreDOTweenSettingsSettingsLocation(L, (DG.Tweening.Core.DOTweenSettings.SettingsLocation)LuaAPI.xlua_tointeger(L, 1));
            }
            else if(lua_type == LuaTypes.LUA_TSTRING)
            {
                // The first argument is compared against each member name in turn, and a string
                // that matches none of them falls through to the error branch.
                if(LuaAPI.xlua_is_eq_str(L, 1, "AssetsDirectory")) {
                    translator.PushDGTweeningCoreDOTweenSettingsSettingsLocation(L, DG.Tweening.Core.DOTweenSettings.SettingsLocation.AssetsDirectory);
                }
                else if(LuaAPI.xlua_is_eq_str(L, 1, "DOTweenDirectory")) {
                    translator.PushDGTweeningCoreDOTweenSettingsSettingsLocation(L, DG.Tweening.Core.DOTweenSettings.SettingsLocation.DOTweenDirectory);
                }
                else if(LuaAPI.xlua_is_eq_str(L, 1, "DemigiantDirectory")) {
                    translator.PushDGTweeningCoreDOTweenSettingsSettingsLocation(L, DG.Tweening.Core.DOTweenSettings.SettingsLocation.DemigiantDirectory);
                }
                else
                {
                    return LuaAPI.luaL_error(L, "invalid string for DG.Tweening.Core.DOTweenSettings.SettingsLocation!");
                }
            }
            else
            {
                // Tables, booleans, nil and userdata all end up here, including a SettingsLocation
                // value that is already userdata, since only numbers and strings are accepted.
                return LuaAPI.luaL_error(L, "invalid lua type for DG.Tweening.Core.DOTweenSettings.SettingsLocation! Expect number or string, got + " + lua_type);
            }

            // Returns one value to Lua: the enum pushed by whichever branch matched.
            return 1;
        }        
		
		
    }
}
