// Stand-in for EasyFader: nothing is drawn; FadeIn calls its callback once the given seconds of game time have passed.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class EasyFader
{
	private static readonly List<KeyValuePair<float, Action>> pending = new List<KeyValuePair<float, Action>>();

	public static void FadeOut(Color color, float seconds) { }

	public static void FadeIn(Color color, float seconds, Action callback)
	{
		pending.Add(new KeyValuePair<float, Action>(Time.time + seconds, callback));
	}

	internal static void StepStandIn()
	{
		// A small tolerance absorbs float rounding of summed frame times.
		List<KeyValuePair<float, Action>> due = pending.FindAll(p => Time.time + 0.0001f >= p.Key);
		pending.RemoveAll(p => due.Contains(p));
		foreach (KeyValuePair<float, Action> p in due)
			if (p.Value != null) p.Value();
	}

	internal static void ResetStandIn() { pending.Clear(); }
}
