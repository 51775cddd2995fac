/*
 * Every public call ends in Send, which writes one log line with the hit type, category, action,
 * optional label and value, followed by all dimensions stored so far.
 */
using System.Collections.Generic;
using UnityEngine;

// Analytics. The analytics service is not part of the game: each event is written to the log.
public class GAWrapper
{
    public enum EventCategory
    {
        FTUE,
        Match,
        Versus,
        Coop,
        Deathmatch,
        Cards,
        Cash,
        Safes,
        Slots,
        City,
        Level,
        Achievements,
        Invite
    }

    public class CustomDimension
    {
        public int index;
        public string value;

        public CustomDimension(int index, string value)
        {
            this.index = index;
            this.value = value;
        }
    }

    /// <summary>
    /// Dimensions are keyed by index, so a later value for the same index replaces the earlier one.
    /// </summary>
    private readonly Dictionary<int, string> dimensions = new Dictionary<int, string>();

    public void LogEvent(EventCategory category, string action, string label = null, long value = 0)
    {
        Send("event", category.ToString(), action, label, value);
    }

    // An event with the seconds played since the start.
    public void LogEventTiming(EventCategory category, string action, string label = null, long value = 0)
    {
        Send("event", category.ToString(), action, label, value);
        // The timing line carries realtime seconds since startup, cut to whole seconds. The passed
        // value goes only with the event line.
        Send("timing", category.ToString(), action, label, (long)Time.realtimeSinceStartup);
    }

    public void LogTiming(string category, long interval, string variable, string label = null)
    {
        Send("timing", category, variable, label, interval);
    }

    // Dimensions are sent along with every later event.
    public void LogCustomDimensions(List<CustomDimension> dims)
    {
        foreach (CustomDimension d in dims)
        {
            dimensions[d.index] = d.value;
        }
    }

    private void Send(string hit, string category, string action, string label, long value)
    {
        string dims = string.Empty;
        foreach (KeyValuePair<int, string> d in dimensions)
        {
            // Example: stored dimensions {1: "a", 3: "b"} append " cd1=a cd3=b" after the value.
            dims += " cd" + d.Key + "=" + d.Value;
        }
        Debug.Log("GA " + hit + ": " + category + " / " + action + (label != null ? " / " + label : string.Empty) + " = " + value + dims);
    }
}
