/*
 * Routes each message, uppercased, to the child notification display used longest ago, and plays
 * the Message sound.
 */
using UnityEngine;

public class NotificationLog : Singleton<NotificationLog> {

	NotificationDisplay[] notifications;

	void Awake () {
        notifications = GetComponentsInChildren<NotificationDisplay>();
	}

	public void DisplayMessage(string msg) {
        NotificationDisplay selected = null;
        foreach(var notification in notifications) {
            // The strict comparison keeps the first display on ties. At least one child display is
            // required, or selected stays null.
            if (selected == null || notification.LastNotificationTime < selected.LastNotificationTime) {
                selected = notification;
            }
        }
        selected.Set(msg.ToUpper());

		DarkTonic.MasterAudio.MasterAudio.PlaySound("Message");
    }
}
