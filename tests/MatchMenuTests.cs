using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// A 3D match from the menu, a 2D local match with gamepad players, the pause menu, and the team
// assignment of Globals.GetPlayData.
public class MatchMenuTests {
	// A shipped map with the extension, or the title map copied under a test name.
	static string Map(Session s, string ext) {
		string maps = Path.Combine(s.folder, "maps");
		string f = Directory.GetFiles(maps).Select(Path.GetFileName).FirstOrDefault(n => n.EndsWith(ext));
		if (f != null) return f;
		File.Copy(Path.Combine(maps, "title.title"), Path.Combine(maps, "test" + ext));
		return "test" + ext;
	}

	// A 2D map of the test's own: a floor, a blue spawn point on the left with a health pack to its right,
// and a red spawn point on the right.
	static string Duel2D(Session s) {
		using (var w = new BinaryWriter(File.Create(Path.Combine(s.folder, "maps", "duel.ssm2d")))) {
			w.Write("SSV103"); w.Write(0); w.Write(0);
			w.Write(1); foreach (int v in new[] { -60, -4, -8, 60, 0, 8 }) w.Write(v);
			w.Write(3); foreach (int v in new[] { -20, 5, 0, 1, 20, 5, 0, 2, -16, 1, 0, 3 }) w.Write(v);
			w.Write((byte)0);
		}
		return "duel.ssm2d";
	}

	// A new start of the program; the editor flag is static, as a fresh program has it.
	static Session Start(params string[] args) {
		MapEditor.editing = false;
		return Session.Start(args);
	}

	static string Line(string shown, string path) { return Regex.Match(shown, Regex.Escape(path) + ": (.*)").Groups[1].Value; }

	[Fact]
	public void Match3DFromMenu() {
		Session s = Start();
		string map = Map(s, ".ssm"), m = "Canvas/MainMenu/Setup3D/";
		Assert.Contains("Please choose a map.", s.Run($"wait 3\nbutton Canvas/MainMenu/Play3D\nwait 0.5\nbutton {m}Start\nwait 0.1\nshow"));
		string shown = s.Run($"button {m}Maps/{map}\nbutton {m}Teams\ntype {m}Time 99\ntype {m}Bots 40\nslide {m}Difficulty 2\ntype {m}Name \"Zed the Great Warrior\"\nshow");
		Assert.Equal("60", Line(shown, m + "Time [field]"));
		Assert.Equal("31", Line(shown, m + "Bots [field]"));
		Assert.Equal("Zed the Great", Line(shown, m + "Name [field]"));
		shown = s.Run($"type {m}Time 2\ntype {m}Bots 5\nbutton {m}Start\nwait 1\nshow");
		Assert.Equal(1, Globals.mode);
		Assert.Equal(6, Soldier.list.Count);
		Assert.Equal(1, Soldier.mainPlayer.team);
		Assert.Equal("Zed the Great", Soldier.mainPlayer.username);
		Assert.Equal(3, Soldier.list.Count(so => so.team == 1));
		Assert.Equal(3, Soldier.list.Count(so => so.team == 2));
		Assert.Equal(2, AIAimer.difficulty);
		string t1 = Line(shown, "Canvas/Match/Clock/time");
		Assert.Matches("^0(2:00|1:5\\d)$", t1);
		Assert.NotEqual(t1, Line(s.Run("wait 2\nshow"), "Canvas/Match/Clock/time"));

		// the next start of the program brings the choices back
		Session s2 = Start("--data", Path.Combine(s.folder, "data"));
		shown = s2.Run("wait 3\nbutton Canvas/MainMenu/Play3D\nwait 0.5\nshow");
		Assert.Equal(map, Line(shown, m + "MapChoice"));
		Assert.Equal("2", Line(shown, m + "Time [field]"));
		Assert.Equal("5", Line(shown, m + "Bots [field]"));
		Assert.Equal("3", Line(shown, m + "DifficultyValue"));
		Assert.Equal("Zed the Great", Line(shown, m + "Name [field]"));
		Assert.True(MainMenu.me.modeCheckbox[1].isChecked);

		// a chosen map that fails to load: back on the title, which tells why
		File.Delete(Path.Combine(s2.folder, "maps", map));
		shown = s2.Run($"button {m}Start\nwait 1\nshow");
		Assert.Equal(-1, Globals.mode);
		Assert.Contains("Canvas/EditorMessage: <size=25>Map file not found!</size>", shown);
	}

	[Fact]
	public void Local2DMatchWithGamepads() {
		Session s = Start();
		string map = Duel2D(s), m = "Canvas/MainMenu/Setup2D/", td = "Canvas/MainMenu/TeamsDialog/";
		s.Run($"wait 3\nbutton Canvas/MainMenu/Play2D\nwait 0.5\nbutton {m}Maps/{map}\nbutton {m}Teams\nbutton {m}Players2\nbutton {m}P1Keyboard\n" +
			$"type {m}Name2 Bob\ntype {m}Bots 0\nbutton {m}TeamsButton\nbutton {td}P1/red\nbutton {td}P2/blue\nbutton {td}OK\nbutton {m}Start\nwait 5\n" +
			"hold \"joystick 1 button 1\"\nhold \"joystick 2 button 1\"\nwait 0.2\nrelease \"joystick 1 button 1\"\nrelease \"joystick 2 button 1\"\nwait 1");
		Assert.Equal(2, Soldier.localPlayer.Length);
		Soldier p1 = Soldier.localPlayer[0], p2 = Soldier.localPlayer[1];
		Assert.Equal(new[] { 2, 1 }, new[] { p1.team, p2.team });
		Assert.Equal(new[] { "Player 1", "Bob" }, new[] { p1.username, p2.username });
		Assert.False(p1.con.standardControls);
		Assert.True(!p1.deadState && !p2.deadState, s.Show());
		Assert.Same(PlayerUI.me.mpCamera[1].transform, p2.GetComponent<MouseLook>().camtr);
		Assert.Equal(0.5f, PlayerUI.me.mpCamera[1].GetComponent<Camera>().rect.x);
		string shown = s.Show();
		Assert.Equal("12", Line(shown, "Canvas/Match/HUD1/guns/GunPanel(Clone)/ammo"));
		Assert.Equal("12", Line(shown, "Canvas/Match/HUD2/guns/GunPanel(Clone)/ammo"));

		// player 2 moves, aims and fires through its bindings
		float x = p2.transform.position.x;
		s.Run("axis J2A1 1\nwait 0.5\naxis J2A1 0\nwait 0.5");
		Assert.True(p2.transform.position.x > x + 2);
		Assert.Single(p2.delayedPickup);	// the health pack, taken through player 2's camera
		Vector2 toP1 = p1.transform.position - p2.transform.position;
		Vector2 stick = Quaternion.Euler(0, 0, 15) * toP1.normalized;
		s.Run($"axis J2A3 {stick.x.ToString(System.Globalization.CultureInfo.InvariantCulture)}\naxis J2A4 {stick.y.ToString(System.Globalization.CultureInfo.InvariantCulture)}\nwait 1");
		Vector2 aim = p2.GetComponent<MouseLook>().joyAimSpot;
		Assert.True(Vector2.Angle(aim, toP1) < Vector2.Angle(aim, stick), "aim assist turns the aim toward player 1");
		s.Run("axis J2A3 0\naxis J2A4 0\nkey \"joystick 2 button 1\"\nwait 0.3\nkey \"joystick 2 button 1\"\nwait 0.3");
		Assert.Equal("12", Line(s.Show(), "Canvas/Match/HUD1/guns/GunPanel(Clone)/ammo"));
		Assert.NotEqual("12", Line(s.Show(), "Canvas/Match/HUD2/guns/GunPanel(Clone)/ammo"));

		// the next start brings the players, controls and teams back
		Session s2 = Start("--data", Path.Combine(s.folder, "data"));
		Duel2D(s2);
		s2.Run("wait 3\nbutton Canvas/MainMenu/Play2D\nwait 0.5");
		Assert.True(MainMenu.me.pteam2d[0].Find("red").GetComponent<MenuCheckbox>().isChecked);
		Assert.True(MainMenu.me.pteam2d[1].Find("blue").GetComponent<MenuCheckbox>().isChecked);
		Assert.False(MainMenu.me.p1controlsCheckbox.isChecked);
		Assert.Equal("Bob", Line(s2.Show(), m + "Name2 [field]"));

		// with four players, the HUDs of players 3 and 4 take the top half, as their cameras do
		s2.Run($"button {m}Players4\nbutton {m}Start\nwait 1");
		Vector3[] corners = new Vector3[4];
		foreach (int i in new[] { 2, 3 }) {
			((RectTransform)PlayerUI.me.mpuiParent[i].transform).GetWorldCorners(corners);
			Assert.Equal((360f, 720f), (corners[0].y, corners[1].y));
		}
	}

	[Fact]
	public void PauseMenuPausesQuitsAndOpensOptions() {
		Session s = Start();
		string map = Map(s, ".ssm"), m = "Canvas/MainMenu/Setup3D/", p = "Canvas/PauseMenu/";
		s.Run($"wait 3\nbutton Canvas/MainMenu/Play3D\nwait 0.5\nbutton {m}Maps/{map}\ntype {m}Bots 1\nbutton {m}Start\nwait 3");
		string shown = s.Run("key Escape\nwait 0.2\nshow");
		Assert.Contains(p + "text: Match paused", shown);
		Assert.Equal(Line(shown, "Canvas/Match/Clock/time"), Line(s.Run("wait 2\nshow"), "Canvas/Match/Clock/time"));
		shown = s.Run("key Escape\nwait 0.2\nshow");
		Assert.False(Globals.paused);
		Assert.DoesNotContain(p + "text", shown);
		Assert.Contains("Canvas/Options/OK/Text: OK", s.Run($"key Escape\nwait 0.2\nbutton {p}menu/Options\nwait 0.2\nshow"));
		shown = s.Run("key Escape\nwait 0.2\nshow");
		Assert.DoesNotContain("Canvas/Options/OK", shown);
		Assert.Contains(p + "menu/Quit", shown);
		shown = s.Run($"button {p}menu/Quit\nwait 2\nshow");
		Assert.Equal(-1, Globals.mode);
		Assert.Contains("Canvas/MainMenu/Play3D/Text: Play", shown);
		Vector3 cam = Camera.main.transform.position;
		s.Run("wait 1");
		Assert.NotEqual(cam, Camera.main.transform.position);	// the title runs: quitting the paused match left time going
		// on the title, Options from the pause menu comes back to it with its buttons
		s.Run($"button Canvas/MainMenu/Quit\nwait 0.2\nbutton {p}menu/Options\nwait 0.2\nbutton Canvas/Options/Cancel\nwait 0.2");
		s.Run($"button Canvas/MainMenu/Quit\nwait 0.2\nbutton {p}menu/Quit");
		Assert.True(EngineLoop.QuitRequested);

		// an editor test: quit returns to editing
		Session e = Start(map);
		Map(e, ".ssm");
		shown = e.Run("wait 2\nhold LeftControl\nkey P\nrelease LeftControl\nwait 1\nkey Escape\nwait 0.2\nshow");
		Assert.False(MapEditor.editing);
		Assert.Contains(p + "text: Map test paused", shown);
		e.Run($"button {p}menu/Quit\nwait 0.5");
		Assert.True(MapEditor.editing);
		Assert.Equal(0, Globals.mode);
	}

	// Globals.GetPlayData: FFA puts everyone on team 0; in Teams the local players keep their
	// chosen teams and each bot joins the smaller team, team 1 on a tie.
	[Fact]
	public void GetPlayDataAssignsTeams() {
		Session s = Start();
		string map3 = Map(s, ".ssm"), map2 = Duel2D(s);
		s.Run("wait 3");
		Play(s, map3, 0, 3, 1, new[] { 1, 1, 1, 1 });
		Assert.Equal(4, Soldier.list.Count);
		Assert.All(Soldier.list, so => Assert.Equal(0, so.team));
		Play(s, map2, 1, 4, 3, new[] { 2, 2, 2, 1 });
		Assert.Equal(new[] { 2, 2, 2 }, Soldier.localPlayer.Select(so => so.team).ToArray());
		Assert.Equal(4, Soldier.list.Count(so => !so.isPlayer && so.team == 1));
		Assert.Equal(3, Soldier.list.Count(so => so.team == 2));
		Play(s, map3, 1, 4, 1, new[] { 2, 2, 2, 2 });
		Assert.Equal(1, Soldier.mainPlayer.team);
		Assert.Equal(new[] { 3, 2 }, new[] { Soldier.list.Count(so => so.team == 1), Soldier.list.Count(so => so.team == 2) });
	}

	static void Play(Session s, string map, int mode, int bots, int players, int[] teams) {
		MainMenu.playMap = map; MainMenu.playMode = mode; MainMenu.playBotCount = bots; MainMenu.playTime = 5;
		MainMenu.playPlayerCount = players; MainMenu.playP1controls = true; MainMenu.playPlayerTeams = teams;
		MainMenu.playPlayerNames = new[] { "A", "B", "C", "D" };
		MainMenu.playReady = true;
		Globals.mode = 1;
		SceneManager.LoadScene("play");
		s.Run("wait 1");
	}
}
