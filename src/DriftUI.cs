/*
 * Runs the drift HUD. ShowScore shows a score at normal size, ShowCoef and ReadyForCombo set the
 * multiplier and combo prompt, and AnimateScore clears both and starts Update's pop-and-shrink of
 * the score.
 */
using UnityEngine;

public class DriftUI : MonoBehaviour
{
	public UILabel driftScore;
	public UILabel driftCoef;
	public GameObject driftCombo;
	public Animation driftCoefAnimation;


	private float timer = 0;
	private bool animated = false;
	private bool combo_animated = false;

	
	// Update is called once per frame
	void Update ()
	{
		if (animated)
		{
			timer += Time.deltaTime;

			// For the first 0.1 s the scale grows as 3×timer+1 (0.05 gives 1.15). After that it
			// falls as 1.3 minus timer, and timer advances twice each frame.
			float s = 1.3f - timer;
			if (timer < 0.1f) s = timer * 3 + 1;
			else timer += Time.deltaTime;
			
			driftScore.transform.localScale = new Vector3(s, s, 1);

			// Past one second the timer restarts and the score text is emptied.
			if (timer > 1)
			{
				timer = 0;
				driftScore.text = string.Empty;
			}
		}
	}

	public void ShowScore(int score)
	{
		animated = false;
		driftScore.transform.localScale = Vector3.one;
		driftScore.text = "+" + score;
	}

	public void ReadyForCombo()
	{
		driftCombo.GetComponent<UILabel>().text = Localization.Get("DriftReadyCombo");
		driftCombo.SetActive(true);
	}

	public void ShowCoef(int coef)
	{
		driftCoef.text = 'x' + coef.ToString();
		driftCoefAnimation.Play();
		driftCombo.SetActive(false);

	}


	public void AnimateScore()
	{
		animated = true;
		timer = 0;
		driftCoef.text = string.Empty;
		driftCombo.SetActive(false);
	}
	
	
}
