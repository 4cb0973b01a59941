/*
 * Destructible block shared over the network. Each client counts down its own copy of a 120-second
 * timer and applies damage that arrives by RPC. The owner destroys the object when the timer runs
 * out or health falls to zero. Non-owner copies ask the owner for its timer and damage on start,
 * and health at 25 or below swaps in the damaged model.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class Block : Photon.MonoBehaviour {

    public GameObject block;
    public GameObject damagedBlock;

    private ObscuredFloat lastCollision;
    private ObscuredFloat destructTimer = 120f;
    /// <summary>
    /// Guards both Die requests, so each client asks the owner to destroy the block at most once.
    /// </summary>
    private ObscuredBool rpcsent = false;
    public float health = 50;

    void Start () {
        if (!photonView.isMine)
        {
            print("Asking for DestructTime");
            photonView.RPC("AskForDestructTime", photonView.owner, PhotonNetwork.player);
        }
	}
	
    void Update () {
        destructTimer -= Time.deltaTime;

        if ((float)destructTimer <= 0f && !rpcsent)
        {
            photonView.RPC("Die", photonView.owner);
            rpcsent = true;
        }
	}

    void OnCollisionEnter(Collision col)
    {
        if (col.collider.tag.Equals("Car") && col.collider.GetComponentInParent<PhotonView>() && col.collider.GetComponentInParent<PhotonView>().isMine && !col.collider.GetComponentInParent<LerpCar>().isCop && lastCollision + 2f < Time.realtimeSinceStartup)
        {
            // Impact strength is the car's last velocity along the contact normal times its block
            // power. For example, 8 along the normal with power 1.5 gives 12, which passes the
            // threshold of 10. The 2-second gap in real time keeps one crash from counting twice.
            float cn = Vector3.Dot(col.collider.GetComponentInParent<LerpCar>().lastVelocity, col.contacts[0].normal);
            cn *= col.collider.GetComponentInParent<LerpCar>().blockpower;
            if (cn > 10f)
            {
                lastCollision = Time.realtimeSinceStartup;
                photonView.RPC("SubstructHealth", PhotonTargets.All, cn);
            }
        }
        if (col.collider.tag.Equals("Train"))
            photonView.RPC("SubstructHealth", PhotonTargets.All, 100f);
    }

    [PunRPC]
    public void Die()
    {
        PhotonNetwork.RemoveRPCs(photonView);
        PhotonNetwork.Destroy(gameObject);
    }

    [PunRPC]
    public void AskForDestructTime(PhotonPlayer player)
    {
        // Replies only once more than 5 seconds have run. Lost health is replayed as a single hit,
        // so the asker's copy ends at the same value.
        if ((float)destructTimer < 115f)
            photonView.RPC("SetDestructTime", player, (float)destructTimer);
        if (health < 50f)
            photonView.RPC("SubstructHealth", player, 50f - health);
    }

    [PunRPC]
    public void SetDestructTime(float time)
    {
        destructTimer = time;
    }

    [PunRPC]
    public void SubstructHealth(float damage)
    {
        health -= damage;
        if (health <= 0f && !rpcsent)
        {
            photonView.RPC("Die", photonView.owner);
            rpcsent = true;
        }
        if (health <= 25f && health > 0f)
        {
            block.SetActive(false);
            damagedBlock.SetActive(true);
        }
    }
}
