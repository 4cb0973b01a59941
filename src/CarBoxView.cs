/*
 * Keeps a physics box in step across Photon: the owner writes local position, Euler rotation,
 * velocity and angular velocity each serialization pass, and other clients read them in that same
 * order and apply them to their copy.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class CarBoxView : Photon.MonoBehaviour
{
    private double tt = 0;
    private Rigidbody carRigidbody;
    private Vector3 pos = Vector3.zero;
    private Vector3 rot = Vector3.zero;
    private Vector3 vel = Vector3.zero;
    private Vector3 angVel = Vector3.zero;

    private void Awake()
    {
        carRigidbody = GetComponent<Rigidbody>();
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            pos = transform.localPosition;
            rot = transform.localRotation.eulerAngles;
            vel = carRigidbody.velocity;
            angVel = carRigidbody.angularVelocity;
            stream.Serialize(ref pos);
            stream.Serialize(ref rot);
            stream.Serialize(ref vel);
            stream.Serialize(ref angVel);
        }
        else
        {
            // A packet whose timestamp equals the last one applied is ignored.
            if (tt == info.timestamp) return;
            tt = info.timestamp;
            pos = Vector3.zero;
            rot = Vector3.zero;
            vel = Vector3.zero;
            angVel = Vector3.zero;
            stream.Serialize(ref pos);
            stream.Serialize(ref rot);
            stream.Serialize(ref vel);
            stream.Serialize(ref angVel);
            carRigidbody.velocity = vel;
            carRigidbody.angularVelocity = angVel;
            // Velocities are already applied; rotation is set only when every angle is finite, and
            // a NaN or infinite angle also leaves the position unchanged.
            if (float.IsNaN(rot.x) || float.IsNaN(rot.y) || float.IsNaN(rot.z)) return;
            if (float.IsInfinity(rot.x) || float.IsInfinity(rot.y) || float.IsInfinity(rot.z)) return;
            try
            {
                transform.localRotation = Quaternion.Euler(rot);
            }
            catch (Exception)
            {
            }
            // Unity's Vector3 equality fails when a component is NaN, so a NaN position compares
            // unequal to itself and is not applied.
            if (pos != pos) return;
            transform.localPosition = pos;
        }
    }
}
