/*
 * Builds the scenes Loading, title and play in code, as Unity's scene files would, with
 * the objects, children, components, field links and UI listeners that the scripts look up or bind,
 * the prefabs they instantiate, and blank placeholder art. Also the project settings: layer names,
 * tags and the input settings. The parts of the game world are built in the other Scenes*.cs files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Scenes {
	/// <summary>A map file name from the command line: the editor opens with it at the start.</summary>
	public static string commandLineMap;

	// Placeholder art, made once.
	public static readonly Mesh cubeMesh = MakeCube();
	public static readonly Material blankMaterial = new Material(Shader.Find("Standard"));
	public static readonly Sprite blankSprite = new Sprite();

	// The scene being built: its prefab container (inactive, as prefab assets never run), canvas
	// and main camera.
	static Transform prefabs;
	static Transform canvas;
	static Camera mainCamera;

	// Links between the parts, set by the part that builds each (see its file) and read by the
	// parts built after it: World, Soldier, Options, Hud, Editor, EditorFiles, then Menu (title) or Player (play).
	static readonly List<GameObject> dialogs = new List<GameObject>();	// Globals.dialogs, from every part
	static Globals globals;				// World
	static GameObject[] gunPrefabs;		// World: every gun the game has
	static GameObject soldierPrefab;	// Soldier
	static Options options;				// Options
	static JoypadConfig joypadConfig;	// Options
	static PauseMenu pauseMenu;			// Hud
	static PlayerUI playerUI;			// Hud
	static GameObject matchHud;			// Hud: the match's canvas, MapEditor.mainCanvas
	static MapEditor mapEditor;			// Editor
	static MapSaveLoad mapSaveLoad;		// EditorFiles
	static AITestDialog aiTestDialog;	// EditorFiles

	/// <summary>Registers the scenes and the project settings, and starts on Loading.</summary>
	public static void Start() {
		LayerMask.Names[Globals.blockLayer] = "Block";
		LayerMask.Names[Globals.hitmaskLayer] = "Hitmask";
		LayerMask.Names[14] = "EditorGrid";
		LayerMask.Names[Globals.mapObjectLayer] = "MapObject";
		Input.KeyAxes["Horizontal"] = new[] { new[] { "a", "left" }, new[] { "d", "right" } };
		Input.KeyAxes["Vertical"] = new[] { new[] { "s", "down" }, new[] { "w", "up" } };
		string[][] buttons = {
			new[] { "Fire", "mouse 0" }, new[] { "View Mode", "mouse 1" }, new[] { "View Side", "mouse 2" },
			new[] { "Jump", "space" }, new[] { "Crouch", "left ctrl" }, new[] { "Sprint", "left shift" },
			new[] { "Reload", "r" }, new[] { "Drop", "g" }, new[] { "Suicide", "k" }, new[] { "Scoreboard", "tab" },
			new[] { "Wheel Alt Up", "=", "+" }, new[] { "Wheel Alt Down", "-" },
		};
		foreach (string[] b in buttons) Input.Buttons[b[0]] = b[1..];
		EngineLoop.ExecutionOrder[typeof(Globals)] = -1;	// a match's players exist before the HUD shows them
		EngineLoop.ExecutionOrder[typeof(MapEditor)] = -1;	// the editor hides the match's HUD first
		EngineLoop.Scenes["Loading"] = BuildLoading;
		EngineLoop.Scenes["title"] = BuildTitle;
		EngineLoop.Scenes["play"] = BuildPlay;
		if (commandLineMap == null) SceneManager.LoadScene("Loading");
		else { Globals.mode = GameMode.Edit; SceneManager.LoadScene("play"); }
	}

	static void BuildLoading() { BeginScene(); BuildLoadingScene(); EndScene(); }
	static void BuildTitle() { BeginScene(); BuildWorld(); BuildSoldier(); BuildOptions(); BuildHud(); BuildEditor(); BuildEditorFiles(); BuildMenu(); EndScene(); }
	static void BuildPlay() { BeginScene(); BuildWorld(); BuildSoldier(); BuildOptions(); BuildHud(); BuildEditor(); BuildEditorFiles(); BuildPlayer(); EndScene(); }

	static void BeginScene() {
		var container = new GameObject("Prefabs");
		container.SetActive(false);
		prefabs = container.transform;
		GameObject cam = Obj("Main Camera", null, typeof(Camera), typeof(AudioListener));
		cam.tag = "MainCamera";
		mainCamera = cam.GetComponent<Camera>();
		canvas = UI("Canvas", null, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, typeof(Canvas)).transform;
	}

	// What a scene file holds, the scripts find: a public string is "", a public array or list
	// empty, rather than null. Then the parts' links are joined.
	static void EndScene() {
		foreach (GameObject root in EngineLoop.Roots())
			foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
				foreach (FieldInfo f in mb.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
					if (f.GetValue(mb) != null || f.IsInitOnly) continue;
					if (f.FieldType == typeof(string)) f.SetValue(mb, "");
					else if (f.FieldType.IsArray) f.SetValue(mb, Array.CreateInstance(f.FieldType.GetElementType(), 0));
					else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(mb, Activator.CreateInstance(f.FieldType));
				}
		if (globals) globals.dialogs = dialogs.ToArray();
		dialogs.Clear();
		if (mapSaveLoad && commandLineMap != null) { mapSaveLoad.loadOnStart = commandLineMap; commandLineMap = null; }
		globals = null; options = null; joypadConfig = null; pauseMenu = null; playerUI = null; matchHud = null;
		mapEditor = null; mapSaveLoad = null; aiTestDialog = null; gunPrefabs = null; soldierPrefab = null;
	}

	// ---- helpers for the parts ----

	/// <summary>A scene object with the given components.</summary>
	public static GameObject Obj(string name, Transform parent, params Type[] components) {
		var go = new GameObject(name, components);
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	/// <summary>A prefab: kept under the scene's inactive prefab container.</summary>
	public static GameObject Prefab(string name, params Type[] components) { return Obj(name, prefabs, components); }

	/// <summary>A visible placeholder: a cube mesh with the blank material.</summary>
	public static GameObject Model(string name, Transform parent, params Type[] components) {
		GameObject go = Obj(name, parent, components);
		go.AddComponent<MeshFilter>().sharedMesh = cubeMesh;
		go.AddComponent<MeshRenderer>().sharedMaterial = blankMaterial;
		return go;
	}

	/// <summary>A UI element anchored between anchorMin and anchorMax of its parent (the canvas if none).</summary>
	public static GameObject UI(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, Vector2 size, params Type[] components) {
		var types = new Type[components.Length + 1];
		types[0] = typeof(RectTransform);
		components.CopyTo(types, 1);
		var go = new GameObject(name, types);
		var rt = (RectTransform)go.transform;
		rt.SetParent(parent ?? canvas, false);
		rt.anchorMin = anchorMin; rt.anchorMax = anchorMax;
		rt.anchoredPosition = position; rt.sizeDelta = size;
		return go;
	}

	/// <summary>A UI element of the given size at a position from its parent's centre.</summary>
	public static GameObject Panel(string name, Transform parent, float x, float y, float w, float h, params Type[] components) {
		Vector2 c = new Vector2(0.5f, 0.5f);
		GameObject go = UI(name, parent, c, c, new Vector2(x, y), new Vector2(w, h), components);
		go.AddComponent<Image>().sprite = blankSprite;
		return go;
	}

	/// <summary>A text element.</summary>
	public static Text Label(string name, Transform parent, string text, float x = 0, float y = 0, float w = 200, float h = 30) {
		Vector2 c = new Vector2(0.5f, 0.5f);
		Text t = UI(name, parent, c, c, new Vector2(x, y), new Vector2(w, h)).AddComponent<Text>();
		t.text = text;
		return t;
	}

	/// <summary>A button with a child text "Text"; the listener is what the button calls.</summary>
	public static Button Btn(string name, Transform parent, string label, UnityAction onClick, float x = 0, float y = 0, float w = 160, float h = 30) {
		GameObject go = Panel(name, parent, x, y, w, h);
		Button b = go.AddComponent<Button>();
		Label("Text", go.transform, label, 0, 0, w, h);
		if (onClick != null) b.onClick.AddListener(onClick);
		return b;
	}

	/// <summary>An input field with a child text "Text"; the listener gets the text when editing ends.</summary>
	public static InputField Field(string name, Transform parent, string text, UnityAction<string> onEndEdit, float x = 0, float y = 0, float w = 200, float h = 30) {
		GameObject go = Panel(name, parent, x, y, w, h);
		InputField f = go.AddComponent<InputField>();
		Label("Text", go.transform, "", 0, 0, w, h);
		f.text = text;
		if (onEndEdit != null) f.onEndEdit.AddListener(onEndEdit);
		return f;
	}

	/// <summary>A slider over min..max; the listener gets each new value.</summary>
	public static Slider Slide(string name, Transform parent, float min, float max, float value, UnityAction<float> onChange, float x = 0, float y = 0) {
		GameObject go = Panel(name, parent, x, y, 200, 20);
		Slider s = go.AddComponent<Slider>();
		s.minValue = min; s.maxValue = max; s.value = value;
		if (onChange != null) s.onValueChanged.AddListener(onChange);
		return s;
	}

	/// <summary>A blank sound of the given length in seconds.</summary>
	public static AudioClip Clip(string name, float seconds = 0.5f) { return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false); }

	/// <summary>A particle system with the given child systems.</summary>
	public static GameObject Particles(string name, Transform parent, params string[] children) {
		GameObject go = Obj(name, parent, typeof(ParticleSystem));
		foreach (string c in children) Obj(c, go.transform, typeof(ParticleSystem));
		return go;
	}

	static Mesh MakeCube() {
		var m = new Mesh();
		var v = new Vector3[8];
		for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
		m.vertices = v;
		m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
		return m;
	}
}
