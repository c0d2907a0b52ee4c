/*
 * Scene building, part of Scenes.cs: the Loading scene (Loading, Music) and the title menu: MainMenu with its panels and fields, TipCycler, TitleDisplay with the title map, the MapRepo prefab.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes {
	/// <summary>
	/// One sprite shared by every checkbox MenuCheck builds (setup pages, teams dialog, map
	/// repository sort buttons) as its checked look.
	/// </summary>
	static readonly Sprite menuCheckedSprite = new Sprite();

	static void BuildLoadingScene() {
		// Loading and Music sit at the scene root (null parent), not under the canvas.
		Obj("Loading", null, typeof(Loading));
		GameObject music = Obj("Music", null, typeof(AudioSource));
		// The clip is set before Music is added, so the AudioSource already holds it when Music's
		// Awake runs inside AddComponent.
		music.GetComponent<AudioSource>().clip = Clip("music", 120f);
		music.AddComponent<Music>();
	}

	// Title scene. menu[] pages: 0 the 3D match setup, 1 the shared Options dialog (hides the menu
	// until Options.Close re-activates it), 2 the 2D match setup; -1 (Quit) shows the pause menu.
	static void BuildMenu() {
		GameObject root = UI("MainMenu", null, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
		MainMenu mm = root.AddComponent<MainMenu>();
		Transform t = root.transform;
		mm.aitest = aiTestDialog;
		mm.mapRepoPrefab = MapRepoPrefab();

		// Each OpenMenu index matches a slot of mm.menu filled further down: 0 the 3D page, 1
		// Options, 2 the 2D page.
		Btn("Play3D", t, "Play", () => mm.OpenMenu(0), -520, 120);
		Btn("Play2D", t, "Play 2D", () => mm.OpenMenu(2), -520, 80);
		Btn("MapEditor", t, "Map Editor", mm.ChoseMapedit, -520, 40);
		Options o = options;
		Btn("Options", t, "Options", () => { o.menu = root; mm.OpenMenu(1); }, -520, 0);	// Options.Close comes back to the menu it was opened from
		Btn("Quit", t, "Quit", () => mm.OpenMenu(-1), -520, -40);

		// 3D match setup
		GameObject p3 = Panel("Setup3D", t, 120, 0, 760, 560);
		Transform s3 = p3.transform;
		// Each setup page gets its own PlayDataStorage telling MainMenu whether it is the 2D page;
		// the same variable is reused for the 2D page below.
		PlayDataStorage pds = p3.AddComponent<PlayDataStorage>();
		pds.menu = mm; pds.is2d = false;
		mm.mapChoiceText = Label("MapChoice", s3, "", -150, 240, 300);
		Btn("MapRepo", s3, "Map Repository", () => mm.OpenMapRepo(1), 150, 240, 200);
		// The two flags choose what this page's MapList shows: 3D on and 2D off here, the reverse
		// on the 2D page.
		MenuMapList("Maps", s3, mm, true, false);
		// FFA starts checked; since MenuCheck turns addListener off, ChoseMode must set both
		// boxes' states on a click.
		mm.modeCheckbox = new[] {
			MenuCheck("FFA", s3, "Free-For-All", () => mm.ChoseMode(0), 220, 160, true),
			MenuCheck("Teams", s3, "Teams", () => mm.ChoseMode(1), 220, 120),
		};
		// The callbacks ignore the typed string; the Check methods read the fields themselves.
		mm.timeInput = Field("Time", s3, "10", s => mm.CheckTimeInput(), 220, 70, 120);
		mm.botInput = Field("Bots", s3, "0", s => mm.CheckBotInput(), 220, 30, 120);
		// Whole numbers from 0 to diffDutyCycles.Length - 1, so each slider step is one index of
		// that array; with four entries the slider takes 0..3. The value label starts at "1" while
		// the slider starts at 0.
		mm.botDiff = Slide("Difficulty", s3, 0, AIAimer.diffDutyCycles.Length - 1, 0, v => mm.ChoseDiff(), 200, -10);
		mm.botDiff.wholeNumbers = true;
		mm.botDiffText = Label("DifficultyValue", s3, "1", 330, -10, 40);
		// The 3D name passes -1; the 2D names pass their player index.
		mm.pname3d = Field("Name", s3, "Player", s => mm.CheckNameInput(-1), 220, -60);
		Button start3 = Btn("Start", s3, "Start", mm.ChoseStart, 220, -240);
		// Pressing submit in the name field clicks Start through FieldSubmitHandler.
		MenuSubmit(mm.pname3d, start3);

		// 2D match setup
		GameObject p2 = Panel("Setup2D", t, 120, 0, 760, 560);
		Transform s2 = p2.transform;
		pds = p2.AddComponent<PlayDataStorage>();
		pds.menu = mm; pds.is2d = true;
		mm.mapChoiceText2d = Label("MapChoice", s2, "", -150, 240, 300);
		Btn("MapRepo", s2, "Map Repository", () => mm.OpenMapRepo(2), 150, 240, 200);
		MenuMapList("Maps", s2, mm, false, true);
		mm.modeCheckbox2d = new[] {
			MenuCheck("FFA", s2, "Free-For-All", () => mm.ChoseMode(0), 220, 160, true),
			MenuCheck("Teams", s2, "Teams", () => mm.ChoseMode(1), 220, 120),
		};
		// Created hidden; it only appears when MainMenu shows it.
		mm.pteamsButton = Btn("TeamsButton", s2, "Teams...", mm.OpenTeamsDialog, 330, 120, 60).gameObject;
		mm.pteamsButton.SetActive(false);
		mm.timeInput2d = Field("Time", s2, "10", s => mm.CheckTimeInput(), 220, 70, 120);
		mm.botInput2d = Field("Bots", s2, "0", s => mm.CheckBotInput(), 220, 30, 120);
		mm.botDiff2d = Slide("Difficulty", s2, 0, AIAimer.diffDutyCycles.Length - 1, 0, v => mm.ChoseDiff(), 200, -10);
		mm.botDiff2d.wholeNumbers = true;
		mm.botDiffText2d = Label("DifficultyValue", s2, "1", 330, -10, 40);
		mm.playersButton2d = new Button[Options.maxLocalPlayers];
		mm.pconfigs = new GameObject[Options.maxLocalPlayers];
		mm.pname2d = new InputField[Options.maxLocalPlayers];
		Button start2 = Btn("Start", s2, "Start", mm.ChoseStart, 220, -240);
		JoypadConfig jc = joypadConfig;
		for (int i = 0; i < Options.maxLocalPlayers; i++) {
			// Fresh copies per iteration: the lambdas below would otherwise all capture the shared
			// loop variable and see its final value.
			int p = i, n = i + 1;
			// One button per player count, 60 apart from x = 130: the third (i = 2) sits at x =
			// 250.
			Button pb = Btn("Players" + n, s2, n.ToString(), () => mm.ChosePlayers(n), 130 + 60 * i, -50, 50);
			// A thin bar under the button marks the chosen count; only the first starts on,
			// matching one player.
			Panel("select", pb.transform, 0, -18, 50, 4).SetActive(i == 0);
			mm.playersButton2d[i] = pb;
			// Name rows go down 30 apart from y = -100, so player 3 is at y = -160; the gamepad
			// button at 350 shares its row.
			mm.pname2d[i] = Field("Name" + n, s2, "Player " + n, s => mm.CheckNameInput(p), 140, -100 - 30 * i, 160, 26);
			MenuSubmit(mm.pname2d[i], start2);
			mm.pconfigs[i] = Btn("Gamepad" + n, s2, "Gamepad...", () => jc.StartConfig(p), 310, -100 - 30 * i, 120, 26).gameObject;
			mm.pconfigs[i].SetActive(false);
		}
		// Starts checked, so player 1 starts on keyboard and mouse.
		mm.p1controlsCheckbox = MenuCheck("P1Keyboard", s2, "P1 keyboard+mouse", () => mm.ChoseP1controls(-1), -150, -240, true);
		p2.SetActive(false);

		// Teams dialog: a row per player with its blue and red boxes
		GameObject td = Panel("TeamsDialog", t, 120, 0, 300, 60 + 30 * Options.maxLocalPlayers);
		// The panel is 60 + 30 per player high: rows start 30 below the top, 30 apart, leaving
		// room for OK at the bottom.
		for (int i = 0; i < Options.maxLocalPlayers; i++) {
			int p = i;
			Transform row = UI("P" + (i + 1), td.transform, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0, -30 - 30 * i), new Vector2(280, 30)).transform;
			Label("Label", row, "Player " + (i + 1), -90, 0, 100);
			MenuCheck("blue", row, "Blue", () => mm.ChosePlayerBlue(p), 10, 0, false, 80);
			MenuCheck("red", row, "Red", () => mm.ChosePlayerRed(p), 100, 0, false, 80);
			// Each row is kept so MainMenu can reach its blue and red boxes.
			mm.pteam2d[i] = row;
		}
		// OK is anchored to the bottom centre, 20 up; it only hides the dialog.
		var ok = (RectTransform)Btn("OK", td.transform, "OK", () => td.SetActive(false), 0, 0, 80).transform;
		ok.anchorMin = ok.anchorMax = new Vector2(0.5f, 0); ok.anchoredPosition = new Vector2(0, 20);
		td.SetActive(false);
		mm.pteamsDialog = td;
		dialogs.Add(td);

		GameObject splash = Panel("Splash", t, 0, 0, 300, 80);
		Label("Text", splash.transform, "Loading...");
		splash.SetActive(false);
		mm.splash = splash;
		mm.whiteout = UI("Whiteout", t, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero).AddComponent<Image>();
		mm.whiteout.enabled = false;

		// Slot 1 stays null if no Options dialog was built.
		mm.menu = new[] { p3, options ? options.gameObject : null, p2 };

		// The tip label has no parent here; TipCycler is given the menu root instead.
		Text tip = Label("Tip", null, "", 0, -320, 1000, 40);
		tip.gameObject.AddComponent<TipCycler>().menu = root;

		TitleDisplay title = Obj("TitleDisplay", null, typeof(TitleDisplay)).GetComponent<TitleDisplay>();
		string titleMap = Path.Combine(Application.dataPath, "maps", "title.title");
		// If the file is missing, loadOnStart stays unset.
		if (File.Exists(titleMap)) title.loadOnStart = new TextAsset(File.ReadAllBytes(titleMap));
		title.guns = gunPrefabs;
		title.focusPoint = new Vector3(0, 10, 0);
	}

	/// <summary>A MenuCheckbox button: the listener sets its state (addListener off, as for radio boxes).</summary>
	static MenuCheckbox MenuCheck(string name, Transform parent, string label, UnityAction onClick, float x, float y, bool on = false, float w = 160) {
		MenuCheckbox c = Btn(name, parent, label, onClick, x, y, w).gameObject.AddComponent<MenuCheckbox>();
		c.checkedSprite = menuCheckedSprite;
		// With addListener off, a click doesn't flip the box; the onClick handler decides its
		// state, as for radio boxes.
		c.addListener = false;
		c.startChecked = on;
		return c;
	}

	static void MenuSubmit(InputField field, Button button) {
		field.gameObject.AddComponent<FieldSubmitHandler>().button = button;
	}

	/// <summary>The map list of a setup page: a click chooses the map for the menu.</summary>
	static void MenuMapList(string name, Transform parent, MainMenu mm, bool show3d, bool show2d) {
		// Each call builds its own row prefab: stretched across the top of its parent, 30 high,
		// pivoted at its top so rows stack downwards.
		GameObject item = UI("MenuMapItem", prefabs, new Vector2(0, 1), new Vector2(1, 1), Vector2.zero, new Vector2(0, 30), typeof(Image), typeof(Button));
		((RectTransform)item.transform).pivot = new Vector2(0.5f, 1);
		Label("name", item.transform, "", 0, 0, 300);
		GameObject go = Panel(name, parent, -150, -20, 360, 440);
		((RectTransform)go.transform).pivot = new Vector2(0.5f, 1);
		// Overrides the y given to Panel: with the pivot at the top, the list's top sits 200 above
		// centre and its 440 height reaches down to -240.
		go.GetComponent<RectTransform>().anchoredPosition = new Vector2(-150, 200);
		Label("Loading", go.transform, "Loading...");
		MapList ml = go.AddComponent<MapList>();
		ml.listItemPrefab = item;
		ml.forMenu = mm;
		ml.show3d = show3d; ml.show2d = show2d;
	}

	// The map repository window, instantiated by MainMenu.OpenMapRepo. Its buttons call the live
	// window (MapRepo.me): Instantiate re-points a component's method listeners at the copy, not lambdas.
	static GameObject MapRepoPrefab() {
		GameObject go = UI("MapRepo", prefabs, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
		MapRepo repo = go.AddComponent<MapRepo>();
		repo.stopcol = new Color(1f, 0.4f, 0.4f);
		Transform win = Panel("Window", go.transform, 0, 0, 960, 640).transform;
		Label("maplabel", win, "", -200, 290, 500);
		Btn("downloadall", win, "Download All", () => MapRepo.me.DownloadAll(), 300, 290);
		repo.sortBtn = new[] {
			MenuCheck("SortName", win, "Name", () => MapRepo.me.SortBy(0), -300, 250, false, 120),
			MenuCheck("SortRecent", win, "Recently used", () => MapRepo.me.SortBy(1), -170, 250, false, 120),
			MenuCheck("SortDate", win, "Date", () => MapRepo.me.SortBy(2), -40, 250, false, 120),
		};
		Btn("Close", win, "Close", () => MapRepo.me.Close(), 380, -290, 120);
		Transform view = Panel("Viewport", win, 0, -10, 920, 500).transform;
		// The content strip pivots at its top, starting 500 high like its viewport.
		GameObject content = UI("content", view, new Vector2(0, 1), new Vector2(1, 1), Vector2.zero, new Vector2(0, 500));
		((RectTransform)content.transform).pivot = new Vector2(0.5f, 1);
		Label("Loading", content.transform, "Loading...");
		repo.content = content.transform;

		// Repository rows are 60 high, with two lines of labels at y = 12 and y = -12.
		GameObject item = UI("MapRepoItem", prefabs, new Vector2(0, 1), new Vector2(1, 1), Vector2.zero, new Vector2(0, 60), typeof(Image), typeof(Button));
		((RectTransform)item.transform).pivot = new Vector2(0.5f, 1);
		Transform it = item.transform;
		Label("name", it, "", -300, 12, 300);
		Label("creator", it, "", -300, -12, 300);
		Label("status", it, MapRepo.mapStatus[0], 250, 12, 300);
		Label("status2", it, MapRepo.mapStatus[1], 250, 12, 300);
		Label("size", it, "", 150, -12, 500);
		repo.listItemPrefab = item;
		return go;
	}
}
