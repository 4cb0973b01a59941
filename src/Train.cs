/*
 * The train moves along x at velo and wraps back to zeroPos past x 500. Each second the master
 * client sends its x, and the other clients correct toward it.
 */
using UnityEngine;

public class Train : Photon.MonoBehaviour {

	public AudioSource horn;

	float hornTimeOut;
	Vector3 zeroPos = new Vector3(-450, 100, -192);
	float velo = 20;
	float dif;

	double lastSynch;

	// Use this for initialization
	void Start () {
		InvokeRepeating("SendData" , 1, 1);
	}
	
	// Update is called once per frame
	void Update () {
		if(hornTimeOut > 0){
			hornTimeOut -= Time.deltaTime;
		}
	}

	void FixedUpdate () {
		Vector3 vel = new Vector3(velo, 0, 0);

		if(PhotonNetwork.time - lastSynch < 1)
			vel.x += dif;

		GetComponent<Rigidbody>().velocity = vel;

		if(transform.position.x > 500){
			transform.position = zeroPos;
		}

		// Casts 50 units forward on layer 18 only and honks, then waits 3 seconds.
		if(hornTimeOut <= 0 && Physics.Raycast(transform.position + Vector3.up * 1, transform.forward, 50, 1 << 18))
		{
			horn.Play();
			hornTimeOut = 3;
		}
	}

	void SendData()
	{
		if(PhotonNetwork.isMasterClient){
			photonView.RPC("SetPosition", PhotonTargets.Others, transform.position.x);
		}
	}

	[PunRPC]
	public void SetPosition(float x, PhotonMessageInfo info)
	{
		// NaN is the only value that is unequal to itself.
		if(x != x) return; // if NaN

		lastSynch = info.timestamp;

		double latency = PhotonNetwork.time - lastSynch;

		// Extrapolates by latency: x 100 after 0.1 s gives 102. Past 500 it wraps, so 505 becomes
		// -445.
		float nx = x + (velo * (float)latency);

		if(nx > 500) nx = zeroPos.x + (nx - 500);

		dif = nx - transform.position.x;

		// A gap above 3 snaps to the raw received x. Smaller gaps are added to velocity for one
		// second.
		if(Mathf.Abs(dif) > 3){
			transform.position = new Vector3(x, zeroPos.y, zeroPos.z);
			dif = 0;
		} 
	}
}
