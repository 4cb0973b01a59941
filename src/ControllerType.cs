/*
 * Activates only the control button set whose index matches the saved "upravlenie" preference,
 * defaulting to 1, and deactivates all the others.
 */
using UnityEngine;

public class ControllerType : MonoBehaviour {
	void Start () {
		int upravlenie = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("upravlenie", 1);
		for(int j = 0; j < UIObject.instance.btns.Length; j++){
			if(j == upravlenie)
				UIObject.instance.btns[j].SetActive (true);
			else
				UIObject.instance.btns[j].SetActive (false);
		}
	}
}
