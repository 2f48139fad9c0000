/*
 * Static wrappers that pass custom events straight to Unity Analytics.
 */
using System.Collections.Generic;
using UnityEngine.Analytics;

public class MyAnalytics
{
    public static void CustomEvent(string customEventName)
    {
        Analytics.CustomEvent(customEventName);
    }

    public static void CustomEvent(string customEventName, int count)
    {
        // A count is sent as a one-entry dictionary under the key count.
        CustomEvent(customEventName, new Dictionary<string, object>() { { "count", count } });
    }

    public static void CustomEvent(string customEventName, Dictionary<string, object> eventData)
    {
        Analytics.CustomEvent(customEventName, eventData);
    }
}
