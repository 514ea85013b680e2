// Stand-in for the AppsFlyer Unity SDK (global static class AppsFlyer), an analytics service that is not rebuilt
// here: a plain stand-in that records each event (name and values) in AppsFlyerStandIn.Events and logs it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Records of the AppsFlyer stand-in for tests. Cleared when EngineHost.Reset raises Resetting.
/// </summary>
public static class AppsFlyerStandIn
{
    /// <summary>An event passed to AppsFlyer.trackRichEvent.</summary>
    public class Event
    {
        public string name;
        public Dictionary<string, string> values;

        public override string ToString()
        {
            return name + " {" + string.Join(", ", values.Select(kv => kv.Key + "=" + kv.Value)) + "}";
        }
    }

    /// <summary>Every event tracked, in order (values copied at the time of the call).</summary>
    public static readonly List<Event> Events = new List<Event>();

    static AppsFlyerStandIn()
    {
        EngineHost.Resetting += () =>
        {
            Events.Clear();
        };
    }
}

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key)
    {
    }

    public static void init(string key)
    {
        Debug.Log("[AppsFlyer stand-in] initialized");
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        AppsFlyerStandIn.Event e = new AppsFlyerStandIn.Event
        {
            name = eventName,
            values = eventValues != null ? new Dictionary<string, string>(eventValues) : new Dictionary<string, string>()
        };
        AppsFlyerStandIn.Events.Add(e);
        Debug.Log("[AppsFlyer stand-in] event " + e);
    }
}
