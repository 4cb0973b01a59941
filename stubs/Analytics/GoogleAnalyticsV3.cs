// Stand-in for Google Analytics v3: LogEvent records the event in a list and prints it.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
	public static GoogleAnalyticsV3 instance;

	public static readonly List<EventHitBuilder> LoggedEvents = new List<EventHitBuilder>(); // stand-in only

	void Awake()
	{
		instance = this;
	}

	public void LogEvent(EventHitBuilder builder)
	{
		LoggedEvents.Add(builder);
		Console.WriteLine("Analytics event: " + builder);
	}

	internal static void ResetStandIn()
	{
		instance = null;
		LoggedEvents.Clear();
	}
}

public class EventHitBuilder
{
	public string Category { get; private set; } // stand-in only
	public string Action { get; private set; } // stand-in only
	public string Label { get; private set; } // stand-in only
	public long Value { get; private set; } // stand-in only

	public EventHitBuilder SetEventCategory(string eventCategory) { Category = eventCategory; return this; }
	public EventHitBuilder SetEventAction(string eventAction) { Action = eventAction; return this; }
	public EventHitBuilder SetEventLabel(string eventLabel) { Label = eventLabel; return this; }
	public EventHitBuilder SetEventValue(long eventValue) { Value = eventValue; return this; }

	public override string ToString() { return Category + "/" + Action + "/" + Label + "/" + Value; } // stand-in only
}
