/*
 * Grows from scale 0.1 to 1 by 1.8 s, hides itself after 2 s, and restarts on re-enable.
 */
using UnityEngine;

public class ScoreAnimation : MonoBehaviour {

	public UILabel label;


	float timer = 0;
	void Update () {
		timer += Time.deltaTime;
		float s = Mathf.Clamp01(0.1f + timer / 2);
		transform.localScale = new Vector3(s, s, 1);
		if (timer > 2) {
			timer = 0;
			gameObject.SetActive(false);
		}


	
	}

}
