/*
 * Holds the menu's button objects, the new-message counter, the animation and an isOn flag, with
 * no logic.
 */
using UnityEngine;

public class PointsMenu : MonoBehaviour {

	public GameObject GO;
	public GameObject chatBtn;
	public GameObject camBtn;
	public GameObject shotBtm;
	public GameObject tcsBtn;
	public GameObject sirenBtn;
	public GameObject exitBtn;

	public GameObject newMsgs;
	public UILabel newMsgsCount;

	public Animation menuAnimation;
	public bool isOn;
}
