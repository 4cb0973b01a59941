// Stand-in for Photon PUN: network views, their RPCs and ownership, run on the local server.
using System.Collections.Generic;
using UnityEngine;

public class PhotonView : UnityEngine.MonoBehaviour
{
    public const int MAX_VIEW_IDS = 1000;

    [SerializeField] int viewIdField;
    public int ownerId;
    public List<Component> ObservedComponents;

    public int viewID { get { return viewIdField; } set { viewIdField = value; } }

    /// <summary>The player who instantiated it (viewID / 1000); 0 for a scene view.</summary>
    public int CreatorActorNr { get { return viewIdField / MAX_VIEW_IDS; } }
    public bool isSceneView { get { return CreatorActorNr == 0; } }
    public PhotonPlayer owner { get { return PhotonPlayer.Find(ownerId); } }

    /// <summary>Owned by the local player; a view without an owner in the room belongs to the master client.</summary>
    public bool isMine
    {
        get { return ownerId == PhotonNetwork.player.ID || (owner == null && PhotonNetwork.isMasterClient); }
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.SendRpc(this, methodName, target, null, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        PhotonNetwork.SendRpc(this, methodName, PhotonTargets.All, targetPlayer, parameters);
    }

    public void TransferOwnership(PhotonPlayer newOwner)
    {
        TransferOwnership(newOwner == null ? 0 : newOwner.ID);
    }

    /// <summary>Takes effect at once; OnOwnershipTransfered(view, new owner, old owner) follows.</summary>
    public void TransferOwnership(int newOwnerId)
    {
        PhotonPlayer oldOwner = owner;
        ownerId = newOwnerId;
        PhotonNetwork.Callback("OnOwnershipTransfered", (object)new object[] { this, owner, oldOwner });
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        PhotonView pvCache;

        public PhotonView photonView
        {
            get
            {
                if (pvCache == null) pvCache = GetComponent<PhotonView>();
                return pvCache;
            }
        }
    }
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public readonly PhotonView photonView;

    internal PhotonMessageInfo(PhotonPlayer player, double time, PhotonView view)
    {
        sender = player;
        timestamp = time;
        photonView = view;
    }
}

public class PhotonStream
{
    readonly bool write;
    readonly List<object> data = new List<object>();
    int readPos;

    internal PhotonStream(bool isWrite, object[] incoming)
    {
        write = isWrite;
        if (incoming != null) data.AddRange(incoming);
    }

    public bool isWriting { get { return write; } }

    /// <summary>Writes the value, or reads the next one into it (left as is past the end).</summary>
    public void Serialize<T>(ref T value)
    {
        if (write) data.Add(value);
        else if (readPos < data.Count) value = (T)data[readPos++];
    }
}
