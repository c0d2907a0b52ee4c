/*
 * Scene building, part of Scenes.cs: the HUD and match UI: PlayerUI with its split-screen cameras, Notifier, score boards, clock, respawn timer, gun panels, the pause menu and dialog boxes.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	// The match HUD under the canvas (not the pause menu): what the editor hides while editing
	// (MapEditor.mainCanvas).

	static void BuildHud() {
		bool match = Globals.mode >= 0;	// the title scene (mode -1, or -2 at the first start) shows no score
		GameObject hud = matchHud = UI("Match", null, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
		Transform h = hud.transform;
		PlayerUI ui = playerUI = hud.AddComponent<PlayerUI>();
		ui.healthNormal = new Color(0.2f, 0.85f, 0.3f, 1f);
		ui.healthBleed = new Color(0.85f, 0.1f, 0.1f, 1f);
		ui.graySprite = new[] { new Sprite { name = "gray blue" }, new Sprite { name = "gray red" } };

		// The player's HUD (shown while the main player lives) and one per local player of a split screen.
		GameObject main = Hud.PlayerHud("HUD", h, false);
		ui.uiParent = main;
		Hud.Img("decap", main.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, new Color(0.6f, 0f, 0f, 0.5f)).enabled = false;
		Hud.Img("dehelm", main.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, new Color(1f, 1f, 1f, 0f)).enabled = false;
		ui.crosshair = Hud.Img("crosshair", main.transform, Hud.centre, Hud.centre, Vector2.zero, new Vector2(32, 32), Color.white).gameObject;
		ui.hitIndicator = Hud.Img("hitmarker", main.transform, Hud.centre, Hud.centre, Vector2.zero, new Vector2(40, 40), new Color(1f, 0.15f, 0.15f, 1f));
		ui.hitIndicator.enabled = false;
		ui.mpuiParent = new GameObject[Options.maxLocalPlayers];
		for (int i = 0; i < ui.mpuiParent.Length; i++) ui.mpuiParent[i] = Hud.PlayerHud("HUD" + (i + 1), h, i % 2 == 0);

		// The sniper scope overlay (Globals.scopeParent).
		GameObject scope = Hud.Img("Scope", h, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, new Color(0f, 0f, 0f, 1f)).gameObject;
		scope.SetActive(false);

		// Respawn countdowns.
		ui.respawnDef = Hud.Respawn("Respawn", h, -1, Hud.centre, Hud.centre, new Vector2(400, 80));
		ui.respawnMp = new GameObject[Options.maxLocalPlayers];
		for (int i = 0; i < ui.respawnMp.Length; i++) {
			ui.respawnMp[i] = Hud.Respawn("Respawn" + (i + 1), h, i, Vector2.zero, Vector2.one, Vector2.zero);
			ui.respawnMp[i].SetActive(false);
		}

		// Notifications (frags, deaths).
		ui.notifierDef = Hud.Note("Notifier", h, -1, Hud.topCentre, Hud.topCentre, new Vector2(0, -120), new Vector2(600, 40));
		ui.notifierMp = new GameObject[Options.maxLocalPlayers];
		for (int i = 0; i < ui.notifierMp.Length; i++) {
			ui.notifierMp[i] = Hud.Note("Notifier" + (i + 1), h, i, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
			ui.notifierMp[i].SetActive(false);
		}

		// Scores: FFA score and rank, or the two team scores; each switches to the other by game mode.
		ui.scoreDef = Hud.ScoreBox("Score", h, -1, Hud.topRight, Hud.topRight, new Vector2(-120, -50), new Vector2(200, 80));
		ui.scoreDef.SetActive(match);
		GameObject teams = UI("ScoreTeams", h, Hud.topRight, Hud.topRight, new Vector2(-120, -50), new Vector2(200, 80));
		ScoreTDM tdm = teams.AddComponent<ScoreTDM>();
		tdm.grayColor = new[] { Hud.grayDark, Hud.grayLight };
		tdm.otherBoard = ui.scoreDef;
		ui.scoreDef.GetComponent<ScoreFFA>().otherBoard = teams;
		Hud.TeamScore("blue", teams.transform, -50, Hud.blue);
		Hud.TeamScore("red", teams.transform, 50, Hud.red);
		teams.SetActive(false);
		ui.scoreMp = new GameObject[Options.maxLocalPlayers];
		for (int i = 0; i < ui.scoreMp.Length; i++) {
			ui.scoreMp[i] = Hud.ScoreBox("Score" + (i + 1), h, i, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
			ui.scoreMp[i].GetComponent<ScoreFFA>().otherBoard = teams;
			ui.scoreMp[i].SetActive(false);
		}

		// The clock (activated by Globals.GetPlayData when the match has a time limit) and the result.
		GameObject clockGo = UI("Clock", h, Hud.topCentre, Hud.topCentre, Vector2.zero, new Vector2(160, 50));
		((RectTransform)clockGo.transform).pivot = Hud.topCentre;
		Hud.Txt("time", clockGo.transform, "00:00", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
		Clock clock = clockGo.AddComponent<Clock>();
		clock.flash = new Color(1f, 0.2f, 0.2f, 1f);
		clock.teamCol = new[] { new Color(0.2f, 0.4f, 1f, 1f), new Color(1f, 0.25f, 0.2f, 1f) };
		clock.teamColCB = new[] { new Color(0.3f, 0.3f, 0.3f, 1f), new Color(0.75f, 0.75f, 0.75f, 1f) };
		clock.finish = UI("Finish", h, Hud.centre, Hud.centre, new Vector2(0, 120), new Vector2(600, 200));
		clock.finText = new[] {
			Hud.Txt("title", clock.finish.transform, "Time's up!", Hud.topCentre, Hud.topCentre, new Vector2(0, -30), new Vector2(600, 60)),
			Hud.Txt("result", clock.finish.transform, "", Hud.topCentre, Hud.topCentre, new Vector2(0, -120), new Vector2(600, 120)),
		};
		clock.finish.SetActive(false);
		clockGo.SetActive(false);

		// The Tab scoreboards: one list for FFA, a blue and a red list for teams.
		GameObject entry = UI("PlayerEntry", prefabs, new Vector2(0, 1), Vector2.one, Vector2.zero, new Vector2(0, 30), typeof(PlayerListEntry));
		((RectTransform)entry.transform).pivot = Hud.topCentre;
		Hud.Txt("name", entry.transform, "", new Vector2(0, 0), new Vector2(0.75f, 1), Vector2.zero, Vector2.zero);
		Hud.Txt("score", entry.transform, "0", new Vector2(0.75f, 0), Vector2.one, Vector2.zero, Vector2.zero);
		ui.boardFFA = Panel("BoardFFA", h, 0, 0, 500, 400);
		Hud.Board(ui.boardFFA.transform, Hud.List(ui.boardFFA.transform, entry, 0));
		ui.boardFFA.SetActive(false);
		ui.boardTDM = UI("BoardTDM", h, Hud.centre, Hud.centre, Vector2.zero, new Vector2(800, 400));
		Hud.Board(ui.boardTDM.transform, Hud.List(Hud.Column("blue", ui.boardTDM.transform, -200, Hud.blue), entry, 1), Hud.List(Hud.Column("red", ui.boardTDM.transform, 200, Hud.red), entry, 2));
		ui.boardTDM.SetActive(false);

		// The gun panel: a placeholder icon on the gun's colour, ammo and clips.
		GameObject gp = UI("GunPanel", prefabs, Hud.centre, Hud.centre, Vector2.zero, new Vector2(200, 45), typeof(Image), typeof(GunPanel));
		((RectTransform)gp.transform).pivot = Hud.bottomRight;
		gp.GetComponent<Image>().sprite = blankSprite;
		Hud.Img("icon", gp.transform, Hud.centre, Hud.centre, new Vector2(-30, 0), new Vector2(120, 40), Color.white);
		Hud.Txt("ammo", gp.transform, "0", Hud.centre, Hud.centre, new Vector2(70, 8), new Vector2(60, 22));
		Hud.Txt("clips", gp.transform, "x0", Hud.centre, Hud.centre, new Vector2(70, -12), new Vector2(60, 18));
		ui.gunPanelPrefab = gp;

		// Split screen: player 1 sees through the main camera, the others through their own; blanks
		// fill the unused parts of the screen and draw the dividers.
		Obj("Decal Camera", mainCamera.transform, typeof(Camera));
		Obj("listener", mainCamera.transform, typeof(AudioListener)).SetActive(false);
		Transform split = Obj("SplitScreen", null).transform;
		ui.mpCamera = new GameObject[Options.maxLocalPlayers];
		ui.mpCamera[0] = mainCamera.gameObject;
		for (int i = 1; i < ui.mpCamera.Length; i++) {
			GameObject cam = Obj("Camera" + (i + 1), split, typeof(Camera), typeof(AudioSource));	// as the main camera, for its player
			cam.AddComponent<CustomCuller>().pid = i;
			Obj("Decal Camera", cam.transform, typeof(Camera));
			cam.transform.position = new Vector3(0, 0, -80);
			cam.SetActive(false);
			ui.mpCamera[i] = cam;
		}
		Rect[] blanks = { new Rect(0, 0.497f, 1, 0.006f), new Rect(0, 0.5f, 0.25f, 0.5f), new Rect(0.497f, 0, 0.006f, 1), new Rect(0.75f, 0.5f, 0.25f, 0.5f) };
		string[] blankNames = { "BlankDividerH", "BlankLeft", "BlankDividerV", "BlankRight" };
		ui.mpBlanks = new GameObject[blanks.Length];
		for (int i = 0; i < blanks.Length; i++) {
			GameObject b = Obj(blankNames[i], split, typeof(Camera));
			b.GetComponent<Camera>().rect = blanks[i];
			b.SetActive(false);
			ui.mpBlanks[i] = b;
		}

		BuildPauseMenu();
		if (globals) {
			globals.clock = clockGo;
			globals.scopeParent = scope;
		}
	}

	// The pause menu: a prompt by mode, Resume / Options / Quit, and the 2D gamepad rows.
	static void BuildPauseMenu() {
		GameObject go = UI("PauseMenu", null, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
		go.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.6f);
		Transform t = go.transform;
		PauseMenu pm = pauseMenu = go.AddComponent<PauseMenu>();
		Label("text", t, "", 0, 180, 700, 80);
		pm.prompts = new[] {
			"Paused\nQuit leaves the editor, or the game on the title screen.",
			"Map test paused\nQuit returns to editing.",
			"Match paused\nQuit leaves the match for the title screen.",
			"Paused",
		};
		GameObject menu = pm.submenu = UI("menu", t, Hud.centre, Hud.centre, new Vector2(0, 40), new Vector2(200, 140));
		Btn("Resume", menu.transform, "Resume", () => pm.GotButton(0), 0, 45);
		Options o = options;
		Btn("Options", menu.transform, "Options", () => { o.menu = pm.submenu; pm.GotButton(2); }, 0, 0);
		Btn("Quit", menu.transform, "Quit", () => pm.GotButton(1), 0, -45);

		// One row a local player: configure that player's gamepad.
		GameObject c2d = pm.controls2d = Panel("controls2d", t, 0, -180, 400, 200);
		Label("title", c2d.transform, "Gamepads", 0, 80, 380, 30);
		JoypadConfig jc = pm.joyconfig = joypadConfig;
		pm.pcontrol = new GameObject[JoypadConfig.numPlayers];
		for (int i = 0; i < pm.pcontrol.Length; i++) {
			int p = i;
			GameObject row = UI("P" + (i + 1), c2d.transform, Hud.topCentre, Hud.topCentre, new Vector2(0, -60 - 40 * i), new Vector2(380, 36));
			Label("name", row.transform, "Player " + (i + 1), -90, 0, 180, 30);
			Btn("Configure", row.transform, "Configure", jc ? () => jc.StartConfig(p) : null, 90, 0, 160, 30);
			pm.pcontrol[i] = row;
		}
		if (options) pm.options = options.gameObject;
		if (globals) globals.pausemenu = go;
		go.SetActive(false);
	}

	// The HUD's own helpers and colours.
	static class Hud {
		public static readonly Vector2 bottomLeft = Vector2.zero, bottomRight = new Vector2(1, 0), bottomCentre = new Vector2(0.5f, 0);
		public static readonly Vector2 topRight = Vector2.one, topCentre = new Vector2(0.5f, 1), centre = new Vector2(0.5f, 0.5f);
		public static readonly Color blue = new Color(0.2f, 0.4f, 1f, 0.8f), red = new Color(1f, 0.25f, 0.2f, 0.8f);
		public static readonly Color grayDark = new Color(0.3f, 0.3f, 0.3f, 0.8f), grayLight = new Color(0.75f, 0.75f, 0.75f, 0.8f);

		// A HUD of one player: health and jet bars at the bottom centre, and where the gun panels stack
		// (at the outer edge: mirrored on the left for split-screen players 1 and 3).
		public static GameObject PlayerHud(string name, Transform parent, bool left) {
			GameObject go = UI(name, parent, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
			Bar("health", go.transform, 40, 20, new Color(0.2f, 0.85f, 0.3f, 1f));
			Bar("jetbar", go.transform, 66, 10, new Color(1f, 0.7f, 0.1f, 1f));
			GameObject guns = UI("guns", go.transform, left ? bottomLeft : bottomRight, left ? bottomLeft : bottomRight, new Vector2(left ? 20 : -20, 20), Vector2.zero);
			if (left) guns.transform.localScale = new Vector3(-1, 1, 1);
			go.SetActive(false);
			return go;
		}

		// A bar: a frame with child 0 the bar, scaled in x from its left end.
		public static void Bar(string name, Transform parent, float y, float height, Color color) {
			Image frame = Img(name, parent, bottomCentre, bottomCentre, new Vector2(0, y), new Vector2(300, height), new Color(0f, 0f, 0f, 0.5f));
			Image bar = Img("bar", frame.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, color);
			bar.rectTransform.pivot = new Vector2(0, 0.5f);
		}

		public static GameObject Respawn(string name, Transform parent, int player, Vector2 min, Vector2 max, Vector2 size) {
			Text t = Txt(name, parent, "", min, max, Vector2.zero, size);
			t.gameObject.AddComponent<RespawnTimer>().playerInd = player;
			return t.gameObject;
		}

		public static GameObject Note(string name, Transform parent, int player, Vector2 min, Vector2 max, Vector2 pos, Vector2 size) {
			GameObject go = UI(name, parent, min, max, pos, size, typeof(CanvasGroup));
			Txt("text", go.transform, "", topCentre, topCentre, player < 0 ? new Vector2(0, -20) : new Vector2(0, -120), new Vector2(600, 40));
			go.AddComponent<Notifier>().playerInd = player;
			return go;
		}

		public static GameObject ScoreBox(string name, Transform parent, int player, Vector2 min, Vector2 max, Vector2 pos, Vector2 size) {
			GameObject go = UI(name, parent, min, max, pos, size);
			Vector2 at = player < 0 ? centre : topRight, off = player < 0 ? Vector2.zero : new Vector2(-120, -50);
			Txt("score", go.transform, "0", at, at, off + new Vector2(0, 15), new Vector2(200, 40));
			Txt("rank", go.transform, "", at, at, off + new Vector2(0, -20), new Vector2(200, 30));
			go.AddComponent<ScoreFFA>().playerInd = player;
			return go;
		}

		public static void TeamScore(string name, Transform parent, float x, Color color) {
			Image bg = Img(name, parent, centre, centre, new Vector2(x, 0), new Vector2(96, 80), color);
			Txt("score", bg.transform, "0", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
		}

		// A team column of the Tab board: its sprite is swapped for the gray one in colour-blind mode.
		public static Transform Column(string name, Transform parent, float x, Color color) {
			return Img(name, parent, centre, centre, new Vector2(x, 0), new Vector2(390, 400), color).transform;
		}

		// A player list filling its parent, growing downwards with its entries.
		public static RectTransform List(Transform parent, GameObject entry, int team) {
			GameObject go = UI("list", parent, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, typeof(PlayerList));
			PlayerList pl = go.GetComponent<PlayerList>();
			pl.listItemPrefab = entry; pl.team = team;
			RectTransform rt = (RectTransform)go.transform;
			rt.pivot = topCentre;
			return rt;
		}

		// Below a board, the part that grows to hold the rows its lists have beyond the board.
		public static void Board(Transform board, params RectTransform[] lists) {
			GameObject more = Img("more", board, Vector2.zero, bottomRight, Vector2.zero, Vector2.zero, new Color(0f, 0f, 0f, 0.5f)).gameObject;
			((RectTransform)more.transform).pivot = topCentre;
			more.AddComponent<BoardContainer>().boards = lists;
		}

		public static Image Img(string name, Transform parent, Vector2 min, Vector2 max, Vector2 pos, Vector2 size, Color color) {
			Image im = UI(name, parent, min, max, pos, size).AddComponent<Image>();
			im.sprite = blankSprite; im.color = color;
			return im;
		}

		public static Text Txt(string name, Transform parent, string text, Vector2 min, Vector2 max, Vector2 pos, Vector2 size) {
			Text t = UI(name, parent, min, max, pos, size).AddComponent<Text>();
			t.text = text;
			return t;
		}
	}
}
