// Stand-in for Assets.SimpleAndroidNotifications: scheduled notifications are kept in a list and printed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
	public enum NotificationIcon
	{
		Bell
	}

	public static class NotificationManager
	{
		public class Scheduled
		{
			public int id;
			public TimeSpan delay;
			public string title;
			public string message;
		}

		public static readonly List<Scheduled> Pending = new List<Scheduled>();
		private static int nextId = 1;

		/// <summary>
		/// Ignores both icon arguments; nothing is shown, and the notification is only kept in
		/// Pending and logged.
		/// </summary>
		public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon = NotificationIcon.Bell)
		{
			Scheduled n = new Scheduled { id = nextId++, delay = delay, title = title, message = message };
			Pending.Add(n);
			Debug.Log("Notification #" + n.id + " in " + delay + ": " + title + " / " + message);
			return n.id;
		}

		public static void CancelAll()
		{
			Pending.Clear();
			Debug.Log("Notifications: all cancelled");
		}
	}
}
