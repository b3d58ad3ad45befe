// Stand-in for UnityEngine.Analytics.Analytics: a custom event is printed for the host instead of being sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Console.WriteLine("Analytics " + customEventName + " {" + string.Join(", ", eventData.Select(kv => kv.Key + ": " + kv.Value)) + "}");
            return AnalyticsResult.Ok;
        }
    }
}
