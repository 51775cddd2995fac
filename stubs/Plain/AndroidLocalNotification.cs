// Stand-in for the AndroidLocalNotification plugin: the phone's local notifications; scheduled ones are logged and kept for inspection.
using System.Collections.Generic;

public static class AndroidLocalNotification
{
    public class Notification
    {
        public int id;
        public long delay;
        public string title;
        public string message;
    }

    public static readonly List<Notification> Scheduled = new List<Notification>();

    public static void SendNotification(int id, long delay, string title, string message)
    {
        Scheduled.RemoveAll(n => n.id == id);
        Scheduled.Add(new Notification { id = id, delay = delay, title = title, message = message });
        UnityEngine.Debug.Log("Local notification " + id + " in " + delay + " s: " + title + ": " + message);
    }

    public static void CancelAllNotifications() { Scheduled.Clear(); }
    public static void ClearAll() { }
}
