/*
 * Runs the editor on the shipped maps through Session scripts and checks files on disk, dialog
 * texts and the scene. World() joins blocks, objects, waypoints and waypoint paths into one
 * string, so a save and reopen can be compared whole; Msg reads the editor's latest message. The
 * last two tests call MapSaveLoad directly on streams built by Stream, covering each format
 * version and each failure code.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Map files, AI waypoints, testing the map and the editor view, driven through the
// host's commands on the shipped maps; then MapSaveLoad's format versions and failure codes.
public class MapFileTests {
	const string Ctrl = "hold LeftControl\n", NoCtrl = "release LeftControl\n";

	static string V(Vector3 v) { return $"({Mathf.RoundToInt(v.x)},{Mathf.RoundToInt(v.y)},{Mathf.RoundToInt(v.z)})"; }
	/// <summary>
	/// Blocks as position then scale, objects, waypoints in list order and each path's entries,
	/// parts separated by " | ".
	/// </summary>
	static string World() {
		return string.Join(" ", Block.list.Select(b => V(b.transform.position) + V(b.transform.localScale)).OrderBy(x => x)) + " | " +
			string.Join(" ", MapObject.list.Select(m => m.name + V(m.transform.position)).OrderBy(x => x)) + " | " +
			string.Join(" ", AIOutliner.waypoint.Select(V)) + " | " + string.Join(" ", AIOutliner.paths.Select(p => string.Join(",", p)));
	}
	static string Msg(Session s) { return s.Run("wait 0.05\nshow").Split('\n').LastOrDefault(l => l.StartsWith("Canvas/EditorMessage: ")); }

	[Fact]
	public void SaveNewOpenByDoubleClickAndFailures() {
		Session s = Session.Start("outpost.ssm");
		s.Run("wait 1");
		string before = World();
		Assert.True(Block.list.Count > 5 && SpawnPoint.list.Count >= 6 && AIOutliner.waypoint.Count > 20);
		// Typing the name of an existing map turns the confirm button into Overwrite.
		string shown = s.Run(Ctrl + "key s\n" + NoCtrl + "wait 0.2\ntype Canvas/Editor/FileDialog/input outpost\nshow");
		Assert.Contains("Canvas/Editor/FileDialog/overwrite/Text: Overwrite", shown);
		// The slash is not kept: the map is saved as my_copy.ssm.
		s.Run("type Canvas/Editor/FileDialog/input my/copy\nbutton Canvas/Editor/FileDialog/confirm");
		Assert.Equal("Canvas/EditorMessage: Saved", Msg(s));
		Assert.True(File.Exists(Path.Combine(s.folder, "maps", "my_copy.ssm")));
		s.Run(Ctrl + "key s\n" + NoCtrl + "wait 0.2\ntype Canvas/Editor/FileDialog/input " + new string('a', 300) + "\nbutton Canvas/Editor/FileDialog/confirm");
		Assert.Equal("Canvas/EditorMessage: <size=25>Error occurred. Map was not saved correctly.</size>", Msg(s));	// a name too long for the file system
		// Escape closes the dialog left open by the failed save.
		s.Run("key Escape");
		s.Run(Ctrl + "key n\n" + NoCtrl + "button Canvas/Editor/NewDialog/yes\nwait 0.1");
		Assert.Empty(Block.list);
		// Two clicks on a list entry open it; the reopened map must match the one loaded at start
		// in blocks, objects, waypoints and paths.
		s.Run(Ctrl + "key o\n" + NoCtrl + "wait 0.2\nbutton Canvas/Editor/FileDialog/list/maps/my_copy.ssm\nwait 0.1\nbutton Canvas/Editor/FileDialog/list/maps/my_copy.ssm");
		Assert.Equal("Canvas/EditorMessage: Opened", Msg(s));
		Assert.Equal(before, World());
		s.Run(Ctrl + "key o\n" + NoCtrl + "type Canvas/Editor/FileDialog/input nosuch.ssm\nbutton Canvas/Editor/FileDialog/confirm");
		Assert.Equal("Canvas/EditorMessage: File not found!", Msg(s));
		// A file holding only an unknown version string is reported as corrupted rather than
		// missing.
		using (var w = new BinaryWriter(File.Create(Path.Combine(s.folder, "maps", "bad.ssm")))) w.Write("XYZ999");
		s.Run("type Canvas/Editor/FileDialog/input bad.ssm\nbutton Canvas/Editor/FileDialog/confirm");
		Assert.Equal("Canvas/EditorMessage: File corrupted or incompatible!", Msg(s));
		Assert.Contains("Canvas/Editor/HelpDialog/title: Help", s.Run("button Canvas/Editor/FileMenu/Help\nshow"));
	}

	[Fact]
	public void WaypointsBuildWithProgressAndAskForRebuild() {
		Session s = Session.Start();
		// Forty zoom-out steps instead of Editor's five.
		s.Run("wait 1\nbutton Canvas/MainMenu/MapEditor\nwait 1\nmouse 640 360\n" + string.Concat(Enumerable.Repeat("key -\n", 40)) + "wait 0.5");
		s.Run("button Canvas/Editor/FileMenu/Waypoints\nbutton Canvas/Editor/WaypointDialog/Low\nwait 0.2");	// an empty map
		Assert.Equal("Canvas/EditorMessage: Waypoints Ready", Msg(s));
		// One block spanning x and z -20..20, height 4.
		s.Run("button Canvas/Editor/WaypointDialog/close\nbutton Canvas/Editor/Toolbox/Add\npoint -20 0 -20\nwait 0.1\ndown 0\nwait 0.1\npoint 20 0 20\nwait 0.1\nup 0\nwait 0.1\npoint 20 4 20\nwait 0.1\nclick 0\nwait 0.1");
		Assert.Single(Block.list);
		// The map changed after the Low build, which found 0 waypoints, so the dialog asks for a
		// rebuild.
		Assert.Contains("Canvas/Editor/WaypointDialog/density: Last Build: Low | Waypoints: 0 | <color=yellow>May need rebuild</color>", s.Run("button Canvas/Editor/FileMenu/Waypoints\nshow"));
		// A Very High build runs over many frames; after 1.1 s the outliner shows its progress and
		// an ETA.
		string shown = s.Run("button Canvas/Editor/WaypointDialog/VeryHigh\nwait 1.1\nshow");
		Assert.Contains("Canvas/Editor/AIOutlinerDialog/menu/text: ", shown);
		Assert.Contains("% complete, ETA: ", shown);
		s.Run("wait 10");
		// Ten seconds later the build is done, with 25 waypoints.
		Assert.Contains("Canvas/Editor/WaypointDialog/density: Last Build: Very High | Waypoints: 25", s.Show());
		Assert.True(AIOutliner.hasWaypoints);
		Assert.All(AIOutliner.paths, p => Assert.NotEmpty(p));	// testers walked from each waypoint to others
	}

	[Fact]
	public void TestAsSoldierAndWithBots() {
		Session s = Session.Start("outpost.ssm");
		// Ctrl+P tests the map with the player alone, ranked 1st of 1; pressing it again returns
		// to the editor.
		s.Run("wait 1\n" + Ctrl + "key p\n" + NoCtrl + "wait 1");
		Assert.False(MapEditor.editing);
		Assert.Contains("Canvas/Match/Score/rank: 1st / 1", s.Show());
		s.Run(Ctrl + "key p\n" + NoCtrl + "wait 0.2");
		Assert.True(MapEditor.editing);
		// Ctrl+Shift+P asks for a bot count before testing with AI.
		string shown = s.Run(Ctrl + "hold LeftShift\nkey p\nrelease LeftShift\n" + NoCtrl + "show");
		Assert.Contains("Canvas/Editor/AITestDialog/title: Test Map with AI", shown);
		s.Run("type Canvas/Editor/AITestDialog/bots 3\nbutton Canvas/Editor/AITestDialog/start\nwait 3");
		Assert.False(MapEditor.editing);
		// Three bots plus the player.
		Assert.Equal(4, Soldier.list.Count);
		s.Run(Ctrl + "key p\n" + NoCtrl + "wait 0.2");	// back to editing: the bots are gone
		Assert.True(MapEditor.editing);
		Assert.Single(Soldier.list);
		// Ctrl+Alt+P opens the same dialog for teamed AI.
		Assert.Contains("Canvas/Editor/AITestDialog/title: Test Map with Teamed AI", s.Run(Ctrl + "hold LeftAlt\nkey p\nrelease LeftAlt\n" + NoCtrl + "show"));
		s.Run("button Canvas/Editor/AITestDialog/cancel\n" + Ctrl + "key p\n" + NoCtrl + "wait 0.5");
		// During a test Escape pauses, and Quit goes back to the editor.
		Assert.Contains("Canvas/PauseMenu/text: Map test paused | Quit returns to editing.", s.Run("key Escape\nwait 0.1\nshow"));
		s.Run("button Canvas/PauseMenu/menu/Quit\nwait 0.2");
		Assert.True(MapEditor.editing);
		s.Run("button Canvas/Editor/FileMenu/New3D\nbutton Canvas/Editor/NewDialog/yes\nwait 0.1\n" + Ctrl + "key p\n" + NoCtrl);
		// An empty new map has no spawn point, so no test starts.
		Assert.Equal("Canvas/EditorMessage: <size=25>Please add at least 1 spawnpoint.</size>", Msg(s));
		Assert.True(MapEditor.editing);
	}

	[Fact]
	public void PanAltitudeHomeLocksTransparencyAndViews() {
		Session s = Session.Start("outpost.ssm");
		s.Run("wait 1\nmouse 640 360\nhold d\nwait 0.5\nrelease d");
		Transform me = MapEditor.me.transform, cam = me.GetComponent<MapEditor>().mycam;
		Assert.True(me.position.x > 5 && me.position.z < -5);	// right on screen
		// Resting the mouse at the right edge pans further; Ctrl+= raises the grid.
		s.Run("mouse 1275 360\nwait 0.5\nmouse 640 360\n" + Ctrl + "key =\n" + NoCtrl + "wait 1");
		Assert.True(me.position.x > 25);
		Assert.Equal(1, me.Find("grid").position.y);	// one step up
		s.Run("key Home\nwait 0.1");
		// Home centres the editor on the loaded map's bounds.
		Assert.Equal(MapSaveLoad.mapBounds.center, me.position);
		// x toggles the X lock, t changes the coordinate readout, and Projection switches to
		// perspective.
		string shown = s.Run("key x\nkey t\nbutton Canvas/Editor/Toolbox/Projection\nwait 0.1\nshow");
		Assert.Contains("Canvas/Editor/Toolbox/LockX/Text: X lock", shown);
		Assert.Contains("Canvas/EditorCoords: 10 blocks", shown);
		Assert.Contains("Canvas/Editor/Toolbox/Projection/Text: Persp", shown);
		// Keypad1 turns the camera to yaw 270 with no pitch.
		s.Run("key Keypad1\nwait 1");
		Assert.Equal(new Vector3(0, 270, 0), cam.eulerAngles);
		s.Run("mouse 1216 677\nclick 0\nwait 1");	// the gizmo's Y+ arm
		Assert.Equal(90, cam.eulerAngles.x, 1);
		// Dragging with the right button and Mouse X moves the yaw off 270.
		s.Run("mouse 640 360\ndown 1\naxis \"Mouse X\" 3\nwait 0.2\naxis \"Mouse X\" 0\nup 1");
		Assert.NotEqual(270, cam.eulerAngles.y, 1);
		// Pressing t again and starting a test puts the frame rate in the readout.
		Assert.Contains("Canvas/EditorCoords: 60.00 FPS", s.Run("key t\n" + Ctrl + "key p\n" + NoCtrl + "wait 1\nshow"));
	}

	// A map stream in the given format version: one block, one spawn point (from SSV102), two
	// waypoints with paths (SSV103).
	static MemoryStream Stream(string version, int blockCount = 1) {
		var m = new MemoryStream();
		var w = new BinaryWriter(m);
		// BinaryWriter writes the version as a length-prefixed string.
		w.Write(version);
		w.Write(0);
		if (version != "SSV100") w.Write(0);
		w.Write(blockCount);
		// One block from (-8,-2,-8) to (8,2,8), which loads as position (0,0,0) with scale
		// (16,4,16); a blockCount above 1 leaves the stream short.
		foreach (int v in new[] { -8, -2, -8, 8, 2, 8 }) w.Write(v);
		// SSV102 and SSV103 add one spawn point record.
		if (version == "SSV102" || version == "SSV103") { w.Write(1); w.Write(0); w.Write(2); w.Write(0); w.Write(0); }
		// SSV103 adds two waypoints, at (-4,6,0) and (4,6,0), then their paths.
		if (version == "SSV103") {
			w.Write((byte)12);
			w.Write(2);
			foreach (int v in new[] { -4, 6, 0, 4, 6, 0 }) w.Write(v);
			w.Write(1); w.Write(1); w.Write(1); w.Write(0);
			w.Write(0.5f); w.Write(0.5f);
		}
		w.Flush();
		// Rewinds so the loader reads from the first byte.
		m.Position = 0;
		return m;
	}

	[Fact]
	public void MapSaveLoad_EachFormatVersionLoadsAndSavesAsTheLatest() {
		Session s = Session.Start("ledges.ssm2d");
		s.Run("wait 0.5");
		foreach (string v in new[] { "SSV100", "SSV101", "SSV102", "SSV103" }) {
			// Only SSV101 is loaded with the 2D flag, and mode2d follows that flag; each version
			// returns 1.
			Assert.Equal(1, MapSaveLoad.LoadMapStream(Stream(v), v == "SSV101"));
			s.Run("wait 0.05");
			Assert.Equal(v == "SSV101", MapEditor.mode2d);
			Assert.Equal("(0,0,0)(16,4,16)", string.Join(" ", Block.list.Select(b => V(b.transform.position) + V(b.transform.localScale))));
			Assert.Equal(v == "SSV102" || v == "SSV103" ? 1 : 0, SpawnPoint.list.Count);
			Assert.Equal(v == "SSV103" ? 2 : 0, AIOutliner.waypoint.Count);
		}
		// The waypoint density from the last stream, SSV103, is 2.
		Assert.Equal(2, AIOutliner.densityOfWaypoints);
		string saved = World(), file = Path.Combine(s.folder, "maps", "round.ssm");
		Assert.Equal(1, MapSaveLoad.SaveMap("round.ssm"));
		// The saved file starts with the newest version string.
		Assert.Equal("SSV103", new BinaryReader(File.OpenRead(file)).ReadString());
		Assert.Equal(1, MapSaveLoad.LoadMap(file, true));
		s.Run("wait 0.05");
		// Reloading the saved file restores the same blocks, objects, waypoints, paths and
		// density.
		Assert.Equal(saved, World());
		Assert.Equal(2, AIOutliner.densityOfWaypoints);
	}

	[Fact]
	public void MapSaveLoad_FailureCodes() {
		Session s = Session.Start("outpost.ssm");
		s.Run("wait 0.5");
		int blocks = Block.list.Count;
		// -3 for a missing file.
		Assert.Equal(-3, MapSaveLoad.LoadMap("nosuch.ssm"));	// the scene is left alone
		s.Run("wait 0.05");
		Assert.Equal(blocks, Block.list.Count);
		// -2 for an unknown version, and unlike -3 the scene is cleared.
		Assert.Equal(-2, MapSaveLoad.LoadMapStream(Stream("SSV999"), false));	// unknown version
		s.Run("wait 0.05");
		Assert.Empty(Block.list);
		// A count of 5 with one block's data gives -1, clearing blocks and objects.
		Assert.Equal(-1, MapSaveLoad.LoadMapStream(Stream("SSV103", 5), false));	// truncated
		s.Run("wait 0.05");
		Assert.Empty(Block.list);
		Assert.Empty(MapObject.list);
	}
}
