// Stand-in for the car physics package: the base of the car controllers; each frame it asks GetInput for the inputs and keeps them (no forces are applied).
using UnityEngine;

public abstract class CarController : MonoBehaviour
{
	protected Drivetrain drivetrain;

	public float throttleInput;
	public float brakeInput;
	public float steerInput;
	public float handbrakeInput;
	public float clutchInput; // stand-in only
	public bool startEngineInput; // stand-in only
	public int targetGear; // stand-in only

	public bool gameStarted;
	public bool turbo;
	public bool TCS;
	public bool reverse;

	protected abstract void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput, out float clutchInput, out bool startEngineInput, out int targetGear);

	protected virtual void Start()
	{
		drivetrain = GetComponent<Drivetrain>();
	}

	protected virtual void Update()
	{
		// The fields themselves are the out arguments, so a subclass that writes them directly
		// during GetInput (AICarController does) writes the same storage.
		GetInput(out throttleInput, out brakeInput, out steerInput, out handbrakeInput, out clutchInput, out startEngineInput, out targetGear);
	}
}
