/*
 * Sums the vars array once at Start into an obscured total, then re-sums it every frame and
 * reports a mismatch to SpeedhackDetector.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Audio;


public class GGDetector : MonoBehaviour
{
	public float[] vars;

	private ObscuredFloat sum;
	public float fixSum;

	// Use this for initialization
	void Start ()
	{
		for (int i = 0; i < vars.Length; ++i)
		{
			sum += vars [i];
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		ObscuredFloat sum2 = 0f;
		for (int i = 0; i < vars.Length; ++i)
		{
			sum2 += vars [i];
		}

		// Any change to vars after Start, or a total more than 0.000002 from fixSum, triggers
		// detection on each frame it persists.
		if (sum2 != sum || Mathf.Abs (sum2-fixSum)>0.000002f)
			SpeedhackDetector.instance.OnCheatDetection ();
	}
}
