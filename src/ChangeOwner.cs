/*
 * Hands this networked object's ownership to the owner of the nearest car: each client measures
 * distances, and the nearest car's owner takes over and tells all clients, which blocks further
 * changes until delay seconds pass.
 */
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(PhotonView))]
public class ChangeOwner : Photon.MonoBehaviour {

	public float delay;
	[HideInInspector]
	public List<LerpCar> listCars;
	private float timer;
	bool allowToChange = true;

	void Update () {
		listCars.RemoveAll(car => car == null);
		if(listCars.Count == 0)
			return;
		LerpCar nearestCar = listCars[0];

		float dist = Vector3.Distance(nearestCar.transform.position, this.transform.position);
		foreach (LerpCar car in listCars)
		{
			float tempDist = Vector3.Distance(car.transform.position, this.transform.position);
			if(tempDist < dist)
			{
				dist = tempDist;
				nearestCar = car;
			}
		}

		int nearestOwnerId = nearestCar.GetComponent<PhotonView>().owner.ID;
		if(allowToChange && PhotonNetwork.player.ID == nearestOwnerId && !this.photonView.isMine)
		{
			this.photonView.TransferOwnership(nearestOwnerId);
			this.photonView.RPC("OwnerChanged", PhotonTargets.AllBuffered);
		}

		// OwnerChanged resets the timer, so changes are allowed again only delay seconds after the
		// last transfer.
		timer += Time.deltaTime;
		if(timer >= delay)
		{
			allowToChange = true;
		}
	}

	[PunRPC]
	void OwnerChanged()
	{
		timer = 0;
		allowToChange = false;
	}

	public void AddToListCars(LerpCar lerp)
	{
		listCars.Add(lerp);
	}
}
