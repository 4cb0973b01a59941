using System;
using UnityEngine;

// The Intro scene: the Intro object with the UI it references, sign-in, the anti-cheat detectors and analytics.
// SocialLogin and SpeedhackDetector keep their objects across scenes themselves; analytics is kept as the plug-in
// keeps itself (the later scenes log through GoogleAnalyticsV3.instance and build none). GGDetector and HackDetector
// sit on the detector object, so they watch the whole session.
public static class IntroScene
{
	// The canary values a memory editor would find and change, and their sum as set in the inspector.
	public static readonly float[] CanaryValues = { 0.5f, 0.25f, 1.75f, 2.125f };
	public const float CanarySum = 4.625f;

	public static Intro Build()
	{
		var analytics = new GameObject("GAv3").AddComponent<GoogleAnalyticsV3>();
		UnityEngine.Object.DontDestroyOnLoad(analytics.gameObject);
		new GameObject("SocialLogin").AddComponent<SocialLogin>();

		var detectors = new GameObject("AntiCheat");
		detectors.AddComponent<HackDetector>();
		detectors.AddComponent<SpeedhackDetector>();
		var gg = detectors.AddComponent<GGDetector>();
		gg.vars = (float[])CanaryValues.Clone();
		gg.fixSum = CanarySum;

		var root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		var go = new GameObject("Intro");
		go.SetActive(false);
		go.transform.SetParent(root.transform, false);
		var intro = go.AddComponent<Intro>();
		intro.googleAnalytics = analytics;
		Wire.Fill(intro, go.transform);
		intro.progressBar.value = 0;
		intro.question.AddComponent<UILabel>();
		intro.accountNotFound.AddComponent<UILabel>();
		intro.skipButtonText.transform.SetParent(intro.skipButton.transform, false);
		Wire.Button(intro.skipButton, intro, "SkipGoogle");
		Wire.Button(Prefabs.Child(intro.question, "Yes"), intro, "GoogleYes");
		Wire.Button(Prefabs.Child(intro.question, "No"), intro, "GoogleNo");
		Wire.Button(Prefabs.Child(intro.accountAlreadyClaimed, "Skip"), intro, "SkipLink");
		Wire.Button(Prefabs.Child(intro.cheat, "Exit"), intro, "Exit");
		go.SetActive(true);
		return intro;
	}
}
