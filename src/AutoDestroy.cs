/*
 * Destroys its own GameObject five seconds after Start through a delayed Invoke.
 */
using System;
using UnityEngine;

public class AutoDestroy : MonoBehaviour
{
    private void Start()
    {
        base.Invoke("DoIt", 5f);
    }

    private void DoIt()
    {
        UnityEngine.Object.Destroy(base.gameObject);
    }
}
