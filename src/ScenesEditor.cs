/*
 * The start, part: The map editor: MapEditor with EditMode and its toolbox, the block prefab, the map objects (spawn points, pickups), Clipboard, EditHistory, MapGizmo.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	static void BuildEditor() {
	}
}
