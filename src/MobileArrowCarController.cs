using UnityEngine;

/// <summary>
/// The arrows scheme (saved "upravlenie" 1). Reads all touches every frame against five hit-tested
/// buttons: throttle, brake, handbrake and the left and right steering arrows.
/// </summary>
public class MobileArrowCarController : CarController {

	public WheelCarController.TouchButton throttleButton;
	public WheelCarController.TouchButton brakeButton;
	public WheelCarController.TouchButton handbrakeButton;
	public WheelCarController.TouchButton steerLeftButton;
	public WheelCarController.TouchButton steerRightButton;

	protected override void GetInput(out float throttleInput,out float brakeInput,out float steerInput,out float handbrakeInput,out float clutchInput,out bool startEngineInput, out int targetGear)
	{
		clutchInput = 0.0f;
		startEngineInput = false;
		steerInput = 0.0f;
		throttleInput = 0.0f;
		brakeInput = 0.0f;
		handbrakeInput = 0.0f;

		// This scheme has no gear buttons, so the current gear is always kept.
		targetGear = drivetrain.gear;

		// Before the game starts, every input stays neutral.
		if (!gameStarted)
			return;

		bool throttle = Pressed(throttleButton), brake = Pressed(brakeButton), handbrake = Pressed(handbrakeButton);
		bool steerLeft = Pressed(steerLeftButton), steerRight = Pressed(steerRightButton);
		throttleInput = throttle ? 1.0f : 0.0f;
		brakeInput = brake ? 1.0f : 0.0f;
		handbrakeInput = handbrake ? 1.0f : 0.0f;

		// Full lock either way. Holding both arrows in the same frame cancels out.
		if (steerLeft && !steerRight)
		{
			steerInput = -1.0f;
		}
		else if (steerRight && !steerLeft)
		{
			steerInput = 1.0f;
		}
	}

	/// <summary>
	/// True when a touch that has not ended hits the button; the button shows its down alpha while held and its
	/// released alpha otherwise.
	/// </summary>
	bool Pressed(WheelCarController.TouchButton button)
	{
		if (button == null || button.texture == null)
			return false;
		bool pressed = false;
		for (int n = Input.touchCount, i = 0; i < n; ++i)
		{
			Touch touch = Input.GetTouch(i);
			if (touch.phase != TouchPhase.Ended && button.texture.HitTest(touch.position))
				pressed = true;
		}
		Color c = button.texture.color;
		c.a = pressed ? button.alphaButtonDown : button.alphaButtonReleased;
		button.texture.color = c;
		return pressed;
	}
}
