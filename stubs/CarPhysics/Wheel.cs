// Stand-in for the car physics package: a wheel's flags (ground contact as set by the host or a test, physics switch, puncture).
using UnityEngine;

public class Wheel : MonoBehaviour
{
	public bool onGroundDown;
	public bool disablePhysics;
	public bool tirePuncture;
}
