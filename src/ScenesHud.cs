/*
 * The start, part: The HUD and match UI: PlayerUI with its split-screen cameras, Notifier, score boards, clock, respawn timer, gun panels, the pause menu and dialog boxes.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	static void BuildHud() {
	}
}
