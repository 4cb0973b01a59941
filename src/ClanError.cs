/*
 * Shows a localized clan error message in a menu, then hides the menu once a two-second countdown,
 * decreased by the frame time in Update, runs out.
 */
using UnityEngine;

public class ClanError : MonoBehaviour {
	public GameObject errorMenu;
	public UILabel errorMsg;
	float timeOut;
	bool show = false;

	void Update(){
		if(show){
			if(timeOut > 0)
				timeOut -= Time.deltaTime;
			else{
				errorMenu.SetActive(false);
				show = false;
			}
		}
	}

	public void ShowError (string e){
		timeOut = 2;
		show = true;
		errorMenu.SetActive(true);
		errorMsg.text = Localization.Get(e);
	}
}
