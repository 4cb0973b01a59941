/*
 * Once a logged-in client has fetched the "clans_top" title data, each JSON child's id is written
 * in brackets to the labels in order.
 */
using UnityEngine;
using System.Collections.Generic;

using SimpleJSON;

using PlayFab;
using PlayFab.Json;
using PlayFab.ClientModels;

public class ClansTablo : MonoBehaviour {

	public TextMesh[] labels;

	void Start () {
		if (PlayFabClientAPI.IsClientLoggedIn()) {
			List<string> keys = new List<string>();
			keys.Add("clans_top");
			var data = new GetTitleDataRequest { Keys = keys };
			PlayFabClientAPI.GetTitleData(data,
				result => {
					JSONNode j = JSON.Parse(result.Data["clans_top"].ToString());
					int i = 0;
					foreach (JSONNode c in j.Childs){
						// If there are more clans than labels, the extra clans are dropped; if
						// there are fewer, the remaining labels keep their text.
						if (i >= labels.Length){
							break;
						}
						labels[i++].text = '[' + c["id"].Value + ']';
					}
				},
				error => Debug.Log(error.ErrorMessage)
			);
		}
	}
}
