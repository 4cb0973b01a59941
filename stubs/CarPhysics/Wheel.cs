// Stand-in for the car physics package: a wheel's flags (on the ground unless the host or a test says otherwise, physics switch, puncture).
using UnityEngine;

public class Wheel : MonoBehaviour
{
	public bool onGroundDown = true;
	public bool disablePhysics;
	public bool tirePuncture;
}
