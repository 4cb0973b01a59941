/*
 * Forwards shake requests to the shared CarCameras instance, doing nothing while none is assigned.
 */
using UnityEngine;

public static class CameraEffect
{
    public static CarCameras CameraFX;

    public static void Shake(Vector3 power)
    {
        if (CameraFX != null)
        {
            CameraFX.Shake(power);
        }
    }
}
