using UnityEngine;

/// <summary>
/// The arrows scheme (saved "upravlenie" 1). Reads all touches every frame against five hit-tested
/// buttons: throttle, brake, handbrake and the left and right steering arrows.
/// </summary>
public class MobileArrowCarController : CarController {

	public TouchButton throttleButton;
	public TouchButton brakeButton;
	public TouchButton handbrakeButton;
	public TouchButton steerLeftButton;
	public TouchButton steerRightButton;

	protected override void GetInput(out float throttleInput,out float brakeInput,out float steerInput,out float handbrakeInput,out float clutchInput,out bool startEngineInput, out int targetGear)
	{
		clutchInput = 0.0f;
		startEngineInput = false;
		steerInput = 0.0f;
		throttleInput = 0.0f;
		brakeInput = 0.0f;
		handbrakeInput = 0.0f;

		bool steerLeftInput = false;
		bool steerRightInput = false;

		// This scheme has no gear buttons, so the current gear is always kept.
		targetGear = drivetrain.gear;

		// Before the game starts, every input stays neutral.
		if (!gameStarted)
			return;

		for (int n = Input.touchCount,i = 0; i < n; ++i)
		{
			Touch touch = Input.GetTouch(i);

			// A touch that has ended presses nothing, so lifting a finger releases the button on
			// that frame.
			if (touch.phase != TouchPhase.Ended)
			{
				if (throttleButton != null && throttleButton.texture != null)
				{
					if (throttleButton.texture.HitTest(touch.position))
					{
						throttleInput = 1.0f;

						Color c = throttleButton.texture.color;
						c.a = throttleButton.alphaButtonDown;
						throttleButton.texture.color = c;
					}
				}

				if (brakeButton != null && brakeButton.texture != null)
				{
					if (brakeButton.texture.HitTest(touch.position))
					{
						brakeInput = 1.0f;

						Color c = brakeButton.texture.color;
						c.a = brakeButton.alphaButtonDown;
						brakeButton.texture.color = c;
					}
				}

				if (handbrakeButton != null && handbrakeButton.texture != null)
				{
					if (handbrakeButton.texture.HitTest(touch.position))
					{
						handbrakeInput = 1.0f;

						Color c = handbrakeButton.texture.color;
						c.a = handbrakeButton.alphaButtonDown;
						handbrakeButton.texture.color = c;
					}
				}

				if (steerLeftButton != null && steerLeftButton.texture != null)
				{
					if (steerLeftButton.texture.HitTest(touch.position))
					{
						steerLeftInput = true;

						Color c = steerLeftButton.texture.color;
						c.a = steerLeftButton.alphaButtonDown;
						steerLeftButton.texture.color = c;
					}
				}

				if (steerRightButton != null && steerRightButton.texture != null)
				{
					if (steerRightButton.texture.HitTest(touch.position))
					{
						steerRightInput = true;

						Color c = steerRightButton.texture.color;
						c.a = steerRightButton.alphaButtonDown;
						steerRightButton.texture.color = c;
					}
				}
			}
		}

		// Full lock either way. Holding both arrows in the same frame cancels out.
		if (steerLeftInput && !steerRightInput)
		{
			steerInput = -1.0f;
		}
		else if (steerRightInput && !steerLeftInput)
		{
			steerInput = 1.0f;
		}

		// The released alpha is applied only when no touch pressed the button this frame, so a
		// held button keeps its down alpha.
		if (throttleButton != null && throttleButton.texture != null)
		{
			if (throttleInput < Mathf.Epsilon)
			{
				Color c = throttleButton.texture.color;
				c.a = throttleButton.alphaButtonReleased;
				throttleButton.texture.color = c;
			}
		}

		if (brakeButton != null && brakeButton.texture != null)
		{
			if (brakeInput < Mathf.Epsilon)
			{
				Color c = brakeButton.texture.color;
				c.a = brakeButton.alphaButtonReleased;
				brakeButton.texture.color = c;
			}
		}

		if (handbrakeButton != null && handbrakeButton.texture != null)
		{
			if (handbrakeInput < Mathf.Epsilon)
			{
				Color c = handbrakeButton.texture.color;
				c.a = handbrakeButton.alphaButtonReleased;
				handbrakeButton.texture.color = c;
			}
		}

		if (steerLeftButton != null && steerLeftButton.texture != null)
		{
			if (!steerLeftInput)
			{
				Color c = steerLeftButton.texture.color;
				c.a = steerLeftButton.alphaButtonReleased;
				steerLeftButton.texture.color = c;
			}
		}

		if (steerRightButton != null && steerRightButton.texture != null)
		{
			if (!steerRightInput)
			{
				Color c = steerRightButton.texture.color;
				c.a = steerRightButton.alphaButtonReleased;
				steerRightButton.texture.color = c;
			}
		}
	}

	[System.Serializable]
	public class TouchButton
	{
		public GUITexture texture;
		public float alphaButtonDown = 0.4f;
		public float alphaButtonReleased = 0.3f;
	}
}
