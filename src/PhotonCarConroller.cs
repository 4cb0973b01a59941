/*
 * Feeds CarController from public throttle, brake, handbrake and steer fields set by other code,
 * instead of device input. It reports no clutch, never asks to start the engine and keeps the
 * drivetrain's current gear.
 */
using System;
using UnityEngine;

public class PhotonCarConroller : CarController
{
    public float nowThrottle;
    public float nowBrake;
    public float nowHandbrake;
    public float nowSteer;

    protected override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput, out float clutchInput, out bool startEngineInput, out Int32 targetGear)
    {
        clutchInput = 0f;
        startEngineInput = false;
        throttleInput = nowThrottle;
        brakeInput = nowBrake;
        handbrakeInput = nowHandbrake;
        steerInput = nowSteer;
        targetGear = drivetrain.gear;
    }
}
