/*
 * Registers speed, wall and injection cheat detectors when the component starts, and quits the
 * application after logging which one fired.
 */
using UnityEngine;
using CodeStage.AntiCheat.Detectors;

public class HackDetector: MonoBehaviour {
	// Use this for initialization
	void Start () {
		// Each detector gets its own callback, so the printed message names the kind of cheat
		// before quitting.
		SpeedHackDetector.StartDetection (onSpeedHackDetected);
		WallHackDetector.StartDetection (onWallHackDetected);
		InjectionDetector.StartDetection (onInjectionHackDetected);
	}
	
	void onSpeedHackDetected(){
		print ("SpeedHack");
		Application.Quit ();
	}
	
	void onWallHackDetected(){
		print ("WallHack");
		Application.Quit ();
	}
	
	void onInjectionHackDetected(){
		print ("InjectionHack");
		Application.Quit ();
	}


	
}
