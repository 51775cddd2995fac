// A platform's local and push notifications.
public interface INotification
{
    void ScheduleNotification(int id, string body, int time);
    void CancelAllLocalNotifications();
    void ClearLocalNotifications();
    bool CheckForToken();
    void RegisterForNotifications();
}
