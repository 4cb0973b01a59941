/*
 * Holds one player row's inspector-set labels, icons and animation; the class has no behaviour of
 * its own.
 */
using UnityEngine;

public class PlayerLable : MonoBehaviour {

	public UILabel place;
	public UILabel name;
	public UILabel score;
	public UILabel time;

	public UILabel checkpoints;
	public UILabel checkpointsdrift;
	public UILabel drifttimeadd;

	public GameObject scoreGO;
	public GameObject timeGO;
	public GameObject checkpointsICO;
	public GameObject checkpointsdriftGO;

	public Animation driftTimeAddAnimation;
}
