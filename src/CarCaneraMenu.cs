/*
 * Sets the CarCameras on the same object to a smooth look-at view, then sweeps its yaw between
 * -140 and -220, taking 10 seconds per sweep and reversing direction each time the timer runs out.
 */
using UnityEngine;

public class CarCaneraMenu : MonoBehaviour
{
    private CarCameras cam;

    private bool asceding = false;

    private float maxYaw = -140;
    private float minYaw = -220;

   

    float timeToRotate = 10;

    float timer = 10;
    // Use this for initialization
    void Start()
    {
        cam = GetComponent<CarCameras>();
        if (cam)
        {
            cam.mycamera = CarCameras.Cameras.SmoothLookAt;
            cam.height = 0.7f;
            cam.pitchAngle = -1.2f;
            cam.yawAngle = maxYaw;
        }
    }

    // Update is called once per frame
    void Update()
    {
        timer -= Time.deltaTime;
        if (timer <= 0)
        {
            asceding = !asceding;

            timer = timeToRotate;
        }
        if (asceding)
        {
            // Here t falls from 1 to 0, so yaw moves from minYaw (-220) back to maxYaw (-140).
            cam.yawAngle = Mathf.Lerp(maxYaw, minYaw, timer / timeToRotate);
        }
        else
        {
            // In the first phase t starts at 1, so yaw begins at maxYaw as set in Start and
            // reaches minYaw when the timer hits 0.
            cam.yawAngle = Mathf.Lerp(minYaw, maxYaw, timer / timeToRotate);
        }

    }
}
