using UnityEngine;

public class CarBox : MonoBehaviour {

	public GameObject[] carBoxes;

	// Use this for initialization
	void Start () {
		// Activates exactly one box, because the int Range excludes the upper bound. An empty
		// array throws.
		carBoxes[Random.Range(0, carBoxes.Length)].SetActive(true);
	}
}
