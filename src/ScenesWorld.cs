/*
 * The start, part: the game world's core: Globals with its prefabs (guns, sound sources, bullet
 * hole, trail and shell, particles), the sun and Batcher.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	static void BuildWorld() {
	}
}
