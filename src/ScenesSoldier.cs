/*
 * The start, part: the soldier prefab (Globals.defaultSoldier) with its head and jetpack, and the
 * player's soldier of the play scene.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	static void BuildSoldier() {
	}

	static void BuildPlayer() {
	}
}
