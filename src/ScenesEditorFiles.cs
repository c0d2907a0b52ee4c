/*
 * The start, part: The editor's files and AI: MapSaveLoad with its dialogs and MapList, MapPublish, AIOutliner with its dialog, waypoint and path tester, AITestDialog.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	static void BuildEditorFiles() {
	}
}
