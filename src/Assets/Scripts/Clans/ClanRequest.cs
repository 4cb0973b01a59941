/*
 * Response shape that most ClanAPI wrappers deserialize cloud script JSON into.
 */
namespace Assets.Scripts.Clans{
	[System.Serializable]
	public class ClanRequest {
		public bool success;
		public string error;
		public ClanData clanData;
	}
}
