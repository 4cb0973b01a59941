// Stand-in for Photon PUN: PhotonNetwork as a client of one local in-process server (rooms, players, RPCs, views).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public static class PhotonNetwork
{
    // The server: every room of this process, the other players in them, users who are online elsewhere.
    internal static readonly List<Room> rooms = new List<Room>();
    internal static readonly Dictionary<string, string> onlineUsers = new Dictionary<string, string>();
    internal static readonly List<PhotonServer.Rpc> sentRpcs = new List<PhotonServer.Rpc>();
    internal static int ping;

    // The client.
    static PhotonPlayer localPlayer = new PhotonPlayer(true, -1, string.Empty);
    static ClientState state = ClientState.PeerCreated;
    static bool isConnected, inLobby, offline;
    static Room currentRoom;
    static int lastViewSubId;
    static bool queueRunning = true;
    static readonly List<Action> held = new List<Action>();
    internal static int lastReceive;

    public static bool autoJoinLobby = true;
    /// <summary>
    /// Nothing in this class reads these send settings, whereas in PUN they set how often updates
    /// and serialization go out.
    /// </summary>
    public static int sendRate = 20;
    public static int sendRateOnSerialize = 10;
    public static int unreliableCommandsLimit = 10;
    public static AuthenticationValues AuthValues { get; set; }
    public static List<FriendInfo> Friends { get; private set; }
    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

    internal static void ResetStandIn()
    {
        rooms.Clear();
        onlineUsers.Clear();
        sentRpcs.Clear();
        ping = 0;
        localPlayer = new PhotonPlayer(true, -1, string.Empty);
        state = ClientState.PeerCreated;
        isConnected = inLobby = offline = false;
        currentRoom = null;
        lastViewSubId = 0;
        queueRunning = true;
        held.Clear();
        lastReceive = 0;
        PhotonServer.Silent = false;
        PhotonServer.ResetClock();
        autoJoinLobby = true;
        sendRate = 20;
        sendRateOnSerialize = 10;
        unreliableCommandsLimit = 10;
        AuthValues = null;
        Friends = null;
    }

    // ---- connection ----

    public static bool connected { get { return isConnected; } }
    public static bool insideLobby { get { return inLobby; } }
    public static ClientState connectionStateDetailed
    {
        get { return offline ? (currentRoom != null ? ClientState.Joined : ClientState.ConnectedToMaster) : state; }
    }

    public static string playerName
    {
        get { return localPlayer.name; }
        set { localPlayer.name = value; }
    }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (isConnected || state == ClientState.ConnectingToMasterserver) return false;
        state = ClientState.ConnectingToMasterserver;
        Incoming(() =>
        {
            if (state != ClientState.ConnectingToMasterserver) return;
            isConnected = true;
            ArriveOnMaster();
        });
        return true;
    }

    /// <summary>On the master server: OnConnectedToMaster, then the lobby when autoJoinLobby.</summary>
    static void ArriveOnMaster()
    {
        state = ClientState.ConnectedToMaster;
        EngineHost.Broadcast("OnConnectedToMaster");
        if (autoJoinLobby) EnterLobby();
    }

    /// <summary>Joined the lobby; a room request still pending (Joining) goes on.</summary>
    static void EnterLobby()
    {
        inLobby = true;
        if (state != ClientState.Joining) state = ClientState.JoinedLobby;
        EngineHost.Broadcast("OnJoinedLobby");
        EngineHost.Broadcast("OnReceivedRoomListUpdate");
    }

    public static bool JoinLobby()
    {
        if (!isConnected || offline || currentRoom != null) return false;
        Incoming(() => { if (isConnected && currentRoom == null) EnterLobby(); });
        return true;
    }

    public static void Disconnect()
    {
        if (offline)
        {
            offlineMode = false;
            return;
        }
        if (!isConnected && state != ClientState.ConnectingToMasterserver) return;
        if (currentRoom != null) LeaveServerRoom(currentRoom);
        currentRoom = null;
        localPlayer.actorID = -1;
        isConnected = inLobby = false;
        state = ClientState.Disconnected;
        Callback("OnDisconnectedFromPhoton");
    }

    /// <summary>True: connected at once to nobody, OnConnectedToMaster; rooms are local. False: OnDisconnectedFromPhoton.</summary>
    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            if (value == offline || (value && isConnected)) return;
            offline = value;
            isConnected = value;
            currentRoom = null;
            localPlayer.actorID = -1;
            state = value ? ClientState.ConnectedToMaster : ClientState.Disconnected;
            Callback(value ? "OnConnectedToMaster" : "OnDisconnectedFromPhoton");
        }
    }

    public static bool isMessageQueueRunning
    {
        get { return queueRunning; }
        set
        {
            queueRunning = value;
            if (!value) return;
            var waiting = held.ToArray();
            held.Clear();
            foreach (var action in waiting) Incoming(action);
        }
    }

    /// <summary>
    /// Returns whatever ping holds, 0 after a reset, instead of a round-trip time measured to the
    /// server as in PUN.
    /// </summary>
    public static int GetPing() { return ping; }

    /// <summary>
    /// Does nothing here, whereas in PUN it asks the server for its time so that ServerTimestamp
    /// can be synchronised.
    /// </summary>
    public static void FetchServerTimestamp() { }

    /// <summary>Server time in ms: the engine's real-time clock, at PhotonServer.ClockRate.</summary>
    public static int ServerTimestamp { get { return (int)(PhotonServer.ServerSeconds * 1000.0); } }
    public static double time { get { return (uint)ServerTimestamp / 1000.0; } }

    public static int countOfPlayers
    {
        get
        {
            if (!isConnected || offline) return 0;
            int count = 1 + onlineUsers.Count;
            foreach (var r in rooms)
                foreach (var p in r.players)
                    if (!p.isLocal) count++;
            return count;
        }
    }

    // ---- rooms ----

    public static Room room { get { return currentRoom; } }
    public static bool inRoom { get { return connectionStateDetailed == ClientState.Joined; } }
    public static PhotonPlayer player { get { return localPlayer; } }
    public static PhotonPlayer masterClient
    {
        get { return offline ? (currentRoom != null ? localPlayer : null) : currentRoom == null ? null : PhotonPlayer.Find(currentRoom.masterClientId); }
    }
    public static bool isMasterClient
    {
        get { return offline || (currentRoom != null && currentRoom.masterClientId == localPlayer.ID); }
    }

    public static PhotonPlayer[] playerList
    {
        get { return currentRoom == null ? new[] { localPlayer } : currentRoom.players.ToArray(); }
    }

    public static PhotonPlayer[] otherPlayers
    {
        get { return currentRoom == null ? new PhotonPlayer[0] : currentRoom.players.FindAll(p => !p.isLocal).ToArray(); }
    }

    /// <summary>The visible rooms of the server.</summary>
    public static RoomInfo[] GetRoomList()
    {
        if (!isConnected || offline) return new RoomInfo[0];
        return rooms.FindAll(r => r.visible).ToArray();
    }

    internal static Room FindRoom(string roomName)
    {
        return rooms.Find(r => r.name == roomName);
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (offline)
        {
            if (currentRoom != null) return false;
            EnterOfflineRoom(roomName, roomOptions);
            return true;
        }
        if (!isConnected || currentRoom != null || state == ClientState.Joining) return false;
        state = ClientState.Joining;
        string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
        Incoming(() =>
        {
            if (state != ClientState.Joining) return;
            if (FindRoom(name) != null)
            {
                state = inLobby ? ClientState.JoinedLobby : ClientState.ConnectedToMaster;
                EngineHost.Broadcast("OnPhotonCreateRoomFailed", (object)new object[] { (short)32766, "A game with the specified id already exist." });
                return;
            }
            var created = new Room(name, roomOptions);
            rooms.Add(created);
            Enter(created);
            EngineHost.Broadcast("OnCreatedRoom");
            EngineHost.Broadcast("OnJoinedRoom");
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (offline)
        {
            if (currentRoom != null) return false;
            EnterOfflineRoom(roomName, null);
            return true;
        }
        if (!isConnected || currentRoom != null || state == ClientState.Joining) return false;
        state = ClientState.Joining;
        Incoming(() =>
        {
            if (state != ClientState.Joining) return;
            Room target = FindRoom(roomName);
            object[] failure = target == null ? new object[] { (short)32758, "Game does not exist" }
                : !target.open ? new object[] { (short)32764, "Game closed" }
                : target.maxPlayers > 0 && target.players.Count >= target.maxPlayers ? new object[] { (short)32765, "Game full" }
                : null;
            if (failure != null)
            {
                state = inLobby ? ClientState.JoinedLobby : ClientState.ConnectedToMaster;
                EngineHost.Broadcast("OnPhotonJoinRoomFailed", (object)failure);
                return;
            }
            Enter(target);
            EngineHost.Broadcast("OnJoinedRoom");
        });
        return true;
    }

    /// <summary>The local player joins with the next free actor number; master when the room is empty.</summary>
    static void Enter(Room target)
    {
        localPlayer.actorID = target.nextActorId++;
        if (target.players.Count == 0) target.masterClientId = localPlayer.actorID;
        target.players.Add(localPlayer);
        currentRoom = target;
        inLobby = false;
        state = ClientState.Joined;
    }

    static void EnterOfflineRoom(string roomName, RoomOptions roomOptions)
    {
        currentRoom = new Room(roomName ?? "offline room", roomOptions);
        Enter(currentRoom);
        Callback("OnCreatedRoom");
        Callback("OnJoinedRoom");
    }

    public static bool LeaveRoom()
    {
        if (currentRoom == null) return false;
        if (offline)
        {
            currentRoom = null;
            localPlayer.actorID = -1;
            Callback("OnLeftRoom");
            return true;
        }
        state = ClientState.Leaving;
        Room left = currentRoom;
        Incoming(() =>
        {
            if (currentRoom != left) return;
            LeaveServerRoom(left);
            currentRoom = null;
            localPlayer.actorID = -1;
            EngineHost.Broadcast("OnLeftRoom");
            ArriveOnMaster();
        });
        return true;
    }

    /// <summary>Server side of the local player leaving: the master passes on, an empty room closes.</summary>
    static void LeaveServerRoom(Room left)
    {
        left.players.Remove(localPlayer);
        if (left.players.Count == 0) rooms.Remove(left);
        else if (left.masterClientId == localPlayer.ID) left.masterClientId = LowestId(left);
    }

    internal static int LowestId(Room r)
    {
        int lowest = int.MaxValue;
        foreach (var p in r.players) lowest = Math.Min(lowest, p.ID);
        return lowest;
    }

    // ---- friends ----

    /// <summary>OnUpdatedFriendList follows with Friends: online when a user of that id is connected, in a room when its player is.</summary>
    public static bool FindFriends(string[] friendsToFind)
    {
        if (!isConnected || offline || friendsToFind == null) return false;
        Incoming(() =>
        {
            var found = new List<FriendInfo>();
            foreach (string id in friendsToFind)
            {
                var info = new FriendInfo { Name = id, Room = string.Empty };
                string roomName;
                if (onlineUsers.TryGetValue(id, out roomName))
                {
                    info.IsOnline = true;
                    info.Room = roomName ?? string.Empty;
                }
                foreach (var r in rooms)
                    foreach (var p in r.players)
                        if (!p.isLocal && p.UserId == id)
                        {
                            info.IsOnline = true;
                            info.Room = r.name;
                        }
                found.Add(info);
            }
            Friends = found;
            EngineHost.Broadcast("OnUpdatedFriendList");
        });
        return true;
    }

    // ---- views ----

    /// <summary>Clones the prefab registered in Resources; its PhotonViews get new ids owned by the local player.</summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        // The group argument is ignored and no instantiation event goes to other players, whereas
        // PUN sends one so every client creates the object in that interest group.
        if (currentRoom == null) return null;
        var prefab = Resources.Load(prefabName) as GameObject;
        if (prefab == null) return null;
        PhotonView[] prefabViews = prefab.GetComponentsInChildren<PhotonView>(true);
        var ids = new int[prefabViews.Length];
        var owners = new int[prefabViews.Length];
        for (int i = 0; i < prefabViews.Length; i++)
        {
            ids[i] = prefabViews[i].viewID;
            owners[i] = prefabViews[i].ownerId;
            prefabViews[i].viewID = localPlayer.ID * PhotonView.MAX_VIEW_IDS + (++lastViewSubId);
            prefabViews[i].ownerId = localPlayer.ID;
        }
        var clone = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
        PhotonView[] views = clone.GetComponentsInChildren<PhotonView>(true);
        for (int i = 0; i < prefabViews.Length; i++)
        {
            if (i < views.Length)
            {
                views[i].viewID = prefabViews[i].viewID;
                views[i].ownerId = localPlayer.ID;
            }
            prefabViews[i].viewID = ids[i];
            prefabViews[i].ownerId = owners[i];
        }
        return clone;
    }

    public static void Destroy(GameObject targetGo)
    {
        // Only destroys the local GameObject, with no ownership check and nothing sent, whereas
        // PUN's Destroy also tells the other clients, removes the object's buffered RPCs and
        // refuses objects the client does not control.
        if (targetGo != null) UnityEngine.Object.Destroy(targetGo);
    }

    /// <summary>Destroys the objects the player instantiated.</summary>
    public static void DestroyPlayerObjects(PhotonPlayer targetPlayer)
    {
        // There is no check that the local player is the master client or the target, which PUN
        // requires before destroying another player's objects, and nothing is sent to other
        // clients.
        if (targetPlayer == null) return;
        foreach (var view in AllViews())
        {
            if (view.isSceneView || view.CreatorActorNr != targetPlayer.ID) continue;
            Transform top = view.transform;
            for (Transform t = top.parent; t != null; t = t.parent)
            {
                var above = t.GetComponent<PhotonView>();
                if (above != null && above.CreatorActorNr == targetPlayer.ID) top = t;
            }
            UnityEngine.Object.Destroy(top.gameObject);
        }
    }

    // Nothing is buffered on this server (the other players run no code), so there is nothing to remove.
    public static void RemoveRPCs(PhotonView targetPhotonView) { }
    public static void RemoveRPCs(PhotonPlayer targetPlayer) { }

    static PhotonView[] AllViews()
    {
        return UnityEngine.Object.FindObjectsOfType(typeof(PhotonView)) as PhotonView[] ?? new PhotonView[0];
    }

    /// <summary>To All, AllBuffered, AllViaServer, the local player or the local master: runs at once. Else recorded.</summary>
    internal static void SendRpc(PhotonView view, string methodName, PhotonTargets target, PhotonPlayer targetPlayer, object[] parameters)
    {
        if (currentRoom == null) return;
        object[] args = parameters ?? new object[0];
        // Nothing is buffered for players who join later, unlike PUN's buffered targets.
        bool local = targetPlayer != null ? targetPlayer == localPlayer
            : target == PhotonTargets.MasterClient ? isMasterClient
            : target != PhotonTargets.Others;
        if (local)
            ExecuteRpc(view, methodName, args, localPlayer);
        else
            sentRpcs.Add(new PhotonServer.Rpc
            {
                view = view, method = methodName, target = target,
                player = targetPlayer ?? (target == PhotonTargets.MasterClient ? masterClient : null), args = args
            });
    }

    /// <summary>Calls the [PunRPC] methods of that name and parameter count on every component of the view's GameObject.</summary>
    internal static void ExecuteRpc(PhotonView view, string methodName, object[] args, PhotonPlayer sender)
    {
        var info = new PhotonMessageInfo(sender, time, view);
        foreach (var component in view.GetComponents<UnityEngine.MonoBehaviour>())
        {
            var seen = new HashSet<MethodInfo>();
            for (Type type = component.GetType(); type != null && type != typeof(UnityEngine.MonoBehaviour); type = type.BaseType)
            {
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name != methodName || !Attribute.IsDefined(method, typeof(PunRPC)) || !seen.Add(method.GetBaseDefinition()))
                        continue;
                    ParameterInfo[] declared = method.GetParameters();
                    object[] callArgs;
                    // Methods are matched by name and parameter count only, and argument types are
                    // not checked as PUN checks them, so a mismatched type throws from
                    // MethodInfo.Invoke instead of being skipped.
                    if (declared.Length == args.Length) callArgs = args;
                    else if (declared.Length == args.Length + 1 && declared[args.Length].ParameterType == typeof(PhotonMessageInfo))
                    {
                        callArgs = new object[args.Length + 1];
                        args.CopyTo(callArgs, 0);
                        callArgs[args.Length] = info;
                    }
                    else continue;
                    Invoke(method, component, callArgs);
                }
            }
        }
    }

    static void Invoke(MethodInfo method, object target, object[] args)
    {
        try
        {
            method.Invoke(target, args);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
    }

    /// <summary>Calls OnPhotonSerializeView(stream, info) on the view's observed MonoBehaviours.</summary>
    internal static void Serialize(PhotonView view, PhotonStream stream, PhotonPlayer sender)
    {
        if (view.ObservedComponents == null) return;
        var info = new PhotonMessageInfo(sender, time, view);
        foreach (var component in view.ObservedComponents)
        {
            if (component == null) continue;
            MethodInfo method = component.GetType().GetMethod("OnPhotonSerializeView",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new[] { typeof(PhotonStream), typeof(PhotonMessageInfo) }, null);
            // Only components that have an OnPhotonSerializeView method are written, whereas PUN
            // itself serializes an observed Transform, Rigidbody or Rigidbody2D, which this stub
            // skips.
            if (method != null) Invoke(method, component, new object[] { stream, info });
        }
    }

    /// <summary>Each Step in an online room: the locally owned views write their observed components.</summary>
    internal static void StepStandIn()
    {
        // Serialization runs on every Step regardless of sendRateOnSerialize, and each written
        // stream is dropped afterwards because no other client receives it.
        if (currentRoom == null || offline) return;
        foreach (var view in AllViews())
            if (view != null && view.gameObject.activeInHierarchy && view.isMine)
                Serialize(view, new PhotonStream(true, null), localPlayer);
    }

    // ---- the incoming queue ----

    /// <summary>What the server sends: runs at the next Step, or when the message queue runs again.</summary>
    internal static void Incoming(Action action)
    {
        EngineHost.Post(() =>
        {
            if (queueRunning) action();
            else held.Add(action);
        });
    }

    internal static void Callback(string method, params object[] args)
    {
        Incoming(() => EngineHost.Broadcast(method, args));
    }
}

public class NetworkingPeer
{
    /// <summary>Follows the engine clock (ms) while connected; stops when the connection ends or the server falls silent.</summary>
    public int TimestampOfLastSocketReceive
    {
        get
        {
            if (PhotonNetwork.connected && !PhotonServer.Silent) PhotonNetwork.lastReceive = PhotonNetwork.ServerTimestamp;
            return PhotonNetwork.lastReceive;
        }
    }
}
