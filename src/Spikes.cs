/*
 * A dropped spike that removes itself after 5 seconds, or on first contact with the body of a
 * locally owned non-cop car, whose tyres it punctures.
 */
using UnityEngine;

public class Spikes : MonoBehaviour {
    float destructTimer = 5f;

    private void Update()
    {
        destructTimer -= Time.deltaTime;
        if (destructTimer <= 0f)
        {
            Destroy(gameObject);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // The isMine check means only the client that owns the car applies the puncture and
        // destroys the spike.
        if (other.tag == "carBody" && other.GetComponentInParent<PhotonView>() && other.GetComponentInParent<PhotonView>().isMine && !other.GetComponentInParent<LerpCar>().isCop)
        {
            other.GetComponentInParent<LerpCar>().TirePuncture();
            Destroy(gameObject);
        }
    }
}
