// Stand-in for Anti-Cheat Toolkit: detectors keep their callback; nothing is detected unless a test reports it.
using System;

namespace CodeStage.AntiCheat.Detectors
{
	public static class SpeedHackDetector
	{
		private static Action callback;

		public static void StartDetection(Action detectionCallback) { callback = detectionCallback; }

		public static void ReportDetection() { if (callback != null) callback(); } // stand-in only

		internal static void ResetStandIn() { callback = null; }
	}

	public static class WallHackDetector
	{
		private static Action callback;

		public static void StartDetection(Action detectionCallback) { callback = detectionCallback; }

		public static void ReportDetection() { if (callback != null) callback(); } // stand-in only

		internal static void ResetStandIn() { callback = null; }
	}

	public static class InjectionDetector
	{
		// Nothing is injected into this process, so the callback is never called.
		public static void StartDetection(Action detectionCallback) { }
	}
}
