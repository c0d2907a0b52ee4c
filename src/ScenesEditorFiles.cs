/*
 * Scene building, part of Scenes.cs: the editor's files and AI: MapSaveLoad with its dialogs and MapList, MapPublish, AIOutliner with its dialog, waypoint and path tester, AITestDialog.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes {
	/// <summary>
	/// Reads mapEditor, which BuildEditor sets earlier in both BuildTitle and BuildPlay. It leaves
	/// mapSaveLoad and aiTestDialog behind for EndScene, which clears them once the scene is done.
	/// </summary>
	static void BuildEditorFiles() {
		// The dialogs live on the editor's canvas, shown only while editing.
		Transform ui = mapEditor && mapEditor.myCanvas ? mapEditor.myCanvas.transform : canvas;

		// map files: open/save dialog with the map list, new map, help, publish
		MapSaveLoad msl = mapEditor.gameObject.AddComponent<MapSaveLoad>();	// it moves its object, the view centre
		// EndScene gives this component the command-line map as loadOnStart, so the editor opens
		// with that map.
		mapSaveLoad = msl;

		// Dialog also adds the box to the scene's dialog list, which EndScene copies into
		// Globals.dialogs.
		GameObject fd = Dialog("FileDialog", ui, 560, 480, "Open Map", out DialogBox fdBox);
		Label("sidetext", fd.transform, "Open:", -210, 170, 100);
		InputField prompt = Field("input", fd.transform, "", null, 50, 170, 380);
		GameObject listArea = Panel("list", fd.transform, 0, -15, 500, 300);
		// The list stretches across the top of the list area and is 300 tall. Its top pivot keeps
		// it pinned to that edge.
		GameObject listGo = UI("maps", listArea.transform, new Vector2(0, 1), new Vector2(1, 1), Vector2.zero, new Vector2(0, 300));
		((RectTransform)listGo.transform).pivot = new Vector2(0.5f, 1);
		Label("loading", listGo.transform, "Loading...", 0, -20);
		MapList list = listGo.AddComponent<MapList>();
		list.owner = msl;
		// The item template lives under the inactive prefab container, so it never runs itself.
		// Btn gives it the child "Text" that each copy shows.
		list.listItemPrefab = Btn("MapListItem", prefabs, "", null).gameObject;
		var item = (RectTransform)list.listItemPrefab.transform;
		// Each item stretches to the list's width and is 24 tall, hanging from its top edge.
		item.anchorMin = new Vector2(0, 1); item.anchorMax = new Vector2(1, 1); item.pivot = new Vector2(0.5f, 1);
		item.sizeDelta = new Vector2(0, 24);
		// Open and Overwrite share one spot and one listener. The switcher keeps one of them
		// showing, and Overwrite starts hidden.
		Button confirm = Btn("confirm", fd.transform, "Open", msl.gotConfirm, 170, -205, 140);
		Button overwrite = Btn("overwrite", fd.transform, "Overwrite", msl.gotConfirm, 170, -205, 140);
		overwrite.gameObject.SetActive(false);
		Btn("cancel", fd.transform, "Cancel", fdBox.CloseMe, 10, -205, 140);
		// The switcher checks the typed name against the map list when it starts and again on
		// every change to the text.
		var sw = prompt.gameObject.AddComponent<MapDialogButtonSwitcher>();
		sw.maplist = list; sw.checkOnStart = true;
		sw.buttons = new[] { confirm.gameObject, overwrite.gameObject };
		prompt.onValueChanged.AddListener(t => sw.Check(0));
		fdBox.type = DialogBox.Dialogtype.OpenSave; fdBox.initialFocus = prompt;
		msl.filedialog = fd; msl.switcher = sw; msl.prompt = prompt;

		GameObject nd = Dialog("NewDialog", ui, 420, 170, "New Map", out DialogBox ndBox);
		Label("text", nd.transform, "Clear the map and start a new one?\nUnsaved changes will be lost.", 0, 10, 380, 50);
		Btn("yes", nd.transform, "Yes", msl.requestClearMap, -90, -55, 140);
		Btn("no", nd.transform, "No", ndBox.CloseMe, 90, -55, 140);
		msl.newdialog = nd;

		GameObject hd = Dialog("HelpDialog", ui, 560, 400, "Help", out DialogBox hdBox);
		Label("text", hd.transform, "Ctrl+N new map, Ctrl+O open, Ctrl+S save\nCtrl+Z undo, Ctrl+Shift+Z redo\n" +
			"Ctrl+X / Ctrl+C / Ctrl+V cut, copy, paste, Delete deletes the selection\n[ and ] choose the object to place, Ctrl+click removes one\n" +
			"WASD or arrows pan, middle mouse drag pans, Home centres the map\nX / Y / Z lock an axis, T transparency, + and - grid size\n" +
			"Ctrl+P test the map, Ctrl+Shift+P test with AI, Ctrl+Alt+P test with teamed AI", 0, 20, 520, 280);
		Btn("close", hd.transform, "Close", hdBox.CloseMe, 0, -165, 140);
		msl.helpdialog = hd;

		GameObject pd = Dialog("PublishDialog", ui, 520, 320, "Publish Map", out DialogBox pdBox);
		MapPublish pub = pd.AddComponent<MapPublish>();
		// File names are checked with 0 while typing and with 1 when editing ends.
		InputField fname = Row("filename", pd.transform, "File name:", 90);
		fname.onValueChanged.AddListener(t => pub.ValidateFilename(0));
		fname.onEndEdit.AddListener(t => pub.ValidateFilename(1));
		Row("creator", pd.transform, "Creator:", 50);
		Row("email", pd.transform, "E-mail:", 10);
		Label("notice", pd.transform, "", 0, -45, 480, 60);
		Btn("confirm", pd.transform, "Upload", pub.RequestUpload, 90, -125, 140);
		Btn("cancel", pd.transform, "Cancel", pdBox.CloseMe, -90, -125, 140);
		pub.cancelColor = new Color(1f, 0.5f, 0.5f);
		pdBox.initialFocus = fname;
		msl.publishdialog = pd;

		// AI waypoints: the outliner, its density dialog and its progress dialog
		AIOutliner ai = Obj("AIOutliner", null).AddComponent<AIOutliner>();
		// waypointPrefab stays unset: the markers a build would make are never removed
		ai.testwaypoint = Model("TestWaypoint", prefabs, typeof(TestWaypoint));
		// The path tester is a prefab body sized like the outliner's man. Its radius is half his
		// width, so a width of 0.8 gives 0.4.
		GameObject tester = Prefab("AIPathTester", typeof(CharacterController), typeof(AIPathTester));
		var cc = tester.GetComponent<CharacterController>();
		cc.height = ai.manHeight; cc.radius = ai.manWidth * 0.5f;
		ai.aiTesterPrefab = tester;

		GameObject wd = Dialog("WaypointDialog", ui, 420, 260, "AI Waypoints", out DialogBox wdBox);
		ai.densityText = Label("density", wd.transform, "", 0, 50, 380, 70);
		ai.densityLabels = new[] { "None", "Low", "Medium", "High", "Very High" };
		// There are buttons only for densities 1 to 4 ("None" has none), and each passes 0 to 3.
		// The copy in dens matters: the lambda would otherwise see the loop's shared i, which is 4
		// after the loop. The buttons sit at x -135, -45, 45 and 135.
		for (int i = 0; i < 4; i++) {
			int dens = i;
			Btn(ai.densityLabels[i + 1].Replace(" ", ""), wd.transform, ai.densityLabels[i + 1], () => ai.requestPlantWaypoints(dens), -135 + 90 * i, -30, 84);
		}
		Btn("close", wd.transform, "Close", wdBox.CloseMe, 0, -95, 140);

		// This panel is not made by Dialog, so it stays out of the dialog list. Escape and the
		// opening of other dialogs leave it alone.
		GameObject loader = Panel("AIOutlinerDialog", ui, 0, 0, 460, 160);
		AIOutlinerDialog loaderDialog = loader.AddComponent<AIOutlinerDialog>();
		Transform menu = UI("menu", loader.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero).transform;
		Label("title", menu, "Building AI waypoints...", 0, 55, 420);
		Label("text", menu, "", 0, 20, 420);
		// The bar fills the progress panel's anchors and pivots on its left edge. An x scale of 0
		// starts it empty, and an x scale of 1 fills the panel from the left.
		GameObject bar = Panel("bar", Panel("progress", menu, 0, -15, 400, 16).transform, 0, 0, 0, 0);
		var barRt = (RectTransform)bar.transform;
		barRt.anchorMin = Vector2.zero; barRt.anchorMax = new Vector2(1, 1); barRt.pivot = new Vector2(0, 0.5f);
		barRt.localScale = new Vector3(0, 1, 1);
		Btn("cancel", menu, "Cancel", () => loaderDialog.GotButton(0), 0, -55, 140);
		loader.SetActive(false);
		ai.loader = loader; ai.mydialog = loader;

		// AI test dialog (Ctrl+Shift+P, Ctrl+Alt+P)
		GameObject td = Dialog("AITestDialog", ui, 420, 200, "Test Map with AI", out DialogBox tdBox);
		AITestDialog test = td.AddComponent<AITestDialog>();
		Label("botslabel", td.transform, "Bots:", -90, 20, 120);
		// The field starts at 4 bots and is checked when editing ends.
		test.input = Field("bots", td.transform, "4", t => test.CheckInput(), 60, 20, 120);
		Btn("start", td.transform, "Start", test.StartTest, 90, -60, 140);
		Btn("cancel", td.transform, "Cancel", tdBox.CloseMe, -90, -60, 140);
		tdBox.initialFocus = test.input;
		aiTestDialog = test;

		// the editor's file menu
		GameObject fileMenu = UI("FileMenu", ui, Vector2.one, Vector2.one, new Vector2(-450, -20), new Vector2(900, 40), typeof(Image));
		fileMenu.GetComponent<Image>().sprite = blankSprite;
		(string, string, UnityAction)[] entries = {
			("New3D", "New 3D", () => msl.showDialog(2)), ("New2D", "New 2D", () => msl.showDialog(-2)),
			("Open", "Open", () => msl.showDialog(0)), ("Save", "Save", () => msl.showDialog(1)),
			("Publish", "Publish", () => msl.showDialog(4)), ("Help", "Help", () => msl.showDialog(3)),
			("Waypoints", "Waypoints", wdBox.OpenMe), ("Test", "Test AI", () => test.OpenMe(0)),
			("TestTeams", "Test Teams", () => test.OpenMe(1)),
		};
		// The nine buttons run from x -400 to 400 in steps of 100. Each is 96 wide, which leaves
		// 4-pixel gaps across the 900-wide bar anchored at the top right.
		for (int i = 0; i < entries.Length; i++) Btn(entries[i].Item1, fileMenu.transform, entries[i].Item2, entries[i].Item3, -400 + 100 * i, 0, 96);
		// These stay out of use while the outliner's progress panel is up.
		loaderDialog.toDisable = new[] { wd, fileMenu };

		if (mapEditor) {
			mapEditor.aiTestDialog = td;
			// The file menu is added to the list, and the toolbox, menus and gizmo area that
			// BuildEditor put there are kept.
			var menus = new List<RectTransform>(mapEditor.menusToRespect ?? new RectTransform[0]);
			menus.Add((RectTransform)fileMenu.transform);
			mapEditor.menusToRespect = menus.ToArray();
		}
	}

	// An inactive dialog box with a "title" text, closed by Escape and by opening another dialog.
	static GameObject Dialog(string name, Transform parent, float w, float h, string title, out DialogBox box) {
		// The title sits 25 below the top edge: a box 480 tall puts it at y 215, and it is 40
		// narrower than the box.
		GameObject go = Panel(name, parent, 0, 0, w, h);
		box = go.AddComponent<DialogBox>();
		Label("title", go.transform, title, 0, h * 0.5f - 25, w - 40);
		// The box starts hidden and is added to the scene's dialog list.
		go.SetActive(false);
		dialogs.Add(go);
		return go;
	}

	// A labelled row holding an input field "input".
	static InputField Row(string name, Transform parent, string label, float y) {
		// The label sits at x -160 and the field is 300 wide at x 70, on a 460-wide row centred on
		// the parent.
		Transform row = UI(name, parent, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0, y), new Vector2(460, 30)).transform;
		Label("label", row, label, -160, 0, 120);
		return Field("input", row, "", null, 70, 0, 300);
	}
}
