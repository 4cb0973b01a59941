// Stand-in for the car physics package: the chase camera's settings; Awake makes it the instance and CameraEffect's target, and Shake records.
using System.Collections.Generic;
using UnityEngine;

public class CarCameras : MonoBehaviour
{
	public static CarCameras instance;

	public enum Cameras
	{
		SmoothLookAt,
		TouchPinch,
		LookAtBall
	}

	public Cameras mycamera;
	public Transform target;
	public float distance;
	public float distanceMin;
	public float distanceMax;
	public float height;
	public float yawAngle;
	public float pitchAngle;

	public List<Vector3> shakes = new List<Vector3>(); // stand-in only

	void Awake()
	{
		instance = this;
		CameraEffect.CameraFX = this;
	}

	public void Shake(Vector3 power)
	{
		shakes.Add(power);
	}

	internal static void ResetStandIn()
	{
		instance = null;
		CameraEffect.CameraFX = null;
	}
}
