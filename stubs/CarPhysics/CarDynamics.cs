// Stand-in for the car physics package: holds the car's skidmarks; there is no mass distribution to compute.
using UnityEngine;

public class CarDynamics : MonoBehaviour
{
	public Skidmarks skidmarks;

	public void SetCenterOfMass()
	{
		// Nothing is simulated, so there is no centre of mass to place.
	}
}
