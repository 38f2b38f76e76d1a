/*
 * Registers the UpdateNotice enum with an xLua state, so Lua scripts can read its None and
 * RewindStep values as class fields and turn numbers or names into it through __CastFrom.
 * Registration fills an empty instance table and a class table. Conversion fetches the state's
 * ObjectTranslator and pushes the result back onto the Lua stack.
 */
using System;
using XLua.LuaDLL;
using LuaAPI = XLua.LuaDLL.Lua;
using RealStatePtr = System.IntPtr;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;


namespace XLua.CSObjectWrap
{
    public class DGTweeningCoreEnumsUpdateNoticeWrap
    {
        public static void __Register(RealStatePtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			Utils.BeginObjectRegister(typeof(DG.Tweening.Core.Enums.UpdateNotice), L, translator, 0, 0, 0, 0, -1);
			
			
			Utils.EndObjectRegister(typeof(DG.Tweening.Core.Enums.UpdateNotice), L, translator, null, null,
			    null, null, null);

		    // The 3 counts the two constants and __CastFrom registered next.
		    Utils.BeginClassRegister(typeof(DG.Tweening.Core.Enums.UpdateNotice), L, null, 3, 0, 0);
			Utils.RegisterObject(L, translator, Utils.CLS_IDX, "None", DG.Tweening.Core.Enums.UpdateNotice.None);
			Utils.RegisterObject(L, translator, Utils.CLS_IDX, "RewindStep", DG.Tweening.Core.Enums.UpdateNotice.RewindStep);			
			
			Utils.RegisterFunc(L, Utils.CLS_IDX, "__CastFrom", __CastFrom);
			Utils.EndClassRegister(typeof(DG.Tweening.Core.Enums.UpdateNotice), L, translator);
        }
        
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static int __CastFrom(RealStatePtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            LuaTypes lua_type = LuaAPI.lua_type(L, 1);

            // An integer is cast without validation; for example, 5 becomes an UpdateNotice with
            // no named member.
            if (lua_type == LuaTypes.LUA_TNUMBER)
            {
                translator.PushDGTweeningCoreEnumsUpdateNotice(L, (DG.Tweening.Core.Enums.UpdateNotice)LuaAPI.xlua_tointeger(L, 1));
            }
            else if(lua_type == LuaTypes.LUA_TSTRING)
            {
                // Only the two registered names are accepted; any other string raises a Lua error
                // instead of pushing a value.
                if(LuaAPI.xlua_is_eq_str(L, 1, "None")) {
                    translator.PushDGTweeningCoreEnumsUpdateNotice(L, DG.Tweening.Core.Enums.UpdateNotice.None);
                }
                else if(LuaAPI.xlua_is_eq_str(L, 1, "RewindStep")) {
                    translator.PushDGTweeningCoreEnumsUpdateNotice(L, DG.Tweening.Core.Enums.UpdateNotice.RewindStep);
                }
                else
                {
                    return LuaAPI.luaL_error(L, "invalid string for DG.Tweening.Core.Enums.UpdateNotice!");
                }
            }
            else
            {
                return LuaAPI.luaL_error(L, "invalid lua type for DG.Tweening.Core.Enums.UpdateNotice! Expect number or string, got + " + lua_type);
            }

            // This line is reached only after a successful push, so Lua receives exactly one
            // result.
            return 1;
        }        
		
		
    }
}
