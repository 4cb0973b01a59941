/*
 * Plain holder for a room's name, password and mode number.
 */
using UnityEngine;

public class RoomName : MonoBehaviour {
    public string roomName;
    public string roomPass;
    public int roomMode;
}
