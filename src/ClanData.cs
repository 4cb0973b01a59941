/*
 * Serializable data shapes that ClanAPI results deserialize into: clan details, and a user's
 * membership state holding those details.
 */
using UnityEngine;
using Assets.Scripts.Clans;

[System.Serializable]
public class ClanData{
	public string clanId, title, cl;
	public int bank, level, capacity, score, totalscore;
	public string[] pending, members;
}

[System.Serializable]
public class UserClanState {
	public bool inClan, joining;
	public ClanData clanData;
}
