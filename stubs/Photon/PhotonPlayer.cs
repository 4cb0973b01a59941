// Stand-in for Photon PUN: one PhotonPlayer object per player, with its custom properties, team and score.
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    public readonly bool isLocal;
    internal int actorID;
    internal string userIdField;
    string nameField;

    internal PhotonPlayer(bool local, int id, string playerName)
    {
        isLocal = local;
        actorID = id;
        nameField = playerName ?? string.Empty;
        customProperties = new Hashtable();
    }

    public int ID { get { return actorID; } }
    public bool IsLocal { get { return isLocal; } }
    public string name { get { return nameField; } set { nameField = value ?? string.Empty; } }
    public string NickName { get { return name; } set { name = value; } }

    /// <summary>The local player's is AuthValues.UserId.</summary>
    public string UserId
    {
        get { return isLocal && PhotonNetwork.AuthValues != null ? PhotonNetwork.AuthValues.UserId : userIdField; }
    }
    public string userId { get { return UserId; } }

    public Hashtable customProperties { get; internal set; }

    /// <summary>Merges the properties (a null value removes its key); OnPhotonPlayerPropertiesChanged follows for the
    /// local player and the players of the local client's room.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        // expectedValues and webForward are ignored in this stub, and the merge is applied locally
        // at once, unlike PUN, where expectedValues makes the server apply the change only when
        // the current values match them.
        if (propertiesToSet == null) return;
        Merge(customProperties, propertiesToSet);
        if (isLocal || (PhotonNetwork.room != null && PhotonNetwork.room.players.Contains(this)))
            PhotonNetwork.Callback("OnPhotonPlayerPropertiesChanged", (object)new object[] { this, propertiesToSet });
    }

    /// <summary>The player of that ID in the current room, else null.</summary>
    public static PhotonPlayer Find(int ID)
    {
        if (PhotonNetwork.room == null) return null;
        foreach (var player in PhotonNetwork.room.players)
            if (player.actorID == ID) return player;
        return null;
    }

    internal static void Merge(Hashtable target, Hashtable changes)
    {
        foreach (var pair in changes)
        {
            if (pair.Value == null) target.Remove(pair.Key);
            else target[pair.Key] = pair.Value;
        }
    }
}

public static class PunTeams
{
    public enum Team : byte { none, red, blue }
    public const string TeamPlayerProp = "team";
}

public static class TeamExtensions
{
    public static PunTeams.Team GetTeam(this PhotonPlayer player)
    {
        object team = player.customProperties[PunTeams.TeamPlayerProp];
        return team == null ? PunTeams.Team.none : (PunTeams.Team)(byte)team;
    }

    public static void SetTeam(this PhotonPlayer player, PunTeams.Team team)
    {
        if (player.GetTeam() != team)
            player.SetCustomProperties(new Hashtable { { PunTeams.TeamPlayerProp, (byte)team } });
    }
}

public static class ScoreExtensions
{
    public const string PlayerScoreProp = "score";

    public static int GetScore(this PhotonPlayer player)
    {
        object score = player.customProperties[PlayerScoreProp];
        return score == null ? 0 : (int)score;
    }

    public static void SetScore(this PhotonPlayer player, int newScore)
    {
        player.SetCustomProperties(new Hashtable { { PlayerScoreProp, newScore } });
    }
}
