/*
 * Holds one friend row's UI widgets and identifier as public fields, with no behaviour of its own.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class FriendCell : MonoBehaviour
{
    public UILabel name;
    public UILabel status;
    public UILabel room;
    public UIButton remove, join;
    public RoomName roomName;
    public string pfID;
}
