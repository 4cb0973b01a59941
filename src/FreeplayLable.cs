/*
 * Holds inspector references to free-play label objects; there is no logic.
 */
using UnityEngine;

public class FreeplayLable : MonoBehaviour
{

	public GameObject GO;
	public GameObject coinsIco;
	public GameObject criminalIco;

	public UILabel score;
	public UILabel money;

}
