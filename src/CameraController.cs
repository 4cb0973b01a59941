/*
 * Switches between a set of cameras from the numeric keypad. Key 0 turns all of them off, and keys
 * 1 to 9 show only the camera at that position in the array. At start, only the first camera is
 * on.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public Camera[] cameras;
    void Start()
    {
        SwitchOffAll();
        // Needs at least one non-null entry in the cameras array.
        cameras[0].enabled = true;
    }
    void Update()
    {
        // GetKey fires on every frame the key is held, and keys are checked in order. If several
        // are held, the highest-numbered valid key wins for that frame.
        if (Input.GetKey(KeyCode.Keypad0))
        {
            SwitchOffAll();
        }
        if (Input.GetKey(KeyCode.Keypad1))
        {
            // The length and null checks make a key for a missing or empty slot do nothing,
            // leaving the current camera on.
            if (cameras.Length >= 1 && cameras[0] != null)
            {
                SwitchOffAll();
                cameras[0].enabled = true;
            }
        }
        if (Input.GetKey(KeyCode.Keypad2))
        {
            if (cameras.Length >= 2 && cameras[1] != null)
            {
                SwitchOffAll();
                cameras[1].enabled = true;
            }
        }
        if (Input.GetKey(KeyCode.Keypad3))
        {
            if (cameras.Length >= 3 && cameras[2] != null)
            {
                SwitchOffAll();
                cameras[2].enabled = true;
            }
        }
        if (Input.GetKey(KeyCode.Keypad4))
        {
            if (cameras.Length >= 4 && cameras[3] != null)
            {
                SwitchOffAll();
                cameras[3].enabled = true;
            }
        }
        if (Input.GetKey(KeyCode.Keypad5))
        {
            if (cameras.Length >= 5 && cameras[4] != null)
            {
                SwitchOffAll();
                cameras[4].enabled = true;
            }
        }
        if (Input.GetKey(KeyCode.Keypad6))
        {
            if (cameras.Length >= 6 && cameras[5] != null)
            {
                SwitchOffAll();
                cameras[5].enabled = true;
            }
        }
        if (Input.GetKey(KeyCode.Keypad7))
        {
            if (cameras.Length >= 7 && cameras[6] != null)
            {
                SwitchOffAll();
                cameras[6].enabled = true;
            }
        }
        if (Input.GetKey(KeyCode.Keypad8))
        {
            if (cameras.Length >= 8 && cameras[7] != null)
            {
                SwitchOffAll();
                cameras[7].enabled = true;
            }
        }
        if (Input.GetKey(KeyCode.Keypad9))
        {
            if (cameras.Length >= 9 && cameras[8] != null)
            {
                SwitchOffAll();
                cameras[8].enabled = true;
            }
        }
    }

    void SwitchOffAll()
    {
        // Null entries are skipped, so gaps in the array are allowed.
        foreach (Camera c in cameras)
        {
            if (c != null)
                c.enabled = false;
        }
    }
}
