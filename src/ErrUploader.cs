/*
 * Sends error messages to a server, tagging each with the player id read from the Lua global
 * PLAYER_ID. A message identical to the one sent just before is skipped. GetInstance creates the
 * object on first use, and it is kept across scene loads; Awake needs the Lua environment to be
 * available already.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MelmeLix;
using XLua;

/// <summary>
/// 报告异常
/// </summary>
public class ErrUploader : MonoBehaviour
{
    public static ErrUploader Instance;
    public LuaEnv luaEnv;


    public string curErrMsg = "";
    string playerId;
    public string PlayerId
    {
        get
        {
            if (string.IsNullOrEmpty(playerId))
            {
                // Reads the Lua global again on each access until it holds a non-empty value, then
                // keeps that value.
                playerId = luaEnv.Global.Get<string>("PLAYER_ID");
            }

            return playerId;
        }
    }


    void Awake()
    {
        Instance = this;
        luaEnv = XLuaManager.Instance.GetLuaEnv();
        DontDestroyOnLoad(this);
    }



    public static ErrUploader GetInstance()
    {
        if (Instance == null)
        {
            // AddComponent runs Awake at once, which sets Instance before it is returned.
            var t = new GameObject();
            t.AddComponent<ErrUploader>();
            t.name = "ErrUploader";
        }
        return Instance;
    }

    //上传异常
    public void UploadErrMsg(string errMsg)
    {
        StartCoroutine(UploadErrMsgReal(errMsg));
    }



    IEnumerator UploadErrMsgReal(string errMsg)
    {
        if (string.IsNullOrEmpty(errMsg))
        {
            yield break;
        }

        errMsg = "[Player_ID = " + PlayerId + "]  " + errMsg;


        // Only the previous message is remembered, so the sequence A, A, B sends A then B, while
        // A, B, A sends all three.
        if (errMsg == curErrMsg)
        {
            yield break;
        }

        // The message is recorded before the request, so a repeat is dropped even if the first
        // upload failed.
        curErrMsg = errMsg;


        // The message is percent-escaped so that spaces and symbols survive as a query parameter.
        WWW www = new WWW("https://" + GameConfig.Uri + "/error?err=" + System.Uri.EscapeDataString(errMsg));

        yield return www;
        if (www.error == null)
        {
            print("upload err ok!");
        }
    }

}
