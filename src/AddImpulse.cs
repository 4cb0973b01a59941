/*
 * When a Car-tagged object hits this one, it pushes this body with an impulse equal to the car's
 * velocity, scaled by horizontalImpulse on x and z and by verticalImpulse on y.
 */
using UnityEngine;

public class AddImpulse : MonoBehaviour
{
    public int horizontalImpulse;
    public int verticalImpulse;

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Car")
        {
            Vector3 velocity = collision.gameObject.GetComponent<Rigidbody>().velocity;
            Vector3 force = new Vector3(velocity.x * horizontalImpulse, velocity.y * verticalImpulse, velocity.z * horizontalImpulse);
            base.gameObject.GetComponent<Rigidbody>().AddForce(force, ForceMode.Impulse);
        }
    }
}
