/*
 * Switches a leaderboard button between active and inactive looks by swapping its background and
 * bottom-line sprites and showing or hiding the top line.
 */
using UnityEngine;

public class LeaderboardButton : MonoBehaviour {

	public string name;

	public UISprite background;
	public UISprite lineBottom;
	public GameObject lineTop;
	
	public void Enable(){
		background.spriteName = "orangeButton";
		lineBottom.spriteName = "orangeLine_pix";
		lineTop.SetActive(true);
	}

	public void Disable(){
		background.spriteName = "orangeButton_Inactive";
		lineBottom.spriteName = "orangeLine_pix_Inactive";
		lineTop.SetActive(false);
	}
}
