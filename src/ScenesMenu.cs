/*
 * The start, part: The Loading scene (Loading, Music) and the title menu: MainMenu with its panels and fields, TipCycler, TitleDisplay with the title map, the MapRepo prefab.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	static void BuildLoadingScene() {
	}

	static void BuildMenu() {
	}
}
