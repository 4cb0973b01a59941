// Stand-in for the car physics package: the engine and gearbox values the game reads and sets (nothing turns).
using UnityEngine;

public class Drivetrain : MonoBehaviour
{
	public float rpm;
	public int gear;
	public int maxGear;
	public float maxPower;
	public float maxTorque;
}
