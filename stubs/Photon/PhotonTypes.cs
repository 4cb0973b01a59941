// Stand-in for Photon PUN: the small value types of the API (targets, states, room options, friends, auth).
using ExitGames.Client.Photon;

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, AllViaServer }

public enum ClientState { PeerCreated, ConnectingToMasterserver, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving, Disconnected }

public class TypedLobby
{
}

public class AuthenticationValues
{
    public string UserId { get; set; }
}

public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsOpen = true;
    public bool IsVisible = true;
    public bool PublishUserId;
    public Hashtable customRoomProperties;
    public string[] customRoomPropertiesForLobby;
}

public class FriendInfo
{
    public string Name { get; internal set; }
    public bool IsOnline { get; internal set; }
    public string Room { get; internal set; }
    public bool IsInRoom { get { return IsOnline && !string.IsNullOrEmpty(Room); } }
}

/// <summary>Marks a method that an RPC of its name may call.</summary>
[System.AttributeUsage(System.AttributeTargets.Method)]
public class PunRPC : System.Attribute
{
}
