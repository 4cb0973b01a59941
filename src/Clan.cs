/*
 * Maps a clan level to a six-digit hex color string: levels 2 to 5 get their own colors and every
 * other level gets white.
 */
using UnityEngine;

public class Clan {
	public static string LevelToColor(byte level){
		switch (level) {
		case 2:
			return "297bf6";
		case 3:
			return "f2e11f";
		case 4:
			return "42ea27";
		case 5:
			return "cd1ff2";
		default:
			return "ffffff";
		}
	}
}
