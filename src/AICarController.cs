/*
 * Drives a computer-controlled car around a loop of waypoints taken from the children of
 * pathGroup. Awake collects the waypoints, then sets the throttle cap and steering gain from the
 * stored difficulty. On each call, GetInput aims at the current waypoint, moves on to the next one
 * (counting laps) once it is within distFromPath, and sets full throttle or full brake depending
 * on inSector. Sensors casts rays forward, diagonally and sideways, blends avoidance steering with
 * baseSteerInput, brakes when closing on a moving rigidbody ahead, and reports the number of rays
 * that hit through sensorHits. Reversing runs last and, once the car has stayed slow long enough,
 * takes over the inputs for a timed phase.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class AICarController : CarController {

    public Transform pathGroup;
    /// <summary>
    /// Filled by GetPath in Awake and indexed by currentPathObj, so it must hold at least one
    /// waypoint or GetInput throws.
    /// </summary>
    Transform[] path;
    public int currentPathObj, lap;
    public bool inSector;
    /// <summary>
    /// Reach radius in the horizontal plane, because the waypoint height is flattened to the car's
    /// height before measuring.
    /// </summary>
    public float distFromPath = 20;
    /// <summary>
    /// The centre front ray uses twice this length (16 by default), and the four other forward rays
    /// use it as is.
    /// </summary>
    public float sensorLength = 8f;
    public float sensorLengthSideway = 4f;
    public float frontSensorStart = 2.3f;
    public float frontSensorSide = 0.91f;

    /// <summary>
    /// Overwritten in Awake: 0.93 on difficulty 0, otherwise 1.
    /// </summary>
    float maxBotThrottle = 0.95f;
	float steerKoef = 1;
    /// <summary>
    /// Sine of the horizontal bearing to the waypoint times steerKoef, so roughly -1..1 (up to ±1.1
    /// on the harder setting); positive means the waypoint is to the right.
    /// </summary>
    float baseSteerInput;
    int sensorHits;
    bool reversing;
    /// <summary>
    /// Shared by both phases: it counts time spent slow before reversing, then the time spent
    /// reversing, and resets at each switch.
    /// </summary>
    float reverseTimer;
    public float waitToReverse = 2f;
    public float reverseFor = 1.5f;

    protected override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput, out float clutchInput, out bool startEngineInput, out int targetGear) {

        clutchInput = 0f;
        startEngineInput = false;
        throttleInput = 0f;
        brakeInput = 0f;
        handbrakeInput = 0f;

        steerInput = 0f;
        // Keeps whatever gear the drivetrain is already in.
        targetGear = drivetrain.gear;

        Vector3 relativeVector = transform.InverseTransformPoint(new Vector3(path[currentPathObj].position.x, transform.position.y, path[currentPathObj].position.z));
        // Example: a waypoint 10 right and 10 ahead gives x=10 and magnitude ≈14.14, so steering
        // is 0.707 at steerKoef 1.
        baseSteerInput = relativeVector.x / relativeVector.magnitude * steerKoef;

        // The steering above already targets the old waypoint, so the new one is only aimed at on
        // the next call.
        if (relativeVector.magnitude < distFromPath) {
            currentPathObj++;
            // Wrapping to index 0 closes the loop, and each wrap counts as one lap.
            if (currentPathObj >= path.Length) {
                currentPathObj = 0;
                lap++;
            }
        }
        if (!inSector) {
            throttleInput = maxBotThrottle;
            brakeInput = 0;
        } else {//slow down in curves
            throttleInput = 0f;
            brakeInput = 1;
        }

        // Sensors reads baseSteerInput, so it has to run after baseSteerInput is computed above.
        Sensors();
        // sensorHits counts the sensors that saw an obstacle, and plain path steering is used only when
        // none did.
        if (sensorHits == 0)
            steerInput = baseSteerInput;
        // Runs last, so a reversing phase overrides whatever throttle, brake and steering were set
        // before it.
        Reversing();
    }

    void Awake() {
        GetPath();
        // Any nonzero difficulty, not only 1, selects the faster, sharper-steering settings.
        if (ObscuredPrefs.GetInt("difficulty", 0) == 0) {
            maxBotThrottle = 0.93f;
            steerKoef = 1f;
        } else {
            maxBotThrottle = 1f;
            steerKoef = 1.1f;
        }
    }

    void GetPath() {
        Transform[] pathTransform = pathGroup.GetComponentsInChildren<Transform>();
        List<Transform> pathList = new List<Transform>(pathTransform);

        // GetComponentsInChildren includes pathGroup's own Transform as the first element, so
        // dropping index 0 leaves only descendants (grandchildren included) in hierarchy order.
        pathList.RemoveAt(0);

        path = pathList.ToArray();
    }

    void Sensors() {
        // Reset on every call, so the count reflects only this call's rays.
        sensorHits = 0;
        RaycastHit hit;
        Vector3 sensorStartPos = transform.position;
        // Despite the names, forward+right points right and forward-right points left; adding
        // forward again below gives 2·forward±right, rays about 26.6° off centre.
        Vector3 leftCornerRay = transform.forward + transform.right;
        Vector3 rightCornerRay = transform.forward - transform.right;

        //front sensor:
        sensorStartPos += transform.forward * frontSensorStart;//from the front of the car add frontSensorStart
        if (Physics.Raycast(sensorStartPos, transform.forward, out hit, sensorLength * 2)) {
            Debug.DrawLine(sensorStartPos, hit.point, Color.white);
            // Only reacts to other bodies that have a Rigidbody; static obstacles are handled only
            // by the steering rays.
            if (hit.transform.GetComponent<Rigidbody>() && hit.transform != transform) {//soft collision avoidance
                Vector3 vel = GetComponent<Rigidbody>().velocity;
                if (vel.magnitude > 5f) {
                    Vector3 forwardVel = hit.rigidbody.velocity;
                    Vector3 velDif = vel - forwardVel;
                    float combinedBrake = 0;
                    // Each axis check adds (|own|+10)/(|other|+10)-1 when the car moves faster
                    // than the hit body in its own direction along that axis. Example: own x 20,
                    // other 10 gives 30/20-1=0.5, and a stopped body gives 30/10-1=2. The +10
                    // keeps the divisor from being zero. The term turns negative if the other body
                    // is faster along that axis in the opposite direction.
                    if (velDif.x > 0 && vel.x != 0 && vel.x > 0) {
                        combinedBrake += ((Mathf.Abs(vel.x) + 10) / (Mathf.Abs(forwardVel.x) + 10)) - 1;
                    }
                    if (velDif.x < 0 && vel.x != 0 && vel.x < 0) {
                        combinedBrake += ((Mathf.Abs(vel.x) + 10) / (Mathf.Abs(forwardVel.x) + 10)) - 1;
                    }
                    if (velDif.z > 0 && vel.z != 0 && vel.z > 0) {
                        combinedBrake += ((Mathf.Abs(vel.z) + 10) / (Mathf.Abs(forwardVel.z) + 10)) - 1;
                    }
                    if (velDif.z < 0 && vel.z != 0 && vel.z < 0) {
                        combinedBrake += ((Mathf.Abs(vel.z) + 10) / (Mathf.Abs(forwardVel.z) + 10)) - 1;
                    }
                    // Not clamped here, so brake can exceed 1 and throttle can drop below 0.
                    brakeInput += combinedBrake;
                    throttleInput -= combinedBrake;
                }
            }
        }

        //sensor right
        sensorStartPos += transform.right * frontSensorSide;
        if (Physics.Raycast(sensorStartPos, transform.forward, out hit, sensorLength)) {
            if (hit.transform.tag != "Terrain") {
                Vector3 hitVector = sensorStartPos - hit.point;
                // 0° means a surface facing the ray head-on, and values near 90° mean a grazing
                // hit.
                float hitAngle = Vector3.Angle(hitVector, hit.normal);
                Vector3 hitCross = Vector3.Cross(hitVector, hit.normal);
                float howMuch = 0;
                // The sign of the cross product's y tells which way the surface faces relative to
                // the ray; only one orientation counts as a hit and steers.
                if (hitCross.y > 0) {
                    sensorHits++;
                    // Under 55° the push is a full -0.8; above that it fades linearly to 0 at 90°,
                    // e.g. 72.5° gives -0.4.
                    if (hitAngle < 55)
                        howMuch -= 0.8f;
                    else
                        howMuch -= 0.8f * (1 - ((hitAngle - 55) / 35));

                    // Distance scaling: at 4 units of an 8-unit sensor the factor is 1-4/12≈0.67,
                    // and at full range it is about 0.33.
                    howMuch *= 1 - (hit.distance / (sensorLength * 1.5f));
                }
                // Adds whichever is further left, the path steering or the avoidance, so avoidance
                // never pulls the car right of its path steering.
                if (baseSteerInput < howMuch)
                    steerInput += baseSteerInput;
                else
                    steerInput += howMuch;
                Debug.DrawLine(sensorStartPos, hit.point, Color.white);
            }
        }

        //sensor front right
        if (Physics.Raycast(sensorStartPos, transform.forward + leftCornerRay, out hit, sensorLength)) {
            if (hit.transform.tag != "Terrain") {
                Vector3 hitVector = sensorStartPos - hit.point;
                float hitAngle = Vector3.Angle(hitVector, hit.normal);
                Vector3 hitCross = Vector3.Cross(hitVector, hit.normal);
                float howMuch = 0;
                // The diagonal rays count hits under 60°, push a weaker 0.1 that fades to 0 from
                // 45° to 60°, and ignore the cross-product side test.
                if (hitAngle < 60) {
                    sensorHits++;
                    if (hitAngle < 45)
                        howMuch -= 0.1f;
                    else
                        howMuch -= 0.1f * (1 - ((hitAngle - 45) / 15));
                    howMuch *= 1 - (hit.distance / (sensorLength * 1.5f));
                }
                if (baseSteerInput < howMuch)
                    steerInput += baseSteerInput;
                else
                    steerInput += howMuch;
                Debug.DrawLine(sensorStartPos, hit.point, Color.red);
            }
        }

        //sensor left
        sensorStartPos -= transform.right * frontSensorSide * 2;
        if (Physics.Raycast(sensorStartPos, transform.forward, out hit, sensorLength)) {
            if (hit.transform.tag != "Terrain") {
                Vector3 hitVector = sensorStartPos - hit.point;
                float hitAngle = Vector3.Angle(hitVector, hit.normal);
                Vector3 hitCross = Vector3.Cross(hitVector, hit.normal);
                float howMuch = 0;
                if (hitCross.y < 0) {
                    sensorHits++;
                    if (hitAngle < 55)
                        howMuch += 0.8f;
                    else
                        howMuch += 0.8f * (1 - ((hitAngle - 55) / 35));
                    howMuch *= 1 - (hit.distance / (sensorLength * 1.5f));
                }
                if (baseSteerInput > howMuch)
                    steerInput += baseSteerInput;
                else
                    steerInput += howMuch;
                Debug.DrawLine(sensorStartPos, hit.point, Color.white);
            }
        }

        //sensor front left
        if (Physics.Raycast(sensorStartPos, transform.forward + rightCornerRay, out hit, sensorLength)) {
            if (hit.transform.tag != "Terrain") {
                Vector3 hitVector = sensorStartPos - hit.point;
                float hitAngle = Vector3.Angle(hitVector, hit.normal);
                Vector3 hitCross = Vector3.Cross(hitVector, hit.normal);
                float howMuch = 0;
                if (hitAngle < 60) {
                    sensorHits++;
                    if (hitAngle < 45)
                        howMuch += 0.1f;
                    else
                        howMuch += 0.1f * (1 - ((hitAngle - 45) / 15));
                    howMuch *= 1 - (hit.distance / (sensorLength * 1.5f));
                }
                if (baseSteerInput > howMuch)
                    steerInput += baseSteerInput;
                else
                    steerInput += howMuch;
                Debug.DrawLine(sensorStartPos, hit.point, Color.red);
            }
        }

        // Side rays start level with the car's pivot, not the front offset.
        sensorStartPos = transform.position + transform.right * frontSensorSide;
        // Side rays start beside the centre and count toward sensorHits on any non-terrain hit.
        if (Physics.Raycast(sensorStartPos, transform.right, out hit, sensorLengthSideway)) {//adjust position left and right:
            if (hit.transform.tag != "Terrain") {
                Vector3 hitVector = sensorStartPos - hit.point;
                float hitAngle = Vector3.Angle(hitVector, hit.normal);
                Vector3 hitCross = Vector3.Cross(hitVector, hit.normal);
                float howMuch = 0;
                sensorHits++;
                // On the close-facing side the push grows with angle (30° gives -0.3); otherwise
                // it is a tiny nudge, at most -0.045 at 0°.
                if (hitCross.y < 0)
                    howMuch -= hitAngle * 0.01f;//move back left when close to right something!
                else
                    howMuch -= (45 / (hitAngle + 1)) * 0.001f;
                if (baseSteerInput < howMuch)
                    steerInput += baseSteerInput;
                else
                    steerInput += howMuch;
                Debug.DrawLine(sensorStartPos, hit.point, Color.red);
            }
        }
        sensorStartPos = transform.position - transform.right * frontSensorSide;

        if (Physics.Raycast(sensorStartPos, -transform.right, out hit, sensorLengthSideway)) {//adjust position left and right:
            if (hit.transform.tag != "Terrain") {
                Vector3 hitVector = sensorStartPos - hit.point;
                float hitAngle = Vector3.Angle(hitVector, hit.normal);
                Vector3 hitCross = Vector3.Cross(hitVector, hit.normal);
                float howMuch = 0;
                sensorHits++;
                if (hitCross.y > 0)
                    howMuch += hitAngle * 0.01f;//move back right when close to left something!
                else
                    howMuch += (45 / (hitAngle + 1)) * 0.001f;

                if (baseSteerInput > howMuch)
                    steerInput += baseSteerInput;
                else
                    steerInput += howMuch;
                Debug.DrawLine(sensorStartPos, hit.point, Color.red);
            }
        }
    }

    void Reversing() {
        // Below 2 units/s the slow timer builds up; any faster frame resets it, so the car must
        // stay slow for waitToReverse seconds in a row.
        if (GetComponent<Rigidbody>().velocity.magnitude < 2f && !reversing) {
            reverseTimer += Time.deltaTime;
            if (reverseTimer >= waitToReverse) {
                reverseTimer = 0;
                reversing = true;
            }
        }
        else if (!reversing)
            reverseTimer = 0;
        if (reversing) {
            // For reverseFor seconds, the brake is held at 1 with no throttle and steering is
            // mirrored.
            throttleInput = 0;
            brakeInput = 1;
            steerInput = -steerInput;
            reverseTimer += Time.deltaTime;
            if (reverseTimer >= reverseFor) {
                reverseTimer = 0;
                reversing = false;
            }
        }
    }
}
