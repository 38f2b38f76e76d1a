using RealStatePtr = System.IntPtr;

namespace XLua
{
    /// <summary>
    /// Pushers for the enums that the wraps hand to Lua. A value always maps to the same userdata,
    /// so it compares equal to the one on its class table.
    /// </summary>
    public static class WrapPusher
    {
        public static void PushDGTweeningCoreDOTweenSettingsSettingsLocation(this ObjectTranslator translator, RealStatePtr L, DG.Tweening.Core.DOTweenSettings.SettingsLocation val)
        {
            translator.Push(L, val);
        }

        public static void PushDGTweeningCoreEnumsUpdateNotice(this ObjectTranslator translator, RealStatePtr L, DG.Tweening.Core.Enums.UpdateNotice val)
        {
            translator.Push(L, val);
        }
    }
}
