/*
 * Blinks the mesh's emission between white and black once per second while the object is enabled,
 * starting one second after enabling and stopping on disable.
 */
using UnityEngine;

public class Bomb : MonoBehaviour
{
    private bool turnOn = false;

    private void OnEnable()
    {
        InvokeRepeating("Blink", 1, 1);
    }

    private void OnDisable()
    {
        CancelInvoke("Blink");
    }

    void Blink()
    {
        if (!turnOn)
            GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", Color.white);
        else
            GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", Color.black);
        turnOn = !turnOn;
    }
}
