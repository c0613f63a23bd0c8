/*
 * Schedules and cancels local notifications through NotificationManager. SetUpReturnNotifications
 * queues two reminders, at 10080 minutes (seven days) and 43200 minutes (thirty days).
 * Registration and badge reset have empty bodies.
 */
using System;
using UnityEngine;
using Assets.SimpleAndroidNotifications;

public class Notifications : MonoBehaviour {

	public static void RegisterForNotifications() {

	}

	public static void SetLocalNotification(string text, int minutes, bool withBadge=true) {
		// The same text is passed as both title and message, with a white bell icon.
		NotificationManager.SendWithAppIcon(TimeSpan.FromMinutes(minutes), text, text, Color.white,
			NotificationIcon.Bell);
	}

	public static void CancelAllNotifications() {
		NotificationManager.CancelAll();
	}

	private static void ResetAppBadgeIcon() {

	}

	public static void SetUpReturnNotifications() {
		SetLocalNotification("Come join the fight!", 10080, false);
		SetLocalNotification("The battle waits for you! Come join the fight!", 43200, false);
	}
}
