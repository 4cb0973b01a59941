using UnityEngine;

public class PistonLookAt : MonoBehaviour {

	public Transform target;
	
	// Update is called once per frame
	void Update () 
	{
		// Re-aims every frame, so the piston follows the moving target.
		transform.LookAt(target);
	}
}
