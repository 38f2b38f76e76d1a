/*
 * Extends the web view so handlers added to its events can later be removed all at once. Every
 * Add...Listener method adds the handler to the base event and records it in a per-event list. The
 * matching RemoveAll... method walks that list, removes exactly those handlers and then clears the
 * list. Handlers attached to the events directly, not through these methods, stay in place. Two
 * helpers read a message argument by key and make a random identifier.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using UnityEngine.Events;
using XLua;

[CSharpCallLua]
public class CustomUniWebView : UniWebView
{
    /// <summary>
    /// Records the handlers added through AddPageStartedListener so they can be removed later; each
    /// event below has its own list for the same purpose.
    /// </summary>
    List<PageStartedDelegate> pageStartedList = new List<PageStartedDelegate>();

    public void AddPageStartedListener(PageStartedDelegate action)
    {


        // Adding the same handler twice subscribes it twice and records it twice, so
        // RemoveAllStartedListener still removes both.
        OnPageStarted += action;
        pageStartedList.Add(action);
    }


    public void RemoveAllStartedListener()
    {
        // Each -= removes one subscription of that handler, matching one recorded add.
        foreach (var item in pageStartedList)
        {
            OnPageStarted -= item;

        }

        pageStartedList.Clear();
    }


    List<PageFinishedDelegate> pageFinishedList = new List<PageFinishedDelegate>();

    public void AddPageFinishedListener(PageFinishedDelegate action)
    {


        OnPageFinished += action;
        pageFinishedList.Add(action);
    }


    public void RemoveAllPageFinishedListener()
    {
        foreach (var item in pageFinishedList)
        {
            OnPageFinished -= item;

        }

        pageFinishedList.Clear();
    }


    List<PageErrorReceivedDelegate> pageErrReceivedList = new List<PageErrorReceivedDelegate>();

    public void AddPageErrReceivedListener(PageErrorReceivedDelegate action)
    {


        OnPageErrorReceived += action;
        pageErrReceivedList.Add(action);
    }


    public void RemoveAllPageErrReceivedListener()
    {
        foreach (var item in pageErrReceivedList)
        {
            OnPageErrorReceived -= item;

        }

        pageErrReceivedList.Clear();
    }

    List<MessageReceivedDelegate> messageReceivedList = new List<MessageReceivedDelegate>();

    public void AddMessageReceivedListener(MessageReceivedDelegate action)
    {


        OnMessageReceived += action;
        messageReceivedList.Add(action);
    }


    public void RemoveAllMessageReceivedListener()
    {
        foreach (var item in messageReceivedList)
        {
            OnMessageReceived -= item;

        }

        messageReceivedList.Clear();
    }


    List<ShouldCloseDelegate> shouldCloseList = new List<ShouldCloseDelegate>();

    public void AddShouldCloseListener(ShouldCloseDelegate action)
    {


        OnShouldClose += action;
        shouldCloseList.Add(action);
    }


    public void RemoveAllShouldCloseListener()
    {
        foreach (var item in shouldCloseList)
        {
            OnShouldClose -= item;

        }

        shouldCloseList.Clear();
    }


    List<KeyCodeReceivedDelegate> keyCodeReceivedList = new List<KeyCodeReceivedDelegate>();

    public void AddKeyCodeReceivedListener(KeyCodeReceivedDelegate action)
    {


        OnKeyCodeReceived += action;
        keyCodeReceivedList.Add(action);
    }


    public void RemoveAllKeyCodeReceivedListener()
    {
        foreach (var item in keyCodeReceivedList)
        {
            OnKeyCodeReceived -= item;

        }

        keyCodeReceivedList.Clear();
    }


    List<OrientationChangedDelegate> orientationChangedList = new List<OrientationChangedDelegate>();

    public void AddOrientationChangedListener(OrientationChangedDelegate action)
    {


        OnOrientationChanged += action;
        orientationChangedList.Add(action);
    }


    public void RemoveAllOrientationChangedListener()
    {
        foreach (var item in orientationChangedList)
        {
            OnOrientationChanged -= item;

        }

        orientationChangedList.Clear();
    }

    /// <summary>
    /// Reads the named argument of a message sent from the page.
    /// </summary>
    public string GetValueByKey(UniWebViewMessage message, string key)
    {
        return message.Args[key];
    }

    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens.
    /// </summary>
    public string GenUUID()
    {
        return Guid.NewGuid().ToString("N");
    }

}
