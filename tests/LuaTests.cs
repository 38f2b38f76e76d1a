/*
 * Runs the game's Lua layer through the xLua replacement. InitLua registers the Lua scripts bundle
 * from streaming assets with ResourceManager before XLuaManager.Init, and the tests then drive Lua
 * with DoString and compare the values it returns. They cover the hotfix entry and the values
 * handed to Lua, enum wraps and their cast errors, a touch component whose listeners are Lua
 * functions, and an error uploader that posts to the patch server and logs to the console.
 */
using System;
using System.IO;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Core.Enums;
using MelmeLix;
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;
using Xunit;

public class LuaTests : EngineTest
{
    LuaEnv InitLua()
    {
        // The bundle must be added before Init; the first test shows that once bundles are
        // cleared, the hotfix module can no longer be found.
        ResourceManager.Instance.AddAssetBundle(AssetBundle.LoadFromFile(AssetBundleUtility.GetStreamingAssetsDataPath("luascripts.assetbundle")));
        XLuaManager.Instance.Init();
        return XLuaManager.Instance.GetLuaEnv();
    }

    [Fact]
    public void XLuaManagerRunsTheHotfixEntryAndHandsValuesToLua()
    {
        InitLua();
        XLuaManager.Instance.StartHotfix(false);
        XLuaManager.Instance.SetCurVersion("1.2.3");
        XLuaManager.Instance.SetPermissionVersion(7);
        XLuaManager.Instance.CloseWeChatPay();
        object[] seen = XLuaManager.Instance.GetLuaEnv().DoString("return HOTFIX_MAIN, CUR_VERSION, PERMISSION_VERSION, CLOSE_WECHAT_PAY");
        // The 7 arrives in Lua as an integer and comes back as a long, hence 7L.
        Assert.Equal(new object[] { "1.0.0", "1.2.3", 7L, true }, seen);

        XLuaManager.Instance.Restart();
        // After Restart the earlier globals are gone, yet enum wraps are still reachable from the
        // fresh environment.
        object[] fresh = XLuaManager.Instance.GetLuaEnv().DoString("return CUR_VERSION, CS.DG.Tweening.Core.Enums.UpdateNotice.None");
        Assert.Equal(new object[] { null, UpdateNotice.None }, fresh);

        string errors = "";
        // Only error-level messages are kept, and the handler is cleared again right after the
        // call.
        Application.logMessageReceived = (text, trace, type) => errors += type == LogType.Error ? text : "";
        ResourceManager.Instance.ClearAllAssetBundle();
        XLuaManager.Instance.StartHotfix(true);
        Application.logMessageReceived = null;
        Assert.Contains("module 'HotfixMain' not found", errors);
    }

    /// <summary>
    /// Both enum wraps: values by name, __CastFrom by number and name, and its two errors.
    /// </summary>
    [Theory]
    [InlineData("DG.Tweening.Core.Enums.UpdateNotice", "RewindStep", 0, "None", UpdateNotice.RewindStep, UpdateNotice.None)]
    [InlineData("DG.Tweening.Core.DOTweenSettings.SettingsLocation", "DemigiantDirectory", 1, "AssetsDirectory",
        DOTweenSettings.SettingsLocation.DemigiantDirectory, DOTweenSettings.SettingsLocation.DOTweenDirectory)]
    public void EnumWrapsReadAndCastFromLua(string type, string name, int number, string other, object named, object numbered)
    {
        // Doubled braces come out of string.Format as {}, so the second pcall casts from an empty
        // Lua table.
        object[] results = InitLua().DoString(string.Format(@"
            local E = CS.{0}
            local badName, nameError = pcall(E.__CastFrom, 'Nope')
            local badType, typeError = pcall(E.__CastFrom, {{}})
            return E.{1}, E.__CastFrom({2}), E.__CastFrom('{3}') == E.{3}, badName, nameError, badType, typeError", type, name, number, other));
        Assert.Equal(new object[] { named, numbered, true, false, "invalid string for " + type + "!", false,
            "invalid lua type for " + type + "! Expect number or string, got + LUA_TTABLE" }, results);
    }

    [Fact]
    public void TouchEventComForwardsEventsToLuaListeners()
    {
        LuaEnv lua = InitLua();
        TouchEventCom com = (TouchEventCom)lua.DoString(@"
            heard = ''
            com = CS.TouchEventCom()
            for _, name in ipairs({'DragBegin', 'Drag', 'DragEnd', 'Click', 'ClickBegin', 'ClickEnd',
                    'PointerDown', 'PointerUp', 'PointerEnter', 'PointerExit'}) do
                com['Add' .. name .. 'Listener'](com, function(e) heard = heard .. name .. ' '; event = e end)
            end
            return com")[0];
        PointerEventData data = new PointerEventData();
        // Each Lua listener stores the event it gets in a global, so the PointerEventData can be
        // checked to come back as the very same object.
        com.OnPointerDown(data);
        object[] results = lua.DoString(@"
            local first, received = heard, event
            for _, name in ipairs({'OnBeginDrag', 'OnDrag', 'OnEndDrag', 'OnPointerClick', 'OnPointerUp', 'OnPointerEnter', 'OnPointerExit'}) do
                heard = ''
                com[name](com, event)
                first = first .. '/ ' .. heard
            end
            local okSelf, selfError = pcall(com.OnDrag, 5, event)
            local okArgument, argumentError = pcall(com.OnDrag, com, 'x')
            return first, received, okSelf, selfError, okArgument, argumentError");
        // OnPointerDown fires both PointerDown and ClickBegin, and OnPointerUp fires both
        // PointerUp and ClickEnd; each other handler fires a single listener.
        Assert.Equal("PointerDown ClickBegin / DragBegin / Drag / DragEnd / Click / PointerUp ClickEnd / PointerEnter / PointerExit ", results[0]);
        Assert.Same(data, results[1]);
        Assert.Equal(new object[] { false, false }, new[] { results[2], results[4] });
        // A number passed as self gives a NullReferenceException, and a string passed as the event
        // gives an InvalidCastException. Each is returned to pcall as a message with the "c#
        // exception:" prefix.
        Assert.StartsWith("c# exception:System.NullReferenceException", (string)results[3]);
        Assert.StartsWith("c# exception:System.InvalidCastException", (string)results[5]);
    }

    [Fact]
    public void ErrUploaderSendsTaggedErrorsOnceEach()
    {
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        // Console output is captured to read the upload messages, and the finally block restores
        // it even if an assert fails.
        Console.SetOut(output);
        try
        {
            StartServer();
            InitLua().DoString("PLAYER_ID = 'p1'");
            ErrUploader uploader = ErrUploader.GetInstance();
            uploader.UploadErrMsg("bad & worse");
            Assert.True(Engine.RunFrames(() => output.ToString().Contains("upload err ok!")));
            uploader.UploadErrMsg("");
            uploader.UploadErrMsg("bad & worse");
            uploader.UploadErrMsg("other");
            // The empty message and the repeat of "bad & worse" are expected to produce no report,
            // so seeing "other" shows the uploader moved past them.
            Assert.True(Engine.RunFrames(() => output.ToString().Contains("]  other")));
        }
        finally
        {
            Console.SetOut(console);
        }
        string[] reports = output.ToString().Split('\n').Where(l => l.StartsWith("Error report:")).ToArray();
        // The player ID in each report comes from the Lua global PLAYER_ID set earlier.
        Assert.Equal(new[] { "Error report: [Player_ID = p1]  bad & worse", "Error report: [Player_ID = p1]  other" }, reports);
    }
}
