/*
 * Holds a player's display name and ID, set through the constructor.
 */
using UnityEngine;

public class PlayerName : MonoBehaviour {

    public string playerName;
    public string playerID;

    public PlayerName(string pN, string pID)
    {
        playerName = pN;
        playerID = pID;
    }
}
