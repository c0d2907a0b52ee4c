/*
 * The start, part: The game world's core: Globals with its prefabs (soldier, guns, jetpack, head, sound sources, bullet hole, trail and shell, particles), the sun and Batcher; and the player's soldier of the play scene.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	static void BuildWorld() {
	}

	static void BuildPlayer() {
	}
}
