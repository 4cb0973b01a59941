/*
 * Runs the Junk quest over Photon: each client asks the master on start whether the RV has been
 * spawned, and the master answers only the asker so its trigger gets hidden. SpawnCarBox and
 * SpawnBB network-instantiate a vehicle for the local player, aim the car camera at it and log an
 * analytics event; SpawnBB also registers the RV as CarSpawner's current clone and broadcasts that
 * it exists.
 */
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class JunkQuest : Photon.MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the last instance awakened; Shredder reaches SpawnCarBox through it.
    /// </summary>
    public static JunkQuest instance;
    public Transform carBoxSpawn;
    public GameObject bbtrigger;
    public bool bbSpawned;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        photonView.RPC("AskForQuest", PhotonTargets.MasterClient);
    }

    [PunRPC]
    public void AskForQuest(PhotonMessageInfo info)
    {
        // Only the master receives this, and it replies just to the sender; the master's own
        // bbSpawned is set by the All broadcast at the end of SpawnBB.
        if (bbSpawned)
        {
            photonView.RPC("CallBBSpawned", info.sender);
        }
    }

    [PunRPC]
    public void CallBBSpawned()
    {
        bbSpawned = true;
        bbtrigger.SetActive(false);
    }

    public void SpawnCarBox()
    {
        // Instantiated through Photon so every client in the room gets the box.
        var carBox = PhotonNetwork.Instantiate("CarBox", carBoxSpawn.position, carBoxSpawn.rotation, 0);
        CarCameras.instance.target = carBox.transform;
        CarCameras.instance.distanceMin = 7;
        CarCameras.instance.distanceMin = 7;
        CarCameras.instance.distance = 7;
        foreach (var x in UIObject.instance.btns)
        {
            x.SetActive(false);
        }
        // Integer Random.Range excludes its upper bound, so the launch force has x in [-180000,
        // -100000), y in [400000, 600000) and z in [80000, 150000), and each torque component lies
        // in [-5000, 5000).
        var xRand = UnityEngine.Random.Range(-180000, -100000);
        var yRand = UnityEngine.Random.Range(400000, 600000);
        var zRand = UnityEngine.Random.Range(80000, 150000);
        var xTorqueRand = UnityEngine.Random.Range(-5000, 5000);
        var yTorqueRand = UnityEngine.Random.Range(-5000, 5000);
        var zTorqueRand = UnityEngine.Random.Range(-5000, 5000);
        carBox.GetComponent<Rigidbody>().AddForce(new Vector3(xRand, yRand, zRand));
        carBox.GetComponent<Rigidbody>().AddTorque(new Vector3(xTorqueRand, yTorqueRand, zTorqueRand));
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
                                                .SetEventCategory("Quest")
                                                .SetEventAction("Junk")
                                                .SetEventLabel("SpawnCarBox"));
    }

    public void SpawnBB()
    {
        GetComponent<AudioSource>().Play();
        var BBcar = PhotonNetwork.Instantiate("BreakingBadRV", transform.position, transform.rotation, 0);
        CarCameras.instance.target = BBcar.transform;
        CarCameras.instance.distanceMin = 12;
        CarCameras.instance.distanceMin = 12;
        CarCameras.instance.height = 6;
        CarCameras.instance.pitchAngle = -2.5f;
        // Registering the RV as the clone lets Artefact and Shredder later find and destroy it
        // through CarSpawner.
        CarSpawner.instance.clone = BBcar;
        CarSpawner.instance._cloneMass = 1500;
        BBcar.GetComponent<CarDynamics>().skidmarks = Skidmarks.instance;
        // The RV's three controller components get their button textures, steering wheel and UI
        // camera from the shared UIObject.
        BBcar.GetComponent<MobileArrowCarController>().throttleButton.texture = UIObject.instance.setTouchThrottle;
        BBcar.GetComponent<MobileArrowCarController>().brakeButton.texture = UIObject.instance.setTouchBrake;
        BBcar.GetComponent<MobileArrowCarController>().handbrakeButton.texture = UIObject.instance.setTouchHandbrake;
        BBcar.GetComponent<MobileArrowCarController>().steerLeftButton.texture = UIObject.instance.setTouchLeft;
        BBcar.GetComponent<MobileArrowCarController>().steerRightButton.texture = UIObject.instance.setTouchRight;
        BBcar.GetComponent<MobileCarController>().throttleButton.texture = UIObject.instance.setAxThrottle;
        BBcar.GetComponent<MobileCarController>().brakeButton.texture = UIObject.instance.setAxBrake;
        BBcar.GetComponent<MobileCarController>().handbrakeButton.texture = UIObject.instance.setAxHandbrake;
        BBcar.GetComponent<WheelCarController>().throttleButton.texture = UIObject.instance.setWheelThrottle;
        BBcar.GetComponent<WheelCarController>().brakeButton.texture = UIObject.instance.setWheelBrake;
        BBcar.GetComponent<WheelCarController>().handbrakeButton.texture = UIObject.instance.setWheelHandbrake;
        BBcar.GetComponent<WheelCarController>().wheelButton = UIObject.instance.setWheelWheel;
        BBcar.GetComponent<WheelCarController>().cam = UIObject.instance.uiCam;
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
                                                .SetEventCategory("Quest")
                                                .SetEventAction("Junk")
                                                .SetEventLabel("SpawnBreakingBad"));
        // Sent to All, the caller included, so the master's bbSpawned becomes true and it can
        // answer later AskForQuest calls.
        photonView.RPC("CallBBSpawned", PhotonTargets.All);
    }
}
