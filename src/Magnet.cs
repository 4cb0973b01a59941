/*
 * While active, each physics step pulls every carBody collider on layer 17 within radius toward
 * this object with an inverse-square force.
 */
using UnityEngine;

public class Magnet : MonoBehaviour
{
    public float radius = 8f;
    public float factor = 400000f;
    public bool active = false;
    private int layerMask;

    // Use this for initialization
    void Start()
    {
        layerMask = 1 << 17;
    }

    void FixedUpdate()
    {
        if (!active) return;
        var hitColliders = Physics.OverlapSphere(transform.position, radius, layerMask);
        for (var i = 0; i < hitColliders.Length; i++)
        {
            if (hitColliders[i].gameObject.tag == "carBody")
            {
                var vec = transform.position - hitColliders[i].transform.position;
                // At 4 units away the pull is 400000 / 16 = 25000 along the unit direction;
                // CarSpawner's time is reset for each car caught.
                hitColliders[i].GetComponentInParent<Rigidbody>().AddForce(vec.normalized * factor / vec.sqrMagnitude);
                print(vec.normalized * factor / vec.sqrMagnitude);
                CarSpawner.instance.time = 0;
            }
        }
    }
}
