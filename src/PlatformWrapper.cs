using UnityEngine;

/// <summary>
/// Calls into the platform SDKs. The analytics SDK has no host here, so this stands in for it:
/// each event is written to the log.
/// </summary>
public static class PlatformWrapper
{
    public static void StaticUmengOnEvent(string eventId, string label)
    {
        Debug.Log(string.Format("[Umeng] {0} : {1}", eventId, label));
    }
}
