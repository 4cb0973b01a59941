/*
 * Drives a six-wheeled networked truck. Update reads input only on the owning client. FixedUpdate
 * turns the four input fields into wheel torque, steering and wheel visuals on every copy of the
 * truck. OnPhotonSerializeView sends the owner's pose, velocities and inputs and applies them on
 * the other copies. The input fields are the shared state: GetInput fills them locally, the stream
 * fills them remotely, and FixedUpdate reads them in both cases. A preference read in Start picks
 * one of three touch schemes, and the keyboard is read under all of them.
 */
using System;
using UnityEngine;

using UnityEngine.UI;
using Photon;
using CodeStage.AntiCheat.ObscuredTypes;


[RequireComponent(typeof(PhotonView))]
public class BelazEngine : Photon.MonoBehaviour
{
    /// <summary>
    /// The front pair only ever gets steer angles; the four rear colliders (rl, rr, rl2, rr2)
    /// receive all motor and brake torque.
    /// </summary>
    public WheelCollider flWheelCollider;
    public WheelCollider frWheelCollider;
    public WheelCollider rlWheelCollider;
    public WheelCollider rl2WheelCollider;
    public WheelCollider rrWheelCollider;
    public WheelCollider rr2WheelCollider;

    /// <summary>
    /// Visual wheels placed by WheelAlign and spun from their collider's rpm; rl2 and rr2 have no
    /// matching transform here.
    /// </summary>
    public Transform flWheel;
    public Transform frWheel;
    public Transform rlWheel;
    public Transform rrWheel;

    /// <summary>
    /// Divides each wheel's WheelRPMToSpeed value to give the torque curve's input, so the curve is
    /// sampled at 1 when a wheel's estimate equals this value.
    /// </summary>
    public float speed = 30.0f;
    /// <summary>
    /// Front steer angle in degrees reached at steerInput of 1 or -1.
    /// </summary>
    public float turnAngle = 10.0f;
    /// <summary>
    /// Lerp factor applied each physics step: 0 never turns, 1 snaps to the target, and 0.5 closes
    /// half of the remaining gap per step.
    /// </summary>
    public float turnDamp = 0.5f;

    /// <summary>
    /// GetInput sets these to 0 or 1 for the pedals and -1..1 for steering on the owner, and the
    /// network stream sets them on other clients; FixedUpdate reads them on both.
    /// </summary>
    public float throttleInput;
    public float brakeInput;
    public float handbrakeInput;
    public float steerInput;

    private Rigidbody carRigidbody;

    /// <summary>
    /// Travel direction latch, +1 forward and -1 reverse. It only flips while nearly stopped, so a
    /// pedal pressed against the motion first brakes and only later drives the other way.
    /// </summary>
    public int direction = 1;

    /// <summary>
    /// Scales motor torque by speed ratio; each driven wheel samples it with WheelRPMToSpeed(wheel)
    /// / speed.
    /// </summary>
    public AnimationCurve engineTorqueCurve;
    /// <summary>
    /// Control scheme read in Start: 1 uses on-screen buttons, 0 uses tilt steering, 2 uses a
    /// dragged steering wheel; any other value leaves only the keyboard.
    /// </summary>
    private int upravlenie;

    /// <summary>
    /// Button sets for scheme 1, then scheme 0 (Ax), then scheme 2 (W); each pairs a GUITexture
    /// with pressed and released alpha values.
    /// </summary>
    [Header("Touch")]

    public TouchButton throttleButton;
    public TouchButton brakeButton;
    public TouchButton handbrakeButton;
    public TouchButton steerLeftButton;
    public TouchButton steerRightButton;

    [Header("Ax")]
    public TouchButton throttleButtonAx;
    public TouchButton brakeButtonAx;
    public TouchButton handbrakeButtonAx;

    [Header("Wheel")]
    public TouchButton throttleButtonW;
    public TouchButton brakeButtonW;
    public TouchButton handbrakeButtonW;
    /// <summary>
    /// Sprite shown under the thumb in scheme 2 and rotated to mirror steerInput.
    /// </summary>
    public SpriteRenderer wheelButton;

    /// <summary>
    /// Screen x where the current scheme-2 steering touch began; steering is measured as the drag
    /// away from it.
    /// </summary>
    private float wheelPosStart;


    /// <summary>
    /// Full-throttle motor torque before the curve is applied; reverse uses 75% of it.
    /// </summary>
    private float torqueForce = 30000;
    /// <summary>
    /// Brake torque at full input, shared by the brake pedal, the handbrake and throttling against
    /// reverse motion.
    /// </summary>
    private float brakeForce = 15000;


    private void Awake()
    {


        carRigidbody = GetComponent<Rigidbody>();

    }


    private void Start()
    {

        // Textures come from the shared UIObject instance, so whatever the inspector held for
        // these buttons is replaced at start.
        throttleButton.texture = UIObject.instance.setTouchThrottle;
        brakeButton.texture = UIObject.instance.setTouchBrake;
        handbrakeButton.texture = UIObject.instance.setTouchHandbrake;
        steerLeftButton.texture = UIObject.instance.setTouchLeft ;
        steerRightButton.texture = UIObject.instance.setTouchRight;

        throttleButtonAx.texture = UIObject.instance.setAxThrottle;
        brakeButtonAx.texture = UIObject.instance.setAxBrake;
        handbrakeButtonAx.texture = UIObject.instance.setAxHandbrake;

        throttleButtonW.texture = UIObject.instance.setWheelThrottle;
        brakeButtonW.texture = UIObject.instance.setWheelBrake;
        handbrakeButtonW.texture = UIObject.instance.setWheelHandbrake;
        wheelButton = UIObject.instance.setWheelWheel;

        // Defaults to 1 (on-screen buttons) when nothing was saved. It is read once here, so a
        // saved change takes effect only at the next Start.
        upravlenie = ObscuredPrefs.GetInt("upravlenie", 1);
    }

    private void Update()
    {
        // Only the owner polls input; remote copies keep the values last read from the network
        // stream.
        if (photonView.isMine)
        {
            GetInput();
        }


    }

    /// <summary>
    /// Speed estimate used only to index the torque curve. For example, 100 rpm on a wheel of
    /// radius 1.4 gives 100 × 1.4 / 2.8 = 50, and with speed 30 the curve is sampled at about 1.67.
    /// </summary>
    float WheelRPMToSpeed(WheelCollider wheelCollider)
    {
        return wheelCollider.rpm * wheelCollider.radius / 2.8f;
    }

    void FixedUpdate()
    {
        if (photonView.isMine)
        {
            // Set every physics step, and only on the owner, so other players' trucks never move
            // the local camera.
            CarCameras.instance.distance = 15;
        }

        // Direction flips only below 0.2 velocity magnitude. Throttle is tested after brake, so
        // pressing both while stopped leaves direction at +1.
        if (brakeInput > 0)
        {
            if (carRigidbody.velocity.magnitude < 0.2f)
            {
                direction = -1;
            }
        }

        if (throttleInput > 0)
        {
            if (carRigidbody.velocity.magnitude < 0.2f)
            {
                direction = 1;
            }
        }




        // Throttle takes priority over brake. Moving forward, it drives the rear wheels; while
        // direction is still -1 it brakes them instead, until the truck slows under 0.2 and the
        // latch flips.
        if (throttleInput > 0)
        {

            if (direction >= 0)

            {

                // Brake torque is cleared first because a WheelCollider keeps the last brakeTorque
                // assigned, which would otherwise fight the motor.
                rlWheelCollider.brakeTorque = 0;
                rrWheelCollider.brakeTorque = 0;
                rl2WheelCollider.brakeTorque = 0;
                rr2WheelCollider.brakeTorque = 0;

                // Each wheel samples the curve at its own speed ratio; for example, full throttle
                // with the curve returning 0.5 gives 30000 × 1 × 0.5 = 15000.
                rlWheelCollider.motorTorque = torqueForce * throttleInput * engineTorqueCurve.Evaluate(WheelRPMToSpeed(rlWheelCollider) / speed);
                rrWheelCollider.motorTorque = torqueForce * throttleInput * engineTorqueCurve.Evaluate(WheelRPMToSpeed(rrWheelCollider) / speed);


                rl2WheelCollider.motorTorque = torqueForce * throttleInput * engineTorqueCurve.Evaluate(WheelRPMToSpeed(rl2WheelCollider) / speed);
                rr2WheelCollider.motorTorque = torqueForce * throttleInput * engineTorqueCurve.Evaluate(WheelRPMToSpeed(rr2WheelCollider) / speed);

            }

            else

            {
                rlWheelCollider.brakeTorque = brakeForce * throttleInput;
                rrWheelCollider.brakeTorque = brakeForce * throttleInput;
                rl2WheelCollider.brakeTorque = brakeForce * throttleInput;
                rr2WheelCollider.brakeTorque = brakeForce * throttleInput;

                rlWheelCollider.motorTorque = 0;
                rrWheelCollider.motorTorque = 0;
                rl2WheelCollider.motorTorque = 0;
                rr2WheelCollider.motorTorque = 0;

            }


        }

        else if (brakeInput > 0)
        {

            // The brake pedal brakes while moving forward and, once the latch reads -1, drives the
            // truck backwards instead.
            if (direction >= 0)
            {

                rlWheelCollider.brakeTorque = brakeForce * brakeInput;
                rrWheelCollider.brakeTorque = brakeForce * brakeInput;
                rl2WheelCollider.brakeTorque = brakeForce * brakeInput;
                rr2WheelCollider.brakeTorque = brakeForce * brakeInput;

                rlWheelCollider.motorTorque = 0;
                rrWheelCollider.motorTorque = 0;
                rl2WheelCollider.motorTorque = 0;
                rr2WheelCollider.motorTorque = 0;

            }

            else

            {

                rlWheelCollider.brakeTorque = 0;
                rrWheelCollider.brakeTorque = 0;
                rl2WheelCollider.brakeTorque = 0;
                rr2WheelCollider.brakeTorque = 0;


                // Reverse torque is negative and scaled to 75%, so full brake with the curve at 1
                // gives -30000 × 0.75 = -22500. Rolling backwards makes rpm negative, so the curve
                // is sampled at a negative ratio here.
                rlWheelCollider.motorTorque = -torqueForce * brakeInput * 0.75f * engineTorqueCurve.Evaluate(WheelRPMToSpeed(rlWheelCollider) / speed);
                rrWheelCollider.motorTorque = -torqueForce * brakeInput * 0.75f * engineTorqueCurve.Evaluate(WheelRPMToSpeed(rrWheelCollider) / speed);
                rl2WheelCollider.motorTorque = -torqueForce * brakeInput * 0.75f * engineTorqueCurve.Evaluate(WheelRPMToSpeed(rl2WheelCollider) / speed);
                rr2WheelCollider.motorTorque = -torqueForce * brakeInput * 0.75f * engineTorqueCurve.Evaluate(WheelRPMToSpeed(rr2WheelCollider) / speed);



            }
        }
        else
        {
            // With no pedal pressed, all torques are cleared and the truck coasts unless the
            // handbrake is held.
            rlWheelCollider.brakeTorque = 0;
            rrWheelCollider.brakeTorque = 0;
            rl2WheelCollider.brakeTorque = 0;
            rr2WheelCollider.brakeTorque = 0;

            rlWheelCollider.motorTorque = 0;
            rrWheelCollider.motorTorque = 0;
            rl2WheelCollider.motorTorque = 0;
            rr2WheelCollider.motorTorque = 0;
        }

        // The handbrake brakes the four driven wheels over whatever the pedals set.
        if (handbrakeInput > 0)
        {
            // Motor torque set above is left in place, so throttle and handbrake act together when
            // both are held.
            rlWheelCollider.brakeTorque = brakeForce * handbrakeInput;
            rrWheelCollider.brakeTorque = brakeForce * handbrakeInput;
            rl2WheelCollider.brakeTorque = brakeForce * handbrakeInput;
            rr2WheelCollider.brakeTorque = brakeForce * handbrakeInput;
        }

        // Only the four colliders that have visual wheels are aligned.
        WheelAlign(flWheel, flWheelCollider);
        WheelAlign(frWheel, frWheelCollider);
        WheelAlign(rlWheel, rlWheelCollider);
        WheelAlign(rrWheel, rrWheelCollider);



        // Eases toward turnAngle × steerInput; from 0 toward 10 with turnDamp 0.5, the angle goes
        // 5, 7.5, 8.75 over three steps.
        flWheelCollider.steerAngle = Mathf.Lerp(flWheelCollider.steerAngle, turnAngle * steerInput, turnDamp);
        frWheelCollider.steerAngle = Mathf.Lerp(frWheelCollider.steerAngle, turnAngle * steerInput, turnDamp);


        // Keeps the local x and z angles and sets yaw to the collider's steer angle minus the
        // current z angle; the rolling spin from Rotate is added afterwards.
        flWheel.localEulerAngles = new Vector3(flWheel.localEulerAngles.x, flWheelCollider.steerAngle - flWheel.localEulerAngles.z, flWheel.localEulerAngles.z);
        frWheel.localEulerAngles = new Vector3(frWheel.localEulerAngles.x, frWheelCollider.steerAngle - frWheel.localEulerAngles.z, frWheel.localEulerAngles.z);


        //front wheels
        flWheel.Rotate(flWheelCollider.rpm / 60 * 360 * Time.deltaTime, 0, 0);
        // rpm / 60 × 360 converts revolutions per minute to degrees per second; inside
        // FixedUpdate, Time.deltaTime is the fixed step, so 60 rpm over a 0.02 step turns the
        // wheel 7.2 degrees.
        frWheel.Rotate(frWheelCollider.rpm / 60 * 360 * Time.deltaTime, 0, 0);


        //rear wheels
        rlWheel.Rotate(rlWheelCollider.rpm / 60 * 360 * Time.deltaTime, 0, 0);
        rrWheel.Rotate(rrWheelCollider.rpm / 60 * 360 * Time.deltaTime, 0, 0);

    }

    /// <summary>
    /// Puts a visual wheel on the ground beneath its collider. A ray runs from the collider centre
    /// down its up axis, as long as suspension distance plus radius. On a non-trigger hit, the
    /// wheel centre goes one radius above the hit point; otherwise it hangs at full suspension
    /// extension.
    /// </summary>
    void WheelAlign(Transform tr, WheelCollider wc)
    {
        RaycastHit outHit;
        Vector3 wheelPosCenter = wc.transform.TransformPoint(wc.center);
        WheelHit hit;
        wc.GetGroundHit(out hit);

        // Only the nearest hit is tested, so a trigger collider in the ray's path gives the
        // hanging position.
        if (Physics.Raycast(wheelPosCenter, -wc.transform.up, out outHit, wc.suspensionDistance + wc.radius) && !outHit.collider.isTrigger)
        {
            tr.position = outHit.point + wc.transform.up * wc.radius;
        }
        else
        {
            tr.position = wc.transform.TransformPoint(wc.center) - wc.transform.up * wc.suspensionDistance;
        }



    }






    /// <summary>
    /// Rebuilds the four inputs every frame: it clears them, reads the keyboard, then lets the
    /// active touch scheme set steering and raise pedals to 1.
    /// </summary>
    void GetInput()

    {



        // Clearing first means releasing every key and touch leaves the truck coasting, with no
        // input carried over from the previous frame.
        throttleInput = 0;
        brakeInput = 0;
        handbrakeInput = 0;
        steerInput = 0;



        // Right is tested after left, so holding both steers right; these key values stand unless
        // the active scheme overwrites them.
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            steerInput = -1;

        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            steerInput = 1;

        }
        if (Input.GetKey(KeyCode.DownArrow))
        {
            brakeInput = 1;

        }
        if (Input.GetKey(KeyCode.UpArrow))
        {
            throttleInput = 1;

        }
        if (Input.GetKey(KeyCode.Space))
        {
            handbrakeInput = 1;

        }

        // Read once and shared by whichever scheme runs below.
        var count = Input.touchCount;

        // Scheme 1 hit-tests every touch that is not ending against every button. Several fingers
        // can press different buttons at once, and a pressed button's texture takes
        // alphaButtonDown.
        if (upravlenie == 1)
        {
 #region touch

        for (int i = 0; i < count; i++)
            {
                var touch = Input.GetTouch(i);


            // A touch in its Ended phase is skipped, so lifting a finger releases its button that
            // frame.
            if (touch.phase != TouchPhase.Ended)
            {
                if (steerLeftButton != null)
                    if (steerLeftButton.texture != null)
                        if (steerLeftButton.texture.HitTest(touch.position))
                        {
                            // Across several touches, the last one to hit a steering button
                            // decides steerInput.
                            steerInput = -1;
                            var tmpc = steerLeftButton.texture.color;
                            tmpc.a = steerLeftButton.alphaButtonDown;
                            steerLeftButton.texture.color = tmpc;
                        }
            }

            if (touch.phase != TouchPhase.Ended)
            {
                if (steerRightButton != null)
                    if (steerRightButton.texture != null)
                        if (steerRightButton.texture.HitTest(touch.position))
                        {
                            steerInput = 1;
                            var tmpc = steerRightButton.texture.color;
                            tmpc.a = steerRightButton.alphaButtonDown;
                            steerRightButton.texture.color = tmpc;
                        }
            }

            if (touch.phase != TouchPhase.Ended)
            {
                if (throttleButton != null)
                    if (throttleButton.texture != null)
                        if (throttleButton.texture.HitTest(touch.position))
                        {
                            throttleInput = 1;
                            // Logs every frame the throttle button is held.
                            print("THROTTLE");
                            var tmpc = throttleButton.texture.color;
                            tmpc.a = throttleButton.alphaButtonDown;
                            throttleButton.texture.color = tmpc;
                        }
            }

            if (touch.phase != TouchPhase.Ended)
            {
                if (brakeButton != null)
                    if (brakeButton.texture != null)
                        if (brakeButton.texture.HitTest(touch.position))
                        {
                            brakeInput = 1;
                            var tmpc = brakeButton.texture.color;
                            tmpc.a = brakeButton.alphaButtonDown;
                            brakeButton.texture.color = tmpc;


                        }
            }

            if (touch.phase != TouchPhase.Ended)
            {
                if (handbrakeButton != null)
                    if (handbrakeButton.texture != null)
                        if (handbrakeButton.texture.HitTest(touch.position))
                        {
                            handbrakeInput = 1;
                            var tmpc = handbrakeButton.texture.color;
                            tmpc.a = handbrakeButton.alphaButtonDown;
                            handbrakeButton.texture.color = tmpc;

                        }
            }
        }

        // After all touches are checked, each button whose input is still at rest gets its
        // released alpha. An input set by the keyboard counts as pressed, so a held arrow key
        // leaves that button's alpha unchanged.
        if (steerRightButton != null)
            if (steerRightButton.texture != null)
                if (steerInput < Mathf.Epsilon)
                {
                    var tmpc = steerRightButton.texture.color;
                    tmpc.a = steerRightButton.alphaButtonReleased;
                    steerRightButton.texture.color = tmpc;
                }

        // Mirrored test for left: released unless steerInput is negative.
        if (steerLeftButton != null)
            if (steerLeftButton.texture != null)
                if (steerInput > -Mathf.Epsilon)
                {
                    var tmpc = steerLeftButton.texture.color;
                    tmpc.a = steerLeftButton.alphaButtonReleased;
                    steerLeftButton.texture.color = tmpc;
                }

        if (throttleButton != null)
            if (throttleButton.texture != null)
                if (throttleInput < Mathf.Epsilon)
                {
                    var tmpc = throttleButton.texture.color;
                    tmpc.a = throttleButton.alphaButtonReleased;
                    throttleButton.texture.color = tmpc;
                }

        if (brakeButton != null)
            if (brakeButton.texture != null)
                if (brakeInput < Mathf.Epsilon)
                {
                    var tmpc = brakeButton.texture.color;
                    tmpc.a = brakeButton.alphaButtonReleased;
                    brakeButton.texture.color = tmpc;
                }

        if (handbrakeButton != null)
            if (handbrakeButton.texture != null)
                if (handbrakeInput < Mathf.Epsilon)
                {
                    var tmpc = handbrakeButton.texture.color;
                    tmpc.a = handbrakeButton.alphaButtonReleased;
                    handbrakeButton.texture.color = tmpc;
                }

 #endregion
        }

        // Scheme 0 replaces any arrow-key steering with tilt. Input.acceleration.x is clamped to
        // -1..1, so tilts beyond one g saturate; pedals come from the Ax buttons as in scheme 1.
        if (upravlenie == 0)
        {

 #region acc


        steerInput = Mathf.Clamp(Input.acceleration.x, -1, 1);





            for (int i = 0; i < count; i++)
            {
                var touch = Input.GetTouch(i);

            if (touch.phase != TouchPhase.Ended)
            {
                if (throttleButtonAx != null)
                    if (throttleButtonAx.texture != null)
                        if (throttleButtonAx.texture.HitTest(touch.position))
                        {
                            throttleInput = 1;
                            var tmpc = throttleButtonAx.texture.color;
                            tmpc.a = throttleButtonAx.alphaButtonDown;
                            throttleButtonAx.texture.color = tmpc;
                        }
            }

            if (touch.phase != TouchPhase.Ended)
            {
                if (brakeButtonAx != null)
                    if (brakeButtonAx.texture != null)
                        if (brakeButtonAx.texture.HitTest(touch.position))
                        {
                            brakeInput = 1;
                            var tmpc = brakeButtonAx.texture.color;
                            tmpc.a = brakeButtonAx.alphaButtonDown;
                            brakeButtonAx.texture.color = tmpc;


                        }
            }

            if (touch.phase != TouchPhase.Ended)
            {
                if (handbrakeButtonAx != null)
                    if (handbrakeButtonAx.texture != null)
                        if (handbrakeButtonAx.texture.HitTest(touch.position))

                        {
                            handbrakeInput = 1;
                            var tmpc = handbrakeButtonAx.texture.color;
                            tmpc.a = handbrakeButtonAx.alphaButtonDown;
                            handbrakeButtonAx.texture.color = tmpc;

                        }
            }
        }

        if (throttleButtonAx != null)
            if (throttleButtonAx.texture != null)
                if (throttleInput < Mathf.Epsilon)
                {
                    var tmpc = throttleButtonAx.texture.color;
                    tmpc.a = throttleButtonAx.alphaButtonReleased;
                    throttleButtonAx.texture.color = tmpc;
                }

        if (brakeButtonAx != null)
            if (brakeButtonAx.texture != null)
                if (brakeInput < Mathf.Epsilon)
                {
                    var tmpc = brakeButtonAx.texture.color;
                    tmpc.a = brakeButtonAx.alphaButtonReleased;
                    brakeButtonAx.texture.color = tmpc;
                }

        if (handbrakeButtonAx != null)
            if (handbrakeButtonAx.texture != null)
                if (handbrakeInput < Mathf.Epsilon)
                {
                    var tmpc = handbrakeButtonAx.texture.color;
                    tmpc.a = handbrakeButtonAx.alphaButtonReleased;
                    handbrakeButtonAx.texture.color = tmpc;
                }

 #endregion
        }

                

        // Scheme 2 turns a touch in the lower-left quarter of the screen into a steering wheel;
        // the pedal buttons work as in scheme 1. Arrow-key steering stays in effect while no such
        // touch exists.
        if (upravlenie == 2)
        {

 #region touch

        for (int i = 0; i < count; i++)
            {
                var touch = Input.GetTouch(i);

            // левый нижний угол
            if (touch.phase != TouchPhase.Ended)
            {
                // The touch steers only while it stays in that quarter. If it drags out,
                // steerInput keeps the keyboard value for that frame.
                if (touch.position.x < Screen.width / 2)
                {
                    if (touch.position.y < Screen.height / 2)
                    {
                        // On the touch's first frame, its x becomes the zero point, and the sprite
                        // is moved under the finger in the UI camera's world space and shown.
                        if (touch.phase == TouchPhase.Began)
                        {
                            wheelPosStart = touch.position.x;
                            Vector2 wheelPos = UIObject.instance.uiCam.ScreenToWorldPoint(touch.position);
                            print(wheelPos);
  
                            wheelButton.transform.position = wheelPos;
                            wheelButton.enabled = true;
                        }

                        // Steering is the horizontal drag times ten, divided by screen width. On a
                        // 1000-pixel-wide screen, a 50-pixel drag right gives 0.5, and 100 pixels
                        // or more gives full lock.
                        steerInput = Mathf.Clamp((touch.position.x-wheelPosStart) *10/ Screen.width, -1, 1);

                        // The sprite turns clockwise for right steering, reaching 90 degrees at
                        // full lock.
                        wheelButton.transform.rotation = Quaternion.Euler(0, 0, -steerInput * 90);
                    }
                }
            }

            // The sprite is hidden when a touch ends inside that same quarter.
            if (touch.phase == TouchPhase.Ended)
            {
                if (touch.position.x < Screen.width / 2)
                {
                    if (touch.position.y < Screen.height / 2)
                    {
                        wheelButton.enabled = false;
                    }
                }
            }



            if (touch.phase != TouchPhase.Ended)
            {
                if (throttleButtonW != null)
                    if (throttleButtonW.texture != null)
                        if (throttleButtonW.texture.HitTest(touch.position))
                        {
                            throttleInput = 1;
                            var tmpc = throttleButtonW.texture.color;
                            tmpc.a = throttleButtonW.alphaButtonDown;
                            throttleButtonW.texture.color = tmpc;
                        }
            }

            if (touch.phase != TouchPhase.Ended)
            {
                if (brakeButtonW != null)
                    if (brakeButtonW.texture != null)
                        if (brakeButtonW.texture.HitTest(touch.position))
                        {
                            brakeInput = 1;
                            var tmpc = brakeButtonW.texture.color;
                            tmpc.a = brakeButtonW.alphaButtonDown;
                            brakeButtonW.texture.color = tmpc;


                        }
            }

            if (touch.phase != TouchPhase.Ended)
            {
                if (handbrakeButtonW != null)
                    if (handbrakeButtonW.texture != null)
                        if (handbrakeButtonW.texture.HitTest(touch.position))
                        {
                            handbrakeInput = 1;
                            var tmpc = handbrakeButtonW.texture.color;
                            tmpc.a = handbrakeButtonW.alphaButtonDown;
                            handbrakeButtonW.texture.color = tmpc;

                        }
            }
        }

        if (throttleButtonW != null)
            if (throttleButtonW.texture != null)
                if (throttleInput < Mathf.Epsilon)
                {
                    var tmpc = throttleButtonW.texture.color;
                    tmpc.a = throttleButtonW.alphaButtonReleased;
                    throttleButtonW.texture.color = tmpc;
                }

        if (brakeButtonW != null)
            if (brakeButtonW.texture != null)
                if (brakeInput < Mathf.Epsilon)
                {
                    var tmpc = brakeButtonW.texture.color;
                    tmpc.a = brakeButtonW.alphaButtonReleased;
                    brakeButtonW.texture.color = tmpc;
                }

        if (handbrakeButtonW != null)
            if (handbrakeButtonW.texture != null)
                if (handbrakeInput < Mathf.Epsilon)
                {
                    var tmpc = handbrakeButtonW.texture.color;
                    tmpc.a = handbrakeButtonW.alphaButtonReleased;
                    handbrakeButtonW.texture.color = tmpc;
                }

 #endregion
        }


    }

    /// <summary>
    /// The owner writes pose, velocities and inputs in one fixed order, and other clients read them
    /// in that same order, so any new field must be added to both branches at the same position.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {


        if (stream.isWriting)
        {
            // Rotation travels as Euler angles and is rebuilt with Quaternion.Euler on receipt.
            pos = transform.localPosition;
            rot = transform.localRotation.eulerAngles;
            vel = carRigidbody.velocity;
            angVel = carRigidbody.angularVelocity;

            stream.Serialize(ref pos);
            stream.Serialize(ref rot);
            stream.Serialize(ref vel);
            // Inputs are sent so that remote copies run the same torque and steering logic in
            // FixedUpdate between updates, instead of only snapping to the received pose.
            stream.Serialize(ref throttleInput);
            stream.Serialize(ref brakeInput);
            stream.Serialize(ref steerInput);
            stream.Serialize(ref handbrakeInput);
            stream.Serialize(ref angVel);

        }
        else
        {
            // A packet with the same timestamp as the last one applied is ignored.
            if (lastTimestamp == info.timestamp)
            {
                return;
            }
            lastTimestamp = info.timestamp;

            // Fields are cleared and then filled from the stream, read in the same order as the
            // writing branch.
            pos = Vector3.zero;
            rot = Vector3.zero;
            vel = Vector3.zero;

            throttleInput = 0;
            brakeInput = 0;
            steerInput = 0;
            handbrakeInput = 0;
            angVel = Vector3.zero;

            stream.Serialize(ref pos);
            stream.Serialize(ref rot);
            stream.Serialize(ref vel);
            stream.Serialize(ref throttleInput);
            stream.Serialize(ref brakeInput);
            stream.Serialize(ref steerInput);
            stream.Serialize(ref handbrakeInput);
            stream.Serialize(ref angVel);

            // Velocities are applied before the rotation checks, so they take effect even when a
            // bad rotation causes an early return.
            carRigidbody.velocity = vel;
            carRigidbody.angularVelocity = angVel;

            // A NaN or infinite angle returns here, before both rotation and position are applied.
            if (float.IsNaN(rot.x) || float.IsNaN(rot.y) || float.IsNaN(rot.z))
            {
                return;
            }
            if (float.IsInfinity(rot.x) || float.IsInfinity(rot.y) || float.IsInfinity(rot.z))
            {
                return;
            }

            try
            {
                Quaternion localRotation = Quaternion.Euler(rot);
                transform.localRotation = localRotation;
            }
            catch (System.Exception)
            {

            }
            // For any finite position, pos != pos is false, so the position is applied.
            if ((pos != pos) == false)
                transform.localPosition = pos;

        }
    }

    /// <summary>
    /// Scratch values used only while writing or reading the stream in OnPhotonSerializeView.
    /// </summary>
    Vector3 pos;

    Vector3 vel;

    Vector3 angVel;

    Vector3 rot;
    /// <summary>
    /// Per-button data: the GUITexture that is hit-tested against touches, and the alpha it shows
    /// when pressed (default 0.4) or released (default 0.3).
    /// </summary>
    [Serializable]
    public class TouchButton
    {
        public GUITexture texture;
        public float alphaButtonDown = 0.4f;
        public float alphaButtonReleased = 0.3f;
    }

    /// <summary>
    /// Timestamp of the last packet applied, used to drop repeated packets.
    /// </summary>
    private double lastTimestamp;
}
