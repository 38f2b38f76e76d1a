// Stand-in for the UniWebView web view plug-in. No page is shown: Load reports a page's start and
// its end (or its error), or a "uniwebview://" message, through the same events the plug-in raises.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate void PageStartedDelegate(UniWebView webView, string url);
    public delegate void PageFinishedDelegate(UniWebView webView, int statusCode, string url);
    public delegate void PageErrorReceivedDelegate(UniWebView webView, int errorCode, string errorMessage);
    public delegate void MessageReceivedDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate bool ShouldCloseDelegate(UniWebView webView);
    public delegate void KeyCodeReceivedDelegate(UniWebView webView, int keyCode);
    public delegate void OrientationChangedDelegate(UniWebView webView, ScreenOrientation orientation);

    public event PageStartedDelegate OnPageStarted;
    public event PageFinishedDelegate OnPageFinished;
    public event PageErrorReceivedDelegate OnPageErrorReceived;
    public event MessageReceivedDelegate OnMessageReceived;
    public event ShouldCloseDelegate OnShouldClose;
    public event KeyCodeReceivedDelegate OnKeyCodeReceived;
    public event OrientationChangedDelegate OnOrientationChanged;

    /// <summary>
    /// Loads a page: a "uniwebview://" URL is a message to the game; a file:// page finishes when
    /// the file is there and reports an error when it is not.
    /// </summary>
    public void Load(string url)
    {
        if (url.StartsWith("uniwebview://"))
        {
            OnMessageReceived?.Invoke(this, new UniWebViewMessage(url));
            return;
        }
        OnPageStarted?.Invoke(this, url);
        if (url.StartsWith("file://") && File.Exists(url.Substring("file://".Length)))
        {
            OnPageFinished?.Invoke(this, 200, url);
        }
        else
        {
            OnPageErrorReceived?.Invoke(this, -1, "Cannot load " + url);
        }
    }

    /// <summary>
    /// A key pressed in the view; the back key (4) asks whether the view may close.
    /// </summary>
    public bool PressKey(int keyCode)
    {
        OnKeyCodeReceived?.Invoke(this, keyCode);
        return keyCode == 4 && OnShouldClose != null && OnShouldClose(this);
    }

    public void SetOrientation(ScreenOrientation orientation)
    {
        OnOrientationChanged?.Invoke(this, orientation);
    }
}

/// <summary>
/// A "uniwebview://action?key=value" message sent from a page; Args holds its query.
/// </summary>
public class UniWebViewMessage
{
    public UniWebViewMessage(string rawMessage)
    {
        Args = new Dictionary<string, string>();
        int query = rawMessage.IndexOf('?');
        if (query >= 0)
        {
            foreach (string pair in rawMessage.Substring(query + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=', 2);
                Args[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
            }
        }
    }

    public Dictionary<string, string> Args { get; private set; }
}
