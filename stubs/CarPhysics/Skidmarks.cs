// Stand-in for the car physics package: the scene's skidmarks; Awake makes it the instance (nothing is drawn).
using UnityEngine;

public class Skidmarks : MonoBehaviour
{
	public static Skidmarks instance;

	public bool canDrift;

	void Awake()
	{
		instance = this;
	}

	internal static void ResetStandIn()
	{
		instance = null;
	}
}
