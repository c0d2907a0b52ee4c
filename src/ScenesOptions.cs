/*
 * The start, part: The Options dialog and the gamepad configuration (JoypadConfig), in both scenes.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	static void BuildOptions() {
	}
}
