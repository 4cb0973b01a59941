// Stand-in for Photon PUN: the rooms of the local server; a RoomInfo in the room list is the server's Room itself.
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();

    public string name { get; internal set; }
    public int maxPlayers { get; set; }
    public bool open { get; set; }
    public bool visible { get; set; }
    public int playerCount { get { return players.Count; } }
    public Hashtable customProperties { get; internal set; }
}

public class Room : RoomInfo
{
    internal int masterClientId;
    internal int nextActorId = 1;

    internal Room(string roomName, RoomOptions options)
    {
        name = roomName;
        options = options ?? new RoomOptions();
        maxPlayers = options.MaxPlayers;
        open = options.IsOpen;
        visible = options.IsVisible;
        customProperties = new Hashtable();
        if (options.customRoomProperties != null)
            foreach (var pair in options.customRoomProperties) customProperties[pair.Key] = pair.Value;
    }
}
