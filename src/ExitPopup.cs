/*
 * Exit saves the player state and schedules notifications before quitting, so both run while the
 * app is still alive.
 */
using UnityEngine;

public class ExitPopup : MonoBehaviour
{
    public void OnExit()
    {
        Singleton<GameContext>.Instance.Player.SaveState();
        Singleton<NotificationCenter>.Instance.ScheduleNotifications();
        Application.Quit();
    }
}
