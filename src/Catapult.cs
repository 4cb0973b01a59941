/*
 * Plays out a networked catapult shot. StartFire sends a Fire RPC to all clients, and each client
 * spins the body about x until Reset runs five seconds later and restores the start rotation.
 */
using UnityEngine;

public class Catapult : Photon.MonoBehaviour
{
	public Transform platform;
	private Vector3 startRotation;
	private float strength = 1;

	public bool isMoving = false;
	/// <summary>
	/// Set locally before the RPC comes back, so DartsTrigger cannot start a second shot in that
	/// gap.
	/// </summary>
	public bool rpcSent = false;

	// Use this for initialization
	void Start ()
	{
		startRotation = transform.rotation.eulerAngles;
	}

	public void StartFire(float st)
	{	
		print("Shooting with strength " + st);
		photonView.RPC("Fire", PhotonTargets.All, st);
		rpcSent = true;
	}

	[PunRPC]
	public void Fire(float st)
	{
		strength = st;
		isMoving = true;
		GetComponent<AudioSource>().Play();
		Invoke("Reset", 5);
	}

	void Reset()
	{
		isMoving = rpcSent = false;
		transform.rotation = Quaternion.Euler(startRotation);
	}

	// Update is called once per frame
	void Update () 
	{
		if(isMoving)
		{
			// The body turns at minus strength while the x Euler reading is above 300, then it
			// stops.
			if(transform.rotation.eulerAngles.x > 300)
			{
				GetComponent<Rigidbody>().angularVelocity = new Vector3(-1 * strength, 0, 0);
			}
			else
			{
				GetComponent<Rigidbody>().angularVelocity = new Vector3(0, 0, 0);
			}
		}
		else
		{
			GetComponent<Rigidbody>().angularVelocity = new Vector3(0, 0, 0);
		}
	}
}
