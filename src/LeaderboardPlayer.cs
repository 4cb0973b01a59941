/*
 * Holds one leaderboard row's place, name and score labels. MyPlayer highlights the row and raises
 * both lines to depth 2.
 */
using UnityEngine;

public class LeaderboardPlayer : MonoBehaviour {

	public UILabel playerPlace;
	public UILabel playerName;
	public UILabel playerScore;

	public UISprite background;
	public UISprite lineBottom;
	public GameObject lineTop;

	public void MyPlayer() {
		background.spriteName = "orangeButton";
		lineBottom.spriteName = "orangeLine_pix";
		lineTop.SetActive(true);

		lineBottom.depth = 2;
		lineTop.GetComponent<UISprite>().depth = 2;
	}
}
