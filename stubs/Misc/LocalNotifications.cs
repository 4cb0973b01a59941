// Stand-in for the local notifications plug-in: SendNotification records the notification.
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotifications
{
	public class Notification // stand-in only
	{
		public int id;
		public long delay;
		public string title;
		public string message;
	}

	public static readonly List<Notification> Sent = new List<Notification>(); // stand-in only

	public static void SendNotification(int id, long delay, string title, string message, Color32 bgColor, bool sound, bool vibrate, bool lights, string bigIcon)
	{
		Sent.Add(new Notification { id = id, delay = delay, title = title, message = message });
	}

	internal static void ResetStandIn() { Sent.Clear(); }
}
