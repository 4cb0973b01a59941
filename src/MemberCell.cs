/*
 * Holds only public references for one member entry: three labels, two background sprites, a
 * remove button, a RoomName and pfID.
 */
using UnityEngine;

public class MemberCell : MonoBehaviour {
	public UILabel name;
	public UILabel lastlogin;
	public UILabel action;
	public UISprite backColor;
	public UISprite backColor2;
	public UIButton remove;
	public RoomName roomName;
	public string pfID;
}
