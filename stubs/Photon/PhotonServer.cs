// Stand-in for Photon PUN: the host's and tests' hand on the local server, where the other players live.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonServer // stand-in only
{
    /// <summary>While true the server sends nothing: the connection stays open but no data arrives.</summary>
    public static bool Silent; // stand-in only

    static double serverBase, deviceBase;
    static float clockRate = 1;

    /// <summary>How fast the server's clock runs against the device's (1: together); from now on.</summary>
    public static float ClockRate // stand-in only
    {
        get { return clockRate; }
        set { serverBase = ServerSeconds; deviceBase = Time.realtimeSinceStartup; clockRate = value; }
    }

    internal static double ServerSeconds { get { return serverBase + (Time.realtimeSinceStartup - deviceBase) * clockRate; } }

    internal static void ResetClock()
    {
        serverBase = deviceBase = 0;
        clockRate = 1;
    }

    /// <summary>An RPC that went to Others, to the master client when remote, or to a remote player.</summary>
    public class Rpc // stand-in only
    {
        public PhotonView view;
        public string method;
        public PhotonTargets target;
        public PhotonPlayer player;
        public object[] args;
    }

    /// <summary>Opens another player's room: `players` remote players "Player1".. with IDs from 1, the first is master;
    /// player i with userIds[i] and playerProperties[i] as its own client publishes them (none where not given).</summary>
    public static Room OpenRoom(string name, int maxPlayers, Hashtable properties = null, int players = 1, bool visible = true, bool open = true,
        string[] userIds = null, Hashtable[] playerProperties = null) // stand-in only
    {
        var room = new Room(name, new RoomOptions { MaxPlayers = (byte)maxPlayers, IsVisible = visible, IsOpen = open, customRoomProperties = properties });
        for (int i = 0; i < players; i++)
        {
            var player = new PhotonPlayer(false, room.nextActorId++, null);
            player.name = "Player" + player.ID;
            if (userIds != null && i < userIds.Length) player.userIdField = userIds[i];
            if (playerProperties != null && i < playerProperties.Length && playerProperties[i] != null) PhotonPlayer.Merge(player.customProperties, playerProperties[i]);
            room.players.Add(player);
        }
        room.masterClientId = players > 0 ? 1 : 0;
        PhotonNetwork.rooms.Add(room);
        if (PhotonNetwork.insideLobby) PhotonNetwork.Callback("OnReceivedRoomListUpdate");
        return room;
    }

    /// <summary>A remote player joins the current room at once; OnPhotonPlayerConnected follows.</summary>
    public static PhotonPlayer AddPlayer(string name, string userId = null, Hashtable properties = null) // stand-in only
    {
        Room room = PhotonNetwork.room;
        var player = new PhotonPlayer(false, room.nextActorId++, name) { userIdField = userId };
        if (properties != null) PhotonPlayer.Merge(player.customProperties, properties);
        room.players.Add(player);
        PhotonNetwork.Callback("OnPhotonPlayerConnected", player);
        return player;
    }

    /// <summary>A remote player leaves the current room at once; OnMasterClientSwitched (when it was master), then OnPhotonPlayerDisconnected follow.</summary>
    public static void RemovePlayer(PhotonPlayer player) // stand-in only
    {
        Room room = PhotonNetwork.room;
        if (!room.players.Remove(player)) return;
        if (room.masterClientId == player.ID)
        {
            room.masterClientId = PhotonNetwork.LowestId(room);
            PhotonNetwork.Callback("OnMasterClientSwitched", PhotonPlayer.Find(room.masterClientId));
        }
        PhotonNetwork.Callback("OnPhotonPlayerDisconnected", player);
    }

    /// <summary>An RPC from a remote player, run at the next Step on the view's [PunRPC] methods with info.sender = sender.</summary>
    public static void DeliverRpc(PhotonView view, PhotonPlayer sender, string method, params object[] args) // stand-in only
    {
        object[] parameters = args ?? new object[0];
        PhotonNetwork.Incoming(() => PhotonNetwork.ExecuteRpc(view, method, parameters, sender));
    }

    /// <summary>A serialize update from a remote player: at the next Step the view's observed components read these values.</summary>
    public static void DeliverSerialize(PhotonView view, PhotonPlayer sender, params object[] values) // stand-in only
    {
        PhotonNetwork.Incoming(() => PhotonNetwork.Serialize(view, new PhotonStream(false, values), sender));
    }

    /// <summary>The RPCs recorded since the last call, then cleared.</summary>
    public static List<Rpc> TakeRpcs() // stand-in only
    {
        var taken = new List<Rpc>(PhotonNetwork.sentRpcs);
        PhotonNetwork.sentRpcs.Clear();
        return taken;
    }

    /// <summary>What PhotonNetwork.GetPing() answers (ms).</summary>
    public static void SetPing(int ms) // stand-in only
    {
        PhotonNetwork.ping = ms;
    }

    /// <summary>A user of that UserId is online (in roomName when given) or offline, for FindFriends.</summary>
    public static void SetFriend(string userId, bool online, string roomName = null) // stand-in only
    {
        if (online) PhotonNetwork.onlineUsers[userId] = roomName;
        else PhotonNetwork.onlineUsers.Remove(userId);
    }
}
