/*
 * Scene building, part of Scenes.cs: the map editor: MapEditor with EditMode and its toolbox, the block prefab, the map objects (spawn points, pickups), Clipboard, EditHistory, MapGizmo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes {
	static readonly Sprite editorCheckedSprite = new Sprite();

	// A block's box with its triangles in the order Block.CullFaces deletes them:
	// Xpos 0-1, Ypos 2-3, Xneg 4-5, Yneg 6-7, Zneg 8-9, Zpos 10-11.
	static readonly Mesh blockMesh = new Mesh {
		vertices = cubeMesh.vertices,
		triangles = new[] { 1, 3, 5, 3, 7, 5, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 0, 1, 4, 1, 5, 4, 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6 },
	};

	static void BuildEditor() {
		// The editor's own canvas, shown only while editing (MapEditor.myCanvas); the message and
		// coordinates/FPS texts are shown in every mode, so they sit on the root canvas.
		Transform ed = UI("Editor", null, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero).transform;
		Text msg = Label("EditorMessage", canvas, "", 0, 200, 800, 60);
		msg.gameObject.SetActive(false);
		Text coords = Label("EditorCoords", canvas, "", 0, -330, 300);
		coords.gameObject.SetActive(false);

		// the editor's view centre, with the pointer, the grid the pointer ray hits and the region
		GameObject root = Obj("MapEditor", null);
		MapEditor me = mapEditor = root.AddComponent<MapEditor>();
		EditMode em = root.AddComponent<EditMode>();
		root.AddComponent<EditHistory>().mapedit = me;
		Transform rt = root.transform;
		Transform pointer = Obj("pointer", rt).transform;
		Model("marker", pointer).transform.localScale = Vector3.one * 0.3f;
		GameObject grid = Obj("grid", rt, typeof(BoxCollider), typeof(WireframeCustom));
		grid.layer = 14;
		WireframeCustom wire = grid.GetComponent<WireframeCustom>();
		var gridBox = grid.GetComponent<BoxCollider>();
		gridBox.size = new Vector3(2 * wire.extent, 0.001f, 2 * wire.extent);
		gridBox.center = new Vector3(0, -0.0005f, 0);	// its top face is the grid plane
		gridBox.isTrigger = true;
		wire.lineMaterial = EditorMat("Grid Lines", Color.white);
		wire.lineColor = new[] { new Color(1, 1, 1, 0.5f), new Color(1, 1, 1, 0.15f) };
		me.regionMat = EditorMat("Region", Color.green);
		GameObject region = Model("region", rt);
		region.GetComponent<MeshRenderer>().sharedMaterial = me.regionMat;
		region.SetActive(false);
		me.regionCol = new[] { new Color(0.2f, 1, 0.2f, 0.4f), new Color(1, 0.2f, 0.2f, 0.4f), new Color(0.2f, 0.5f, 1, 0.4f) };	// add, erase, select

		me.selectionMat = EditorMat("Selection", new Color(1, 0.9f, 0.2f));
		me.selectionCol = new Color(1, 0.9f, 0.2f, 0.5f);
		GameObject sel = Model("Selection", null);
		sel.GetComponent<MeshRenderer>().sharedMaterial = me.selectionMat;
		sel.SetActive(false);
		me.selection = sel.transform;
		me.axisMat = EditorMat("Axis Lock", new Color(1, 0, 0));
		me.axisCol = new[] { new Color(1, 0, 0), Color.green, new Color(0, 0, 1) };
		GameObject axis = Obj("AxisLock", null);
		Model("line", axis.transform).transform.localScale = new Vector3(0.1f, 0.1f, 2000);
		axis.GetComponentInChildren<MeshRenderer>().sharedMaterial = me.axisMat;
		axis.SetActive(false);
		me.axisTr = axis.transform;

		// the blocks and the editor's looks for them
		me.defMaterial = blankMaterial;
		me.transpMaterial = EditorMat("Block Transparent", new Color(1, 1, 1, 0.25f));
		me.defLayer = Globals.blockLayer;
		me.transpLayer = 2;	// "Ignore Raycast": see-through blocks are not hit
		me.blockPrefab = BlockPrefab();

		// the cameras: the editor's, its overlay twin (child 0) and the orientation gizmo's
		GameObject cam = Obj("Mapedit Camera", null, typeof(Camera));
		cam.transform.rotation = Quaternion.Euler(30, 45, 0);
		Camera ccam = cam.GetComponent<Camera>();
		ccam.orthographic = true; ccam.orthographicSize = 10;
		Camera ccam2 = Obj("Overlay Camera", cam.transform, typeof(Camera)).GetComponent<Camera>();
		ccam2.orthographic = true; ccam2.orthographicSize = 10;
		Camera gcam = Obj("Gizmo Camera", cam.transform, typeof(Camera)).GetComponent<Camera>();
		gcam.orthographic = true; gcam.orthographicSize = 15;	// about 24 pixels a unit
		gcam.gameObject.SetActive(false);
		me.mycam = cam.transform;
		me.maincam = mainCamera.transform;
		me.xyzGizmoCam = gcam.gameObject;

		me.myCanvas = ed.gameObject;
		me.mainCanvas = matchHud;
		me.pause = pauseMenu;
		me.msg = msg.gameObject;
		me.msgDuration = 3;
		me.coords = coords.gameObject;

		// the clipboard (follows the pointer while pasting)
		Obj("Clipboard", null, typeof(Clipboard)).GetComponent<Clipboard>().pointer = pointer;

		// map objects: spawn points (no team, team 1, team 2), health, jetpack and a pickup per gun
		me.spawnMaterials = new[] { EditorMat("Spawn", Color.white), EditorMat("Spawn Blue", new Color(0, 0, 1)), EditorMat("Spawn Red", new Color(1, 0, 0)) };
		string[] spawnNames = { "Spawnpoint", "Spawnpoint Blue", "Spawnpoint Red" };
		var objects = new List<GameObject>();
		for (int i = 0; i < 3; i++) {
			GameObject sp = MapObj(Model(spawnNames[i], prefabs, typeof(SpawnPoint)));
			sp.GetComponent<MeshRenderer>().sharedMaterial = me.spawnMaterials[i];
			sp.GetComponent<SpawnPoint>().team = i;
			objects.Add(sp);
		}
		Material used = EditorMat("Pickup Used", new Color(0.5f, 0.5f, 0.5f, 0.5f));
		objects.Add(PickupPrefab("Health", 1, used, new Color(1, 0.3f, 0.3f)));
		objects.Add(PickupPrefab("Jetpack", 2, used, new Color(0.8f, 0.8f, 0.2f)));
		foreach (GameObject gun in gunPrefabs ?? new GameObject[0]) {
			GameObject p = PickupPrefab(gun.name, 3, null, Color.white);
			Pickup pk = p.GetComponent<Pickup>();
			pk.fromPrefab = gun;
			pk.spin = true;
			objects.Add(p);
		}
		em.availableObjects = objects;
		em.objectPrefab = objects[0];

		// the toolbox: modes, chosen object, erase toggles, edit menu, history, view, test, exit
		GameObject box = UI("Toolbox", ed, Vector2.zero, new Vector2(0, 1), new Vector2(90, 0), new Vector2(180, 0), typeof(Image));
		box.GetComponent<Image>().sprite = blankSprite;
		Transform tb = box.transform;
		string[] modes = { "Add", "Erase", "Select", "Objects" };
		em.modeButton = new Transform[4];
		for (int i = 0; i < 4; i++) {
			int m = i;
			Transform b = Btn(modes[i], tb, modes[i], () => em.SetMode(m), 0, 330 - 35 * i).transform;
			Panel("selected", b, -75, 0, 6, 26);
			em.modeButton[i] = b;
		}
		GameObject chosen = Panel("Chosen", tb, 0, 190, 160, 30);
		Label("Text", chosen.transform, "", 0, 0, 160);
		em.chosen = chosen;
		EditorCheck("AffectBlocks", tb, "Erase blocks", 150, true, c => c.ToggleAffectBlocks());
		EditorCheck("AffectObjects", tb, "Erase objects", 115, true, c => c.ToggleAffectObjects());
		EditorCheck("SimpleMode", tb, "Simple mode", 80, EditMode.simpleMode, c => c.ToggleSimpleMode());

		Button editHead = Btn("Edit", tb, "Edit", null, 0, 40);
		(string, string, UnityAction)[] edits = {
			("Delete", "Delete", () => me.SelAction(0)), ("Cut", "Cut", () => me.SelAction(1)),
			("Copy", "Copy", () => me.SelAction(2)), ("Paste", "Paste", me.requestPaste),
			("MirrorX", "Mirror X", () => me.SelAction(3)), ("MirrorY", "Mirror Y", () => me.SelAction(4)),
			("MirrorZ", "Mirror Z", () => me.SelAction(5)), ("RotateX+", "Rotate X +90", () => me.SelAction(6)),
			("RotateX-", "Rotate X -90", () => me.SelAction(7)), ("RotateY+", "Rotate Y +90", () => me.SelAction(8)),
			("RotateY-", "Rotate Y -90", () => me.SelAction(9)), ("RotateZ+", "Rotate Z +90", () => me.SelAction(10)),
			("RotateZ-", "Rotate Z -90", () => me.SelAction(11)),
		};
		Transform editMenu = EditorDropdown("EditMenu", tb, editHead, 55, edits.Length);
		for (int i = 0; i < edits.Length; i++) Btn(edits[i].Item1, editMenu, edits[i].Item2, edits[i].Item3, 0, 16 * edits.Length - 16 - 32 * i, 170);

		Transform objMenu = EditorDropdown("ObjectMenu", tb, em.modeButton[3].GetComponent<Button>(), 240, objects.Count);
		for (int i = 0; i < objects.Count; i++) {
			GameObject o = objects[i];
			Btn(o.name.Replace(" ", ""), objMenu, o.name, () => em.SetObject(o), 0, 16 * objects.Count - 16 - 32 * i, 170).gameObject.AddComponent<ObjCounter>();
		}

		Btn("Undo", tb, "Undo", () => me.HistoryAction(0), -42, 0, 78);
		Btn("Redo", tb, "Redo", () => me.HistoryAction(1), 42, 0, 78);
		me.projectionText = Btn("Projection", tb, "Ortho", me.ToggleProjection, 0, -40).GetComponentInChildren<Text>();
		Btn("CenterMap", tb, "Center Map", () => me.CenterView(0), 0, -75);
		Btn("CenterSelection", tb, "Center Selection", () => me.CenterView(1), 0, -110);
		Btn("Test", tb, "Test Map", () => me.requestToggleMapedit(0), 0, -150);
		string[] axes = { "LockX", "LockY", "LockZ" };
		me.axisIcon = new GameObject[3];
		for (int i = 0; i < 3; i++) {
			GameObject icon = Panel(axes[i], tb, -50 + 50 * i, -190, 40, 30);
			Label("Text", icon.transform, axes[i].Substring(4) + " lock", 0, 0, 40);
			icon.SetActive(false);
			me.axisIcon[i] = icon;
		}
		Btn("Exit", tb, "Exit", me.Exit, 0, -330);

		// the orientation gizmo: six arms (+X +Y +Z -X -Y -Z) with colliders, and its axis labels
		GameObject gizmo = Obj("MapGizmo", null);
		Vector3[] dirs = { Vector3.right, Vector3.up, Vector3.forward, Vector3.left, Vector3.down, Vector3.back };
		string[] arms = { "X+", "Y+", "Z+", "X-", "Y-", "Z-" };
		for (int i = 0; i < 6; i++) {
			GameObject arm = Model(arms[i], gizmo.transform, typeof(MeshCollider));
			arm.transform.localPosition = dirs[i];
			arm.transform.localScale = Vector3.one * 0.6f;
		}
		MapGizmo mg = gizmo.AddComponent<MapGizmo>();
		mg.cam = gcam;
		GameObject gizmoUI = UI("GizmoLabels", ed, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
		mg.labels = new RectTransform[3];
		for (int i = 0; i < 3; i++) {
			Text l = Label(arms[i].Substring(0, 1), gizmoUI.transform, arms[i].Substring(0, 1), 0, 0, 20, 20);
			l.rectTransform.anchorMin = l.rectTransform.anchorMax = Vector2.zero;	// placed in screen pixels
			mg.labels[i] = l.rectTransform;
		}
		GameObject gizmoArea = UI("GizmoArea", gizmoUI.transform, Vector2.one, Vector2.one, mg.offset, new Vector2(128, 128));
		gizmo.SetActive(false);
		gizmoUI.SetActive(false);
		me.xyzGizmo = gizmo;
		me.xyzGizmoUI = gizmoUI;

		// the deleter follows the mouse (anchored at the screen's bottom left); MapEditor.Awake finds
		// its text after hiding myCanvas, so it sits on the root canvas, active
		GameObject del = Panel("EditorDeleter", canvas, 0, 0, 160, 30);
		var delRt = (RectTransform)del.transform;
		delRt.anchorMin = delRt.anchorMax = Vector2.zero;
		Label("Text", del.transform, "Delete", 0, 0, 160);
		me.deleter = del;
		me.deleterCursorOffset = new Vector2(90, -20);

		me.menusToRespect = new[] { (RectTransform)tb, (RectTransform)editMenu, (RectTransform)objMenu, (RectTransform)gizmoArea.transform };
	}

	static Material EditorMat(string name, Color c) { return new Material(Shader.Find("Standard")) { name = name, color = c }; }

	// The block: layer 8, a box collider and its six faces in the order of Block.facepos.
	static GameObject BlockPrefab() {
		GameObject b = Prefab("Block", typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(Block));
		b.layer = Globals.blockLayer;
		b.GetComponent<MeshFilter>().sharedMesh = blockMesh;
		b.GetComponent<MeshRenderer>().sharedMaterial = blankMaterial;
		string[] faces = { "Zpos", "Zneg", "Ypos", "Yneg", "Xpos", "Xneg" };
		for (int i = 0; i < 6; i++) {
			Transform f = Model(faces[i], b.transform).transform;
			f.localPosition = Block.facepos[i];
			f.localScale = i < 2 ? new Vector3(1, 1, 0.02f) : i < 4 ? new Vector3(1, 0.02f, 1) : new Vector3(0.02f, 1, 1);	// a thin plate
		}
		return b;
	}

	// A map object: layer 15, a trigger the deleter's ray hits, MapObject.
	static GameObject MapObj(GameObject go) {
		go.layer = Globals.mapObjectLayer;
		go.AddComponent<BoxCollider>().isTrigger = true;
		go.AddComponent<MapObject>();
		return go;
	}

	// A pickup: its model is child 0 (a gun pickup makes it from fromPrefab when it wakes).
	static GameObject PickupPrefab(string name, int action, Material used, Color c) {
		GameObject go = MapObj(Prefab(name));
		Pickup p = go.AddComponent<Pickup>();
		p.action = action;
		p.matDisabled = used;
		if (action != 3) {
			GameObject m = Model("model", go.transform);
			m.layer = Globals.mapObjectLayer;
			m.transform.localScale = Vector3.one * 0.8f;
			m.GetComponent<MeshRenderer>().sharedMaterial = EditorMat(name, c);
		}
		return go;
	}

	// A checkbox whose toggle method (given the checkbox) flips an editor setting and mirrors it.
	static void EditorCheck(string name, Transform parent, string label, float y, bool on, Action<MenuCheckbox> toggle) {
		Button b = Btn(name, parent, label, null, 0, y);
		MenuCheckbox c = b.gameObject.AddComponent<MenuCheckbox>();
		c.checkedSprite = editorCheckedSprite;
		c.startChecked = on;
		c.addListener = false;
		b.onClick.AddListener(() => toggle(c));
	}

	// A hover menu opening right of the toolbox from the given top, while the mouse is over its head or it.
	static Transform EditorDropdown(string name, Transform toolbox, Button head, float top, int items) {
		GameObject go = Panel(name, toolbox, 185, top, 180, 32 * items);
		var rt = (RectTransform)go.transform;
		rt.pivot = new Vector2(0.5f, 1);
		go.AddComponent<Dropdown>().hotspots = new[] { (RectTransform)head.transform, rt };
		return go.transform;
	}
}
