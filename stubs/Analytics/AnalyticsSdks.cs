// Stand-ins for the analytics SDKs the game reports to (GameAnalytics, AppsFlyer, Unity Analytics): each prints the event.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void NewDesignEvent(string eventName)
        {
            Debug.Log("GameAnalytics design event: " + eventName);
        }
    }
}

public static class AppsFlyer
{
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Debug.Log("AppsFlyer rich event: " + eventName + " " + string.Join(", ", eventValues.Select(p => p.Key + "=" + p.Value)));
    }

    public static void trackEvent(string eventName, string eventValue)
    {
        Debug.Log("AppsFlyer event: " + eventName + " " + eventValue);
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log("Unity Analytics event: " + customEventName + " " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value)));
            // Always Ok here, while Unity's CustomEvent can also report failures such as an
            // uninitialized or disabled service.
            return AnalyticsResult.Ok;
        }
    }
}
