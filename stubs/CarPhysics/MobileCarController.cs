// Stand-in for the car physics package: the tilt scheme; steers by Input.acceleration.x and reads the throttle, brake and handbrake buttons by touch.
using System;
using UnityEngine;

public class MobileCarController : CarController
{
	public TouchButton throttleButton;
	public TouchButton brakeButton;
	public TouchButton handbrakeButton;

	protected override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput, out float clutchInput, out bool startEngineInput, out int targetGear)
	{
		clutchInput = 0f;
		startEngineInput = false;
		throttleInput = 0f;
		brakeInput = 0f;
		steerInput = 0f;
		handbrakeInput = 0f;
		targetGear = drivetrain != null ? drivetrain.gear : 0;

		if (!gameStarted)
			return;

		steerInput = Mathf.Clamp(Input.acceleration.x, -1f, 1f);

		for (int i = 0; i < Input.touchCount; i++)
		{
			Touch touch = Input.GetTouch(i);
			if (touch.phase == TouchPhase.Ended)
				continue;
			if (Pressed(throttleButton, touch))
				throttleInput = 1f;
			if (Pressed(brakeButton, touch))
				brakeInput = 1f;
			if (Pressed(handbrakeButton, touch))
				handbrakeInput = 1f;
		}

		SetAlpha(throttleButton, throttleInput > 0f);
		SetAlpha(brakeButton, brakeInput > 0f);
		SetAlpha(handbrakeButton, handbrakeInput > 0f);
	}

	static bool Pressed(TouchButton button, Touch touch)
	{
		return button != null && button.texture != null && button.texture.HitTest(touch.position);
	}

	static void SetAlpha(TouchButton button, bool down)
	{
		if (button == null || button.texture == null)
			return;
		Color c = button.texture.color;
		c.a = down ? button.alphaButtonDown : button.alphaButtonReleased;
		button.texture.color = c;
	}

	[Serializable]
	public class TouchButton
	{
		public GUITexture texture;
		public float alphaButtonDown = 0.4f;
		public float alphaButtonReleased = 0.3f;
	}
}
