/*
 * Holds the PlayerLable rows set in the inspector.
 */
using UnityEngine;

public class PlayerList : MonoBehaviour {

	public PlayerLable[] playerLables;

}
