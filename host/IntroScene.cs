using System;
using UnityEngine;

// The Intro scene: the Intro object with the UI it references, sign-in, the anti-cheat detectors and analytics.
public static class IntroScene
{
	public static Intro Build()
	{
		return null;
	}
}
