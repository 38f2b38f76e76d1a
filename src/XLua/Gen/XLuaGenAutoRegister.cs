using System.Runtime.CompilerServices;
using XLua.CSObjectWrap;

namespace XLua
{
    /// <summary>
    /// Hands the generated wraps' loaders to every LuaEnv the program creates; each runs when Lua
    /// first reaches its type.
    /// </summary>
    public static class XLuaGenAutoRegister
    {
        [ModuleInitializer]
        internal static void Register()
        {
            LuaEnv.AddIniter(Init);
        }

        static void Init(LuaEnv luaenv, ObjectTranslator translator)
        {
            translator.DelayWrapLoader(typeof(TouchEventCom), TouchEventComWrap.__Register);
            translator.DelayWrapLoader(typeof(DG.Tweening.Core.DOTweenSettings.SettingsLocation), DGTweeningCoreDOTweenSettingsSettingsLocationWrap.__Register);
            translator.DelayWrapLoader(typeof(DG.Tweening.Core.Enums.UpdateNotice), DGTweeningCoreEnumsUpdateNoticeWrap.__Register);
        }
    }
}
