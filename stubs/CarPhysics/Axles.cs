// Stand-in for the car physics package: the front and rear axles with the tuning values the game sets.
using System;
using UnityEngine;

public class Axles : MonoBehaviour
{
	public Axle frontAxle = new Axle();
	public Axle rearAxle = new Axle();
}

[Serializable]
public class Axle
{
	public Wheel leftWheel;
	public Wheel rightWheel;
	public float camber;
	public float maxSteeringAngle;
	public float brakeFrictionTorque;
	public float handbrakeFrictionTorque;
}
