/*
 * Turns on-screen touches into the driving inputs that CarController asks for through GetInput.
 * Each call resets every input and then walks all touches. A touch in the lower-left area acts as
 * a steering wheel anchored where it began. Touches over the throttle, brake and handbrake
 * textures hold those inputs at 1, while gear buttons count only on the frame a touch begins.
 * After the loop, gear presses shift targetGear by one, and each button not pressed this call gets
 * its released alpha.
 */
using UnityEngine;

public class WheelCarController : CarController {

	public TouchButton throttleButton;
	public TouchButton brakeButton;
	public TouchButton handbrakeButton;

	public SpriteRenderer wheelButton;
	
	public TouchButton gearUpButton;
	public TouchButton gearDownButton;
	public Camera cam;
	
	/// <summary>
	/// Screen x where the current steering touch began; it is kept across frames so later moves
	/// steer relative to it.
	/// </summary>
	float wheelPosStart;

	protected override void GetInput(out float throttleInput,out float brakeInput,out float steerInput,out float handbrakeInput,out float clutchInput,out bool startEngineInput, out int targetGear)
	{
		clutchInput = 0.0f;
		startEngineInput = false;
		steerInput = 0.0f;
		throttleInput = 0.0f;
		brakeInput = 0.0f;
		handbrakeInput = 0.0f;

		
		bool gearUpInput = false;
		bool gearDownInput = false;
		
		// Defaults to the current gear, so no shift happens unless one gear button is tapped;
		// before the game starts, every input stays zero.
		targetGear = drivetrain.gear;
		
		if (!gameStarted)
			return;
		
		for (int n = Input.touchCount,i = 0; i < n; ++i)
		{
			Touch touch = Input.GetTouch(i);
			
			if (touch.phase != TouchPhase.Ended)
			{
				// The wheel area is the left 40% of the screen width (1 / 2.5) and its lower half.
				if (touch.position.x < Screen.width / 2.5f)
				{
					if (touch.position.y < Screen.height / 2)
					{
						if (touch.phase == TouchPhase.Began)
						{
							wheelPosStart = touch.position.x;

							// Moves the wheel sprite to the touch's world position under cam, so
							// it appears under the finger.
							Vector2 pos = cam.ScreenToWorldPoint(touch.position);
							print(pos);
							wheelButton.transform.position = pos;

							wheelButton.enabled = true;

						}
						// Example: on a 1000-pixel-wide screen, dragging 50 pixels right gives 50
						// * 10 / 1000 = 0.5; 100 pixels or more clamps to 1.
						steerInput = Mathf.Clamp((touch.position.x - wheelPosStart) * 10 / Screen.width, -1, 1);

						// Full right steer (1) turns the sprite 90 degrees clockwise.
						wheelButton.transform.rotation = Quaternion.Euler(0, 0, -steerInput * 90); 

					}
				}
			}

			// Lifting a touch in the wheel area hides the sprite; the block above skips Ended
			// touches, so that touch adds no steering.
			if (touch.phase == TouchPhase.Ended)
			{
				if (touch.position.x < Screen.width / 2.5f)
				{
					if (touch.position.y < Screen.height / 2)
					{
						wheelButton.enabled = false;
					}
				}
			}


			
			if (touch.phase != TouchPhase.Ended)
			{
				if (throttleButton != null && throttleButton.texture != null)
				{
					if( throttleButton.texture.HitTest(touch.position))
					{
						throttleInput = 1.0f;
						
						Color c = throttleButton.texture.color;
						c.a = throttleButton.alphaButtonDown;
						throttleButton.texture.color = c;
					}
				}
				
				if (brakeButton != null && brakeButton.texture != null)
				{
					if(brakeButton.texture.HitTest(touch.position))
					{
						brakeInput = 1.0f;
						
						Color c = brakeButton.texture.color;
						c.a = brakeButton.alphaButtonDown;
						brakeButton.texture.color = c;
					}
				}
				
				if (handbrakeButton != null && handbrakeButton.texture != null)
				{
					if(handbrakeButton.texture.HitTest(touch.position))
					{
						handbrakeInput = 1.0f;
						
						Color c = handbrakeButton.texture.color;
						c.a = handbrakeButton.alphaButtonDown;
						handbrakeButton.texture.color = c;
					}
				}
			}
			
			// Gear buttons react only on Began, so a held finger shifts once rather than on every
			// frame.
			if (touch.phase == TouchPhase.Began)
			{
				if (gearUpButton != null && gearUpButton.texture != null)
				{
					if(gearUpButton.texture.HitTest(touch.position))
					{
						gearUpInput = true;
						
						Color c = gearUpButton.texture.color;
						c.a = gearUpButton.alphaButtonDown;
						gearUpButton.texture.color = c;
					}
				}
				
				if (gearDownButton != null && gearDownButton.texture != null)
				{
					if(gearDownButton.texture.HitTest(touch.position))
					{
						gearDownInput = true;
						
						Color c = gearDownButton.texture.color;
						c.a = gearDownButton.alphaButtonDown;
						gearDownButton.texture.color = c;
					}
				}
			}
		}
		
		// Tapping both gear buttons in the same frame cancels out.
		if (gearUpInput && !gearDownInput)
		{
			targetGear = targetGear + 1;
		}
		else if (gearDownInput && !gearUpInput)
		{
			targetGear = targetGear - 1;
		}
		
		// Pressed buttons already got their down alpha in the loop; this pass restores the
		// released alpha on the rest.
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
		
		if (gearUpButton != null && gearUpButton.texture != null)
		{
			if (!gearUpInput)
			{
				Color c = gearUpButton.texture.color;
				c.a = gearUpButton.alphaButtonReleased;
				gearUpButton.texture.color = c;
			}
		}
		
		if (gearDownButton != null && gearDownButton.texture != null)
		{
			if (!gearDownInput)
			{
				Color c = gearDownButton.texture.color;
				c.a = gearDownButton.alphaButtonReleased;
				gearDownButton.texture.color = c;
			}
		}
	}

	/// <summary>
	/// Serializable so each button's texture and alphas can be set in the Unity inspector.
	/// </summary>
	[System.Serializable]
	public class TouchButton
	{
		public GUITexture texture;
		public float alphaButtonDown = 0.4f;
		public float alphaButtonReleased = 0.3f;
	}
}
