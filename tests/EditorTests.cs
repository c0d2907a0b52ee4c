/*
 * Drives the map editor through a Session's script of host commands and checks the scene through
 * Block.list and MapObject.list. Each test opens the editor with Editor(), sends scripts built by
 * Drag and Place, and compares World(), a sorted text of block corners and object positions
 * rounded to whole units, or the last editor message read back by Msg. Ctrl shortcuts are script
 * text as well: the key line sits between the hold and release lines in Ctrl and NoCtrl.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The map editor opened from the title, with blocks, selection and clipboard, objects,
// undo and redo, driven through the host's commands; then the rules they rest on.
public class EditorTests {
	/// <summary>
	/// Every shortcut here is sent as Ctrl, the key line, then NoCtrl, so the modifier is released
	/// before the next command.
	/// </summary>
	const string Ctrl = "hold LeftControl\n", NoCtrl = "release LeftControl\n";

	// The editor opened from the title menu, zoomed out a little, the mouse at the screen centre.
	static Session Editor() {
		Session s = Session.Start();
		// The waits let the menu and then the editor come up before input arrives; the five "key
		// -" lines are the zoom-out.
		s.Run("wait 1\nbutton Canvas/MainMenu/MapEditor\nwait 1\nmouse 640 360\nwait 0.2\n" + string.Concat(Enumerable.Repeat("key -\n", 5)) + "wait 0.5");
		return s;
	}
	// Press on the grid (level y), drag, release, then click at height top (3D); a 2D drag has no top.
	static string Drag(float x1, float z1, float x2, float z2, float top, float y = 0, string tool = "Add") {
		// Worked example: Drag(-4, -2, 4, 2, 2) outlines x -4..4 and z -2..2 on the grid, then
		// clicks at height 2, giving the block (-4,0,-2)-(4,2,2) that later tests assert.
		string s = $"button Canvas/Editor/Toolbox/{tool}\npoint {x1} {y} {z1}\nwait 0.1\ndown 0\nwait 0.1\npoint {x2} {y} {z2}\nwait 0.1\nup 0\nwait 0.1\n";
		return s + $"point {x2} {top} {z2}\nwait 0.1\nclick 0\nwait 0.1\n";
	}
	static string Place(string button, float x, float y, float z) {
		// The object lands where the editor puts it: Place("Health", 1, 2, 1) on a block of height
		// 2 is asserted below as Health(1,7,1).
		return $"button Canvas/Editor/Toolbox/Objects\nbutton Canvas/Editor/Toolbox/ObjectMenu/{button}\nwait 0.1\npoint {x} {y} {z}\nwait 0.1\nclick 0\nwait 0.1\n";
	}
	/// <summary>
	/// Rounds each axis to the nearest whole number, so float noise from rotations and mirrors
	/// cannot change the compared text.
	/// </summary>
	static string V(Vector3 v) { return $"({Mathf.RoundToInt(v.x)},{Mathf.RoundToInt(v.y)},{Mathf.RoundToInt(v.z)})"; }
	/// <summary>
	/// Worked example: a block at (0,1,0) with scale (8,2,4) prints as its two corners,
	/// (-4,0,-2)-(4,2,2).
	/// </summary>
	static string Box(Transform t) { return V(t.position - t.localScale * 0.5f) + "-" + V(t.position + t.localScale * 0.5f); }
	/// <summary>
	/// Sorted, so the text does not depend on the order of Block.list; with no blocks it is the
	/// empty string.
	/// </summary>
	static string Blocks() { return string.Join(" ", Block.list.Select(b => Box(b.transform)).OrderBy(x => x)); }
	static string Objects() { return string.Join(" ", MapObject.list.Select(m => m.name + V(m.transform.position)).OrderBy(x => x)); }
	/// <summary>
	/// With nothing in the scene this yields " | ", which the tests assert after cut and undo.
	/// </summary>
	static string World() { return Blocks() + " | " + Objects(); }
	/// <summary>
	/// The short wait lets the message appear; LastOrDefault takes the newest matching line and
	/// gives null when there is none.
	/// </summary>
	static string Msg(Session s) { return s.Run("wait 0.05\nshow").Split('\n').LastOrDefault(l => l.StartsWith("Canvas/EditorMessage: ")); }

	[Fact]
	public void OpenEditorFromMenuCtrlMAndCommandLine() {
		Assert.Contains("Canvas/Editor/Toolbox/Add/Text: Add", Editor().Show());
		Assert.True(MapEditor.editing);
		Session s = Session.Start();
		// Ctrl+M on the title screen opens the editor too, here with no blocks.
		s.Run("wait 1\n" + Ctrl + "key m\n" + NoCtrl + "wait 1");
		Assert.True(MapEditor.editing);
		Assert.Empty(Block.list);
		// Passing the title map's file name starts straight in the editor with that map loaded, in
		// game mode 0.
		s = Session.Start("title.title");
		s.Run("wait 1");
		Assert.True(MapEditor.editing);
		Assert.Equal(0, Globals.mode);
		Assert.True(Block.list.Count > 3 && SpawnPoint.list.Count > 1);
	}

	[Fact]
	public void BlocksByDraggingErasingAndDepthIn2D() {
		Session s = Editor();
		// Read before release: x -2..2 is 4, the height is still 0, and z -2..3 is 5.
		string shown = s.Run("button Canvas/Editor/Toolbox/Add\npoint -2 0 -2\nwait 0.1\ndown 0\nwait 0.1\npoint 2 0 3\nwait 0.1\nshow");
		Assert.Contains("Canvas/EditorCoords: 4 x 0 x 5", shown);
		// Releasing fixes the base; pointing at height 3 and clicking sets the top.
		s.Run("up 0\nwait 0.1\npoint 2 3 3\nwait 0.1\nclick 0\nwait 0.1");
		Assert.Equal("(-2,0,-2)-(2,3,3)", Blocks());
		s.Run(Drag(0, -6, 1, 6, 3, 0, "Erase"));	// cuts the block in two
		// Worked: erasing x 0..1 leaves x -2..0 and x 1..2, each with full height and depth.
		Assert.Equal("(-2,0,-2)-(0,3,3) (1,0,-2)-(2,3,3)", Blocks());
		// A fresh 2D map, then one Ctrl+scroll step changes the depth given to new blocks.
		s.Run("button Canvas/Editor/FileMenu/New2D\nbutton Canvas/Editor/NewDialog/yes\nwait 0.5\n" + Ctrl + "axis \"Mouse ScrollWheel\" 0.1\nwait 0.02\naxis \"Mouse ScrollWheel\" 0\n" + NoCtrl);
		Assert.Equal("Canvas/EditorMessage: Block depth: 6", Msg(s));
		s.Run("button Canvas/Editor/Toolbox/Add\npoint -2 0 0\nwait 0.1\ndown 0\nwait 0.1\npoint 2 3 0\nwait 0.1\nup 0\nwait 0.1");
		// In 2D the drag spans x and y on the plane z = 0 with no height click, and the block
		// takes depth 6 centred there: z -3..3.
		Assert.Equal("(-2,0,-3)-(2,3,3)", Blocks());
	}

	[Fact]
	public void SelectionAndClipboard() {
		Session s = Editor();
		s.Run(Drag(-4, -2, 4, 2, 2) + Place("Health", 2, 2, 0));
		s.Run("key Delete");
		Assert.Equal("Canvas/EditorMessage: <size=25>Nothing selected.</size>", Msg(s));
		s.Run(Ctrl + "key v\n" + NoCtrl);
		Assert.Equal("Canvas/EditorMessage: <size=25>Nothing to paste.</size>", Msg(s));
		s.Run(Drag(-5, -5, 6, 5, 8, 0, "Select"));
		// 11 x 8 x 10 is x -5..6, the top 8 and z -5..5, enclosing both the block and the Health.
		Assert.Contains("Canvas/EditorCoords: 11 x 8 x 10", s.Show());
		s.Run("button Canvas/Editor/Toolbox/EditMenu/RotateY+\nwait 0.1");	// about (0, 4, 0)
		// The 8-long, 4-wide block turns into a 4-wide, 8-long one; the Health at x 2 moves to z
		// -2.
		Assert.Equal("(-2,0,-4)-(2,2,4) | Health(0,7,-2)", World());
		s.Run(Ctrl + "key x\n" + NoCtrl);
		Assert.Equal("Canvas/EditorMessage: Cut", Msg(s));
		Assert.Equal(" | ", World());
		// The clipboard follows the pointer to (20,0,0); MirrorZ applies during the paste and the
		// click places it.
		s.Run(Ctrl + "key v\n" + NoCtrl + "point 20 0 0\nwait 0.2\nbutton Canvas/Editor/Toolbox/EditMenu/MirrorZ\nclick 0\nwait 0.2");
		Assert.Equal("(18,-4,-5)-(22,-2,3) | Health(20,3,1)", World());
		s.Run(Ctrl + "key z\n" + NoCtrl);	// the paste is one step
		Assert.Equal(" | ", World());
	}

	[Fact]
	public void ObjectsChosenPlacedRefusedAndDeleted() {
		Session s = Editor();
		// Each available object has a menu button named after it without spaces, and pressing it
		// makes that prefab the one placed.
		foreach (GameObject o in EditMode.me.availableObjects) {
			s.Run("button Canvas/Editor/Toolbox/Objects\nbutton Canvas/Editor/Toolbox/ObjectMenu/" + o.name.Replace(" ", ""));
			Assert.Same(o, EditMode.me.objectPrefab);
		}
		// key ] steps from Health to the next object, Jetpack, before the second click.
		s.Run(Drag(-4, -4, 4, 4, 2) + Place("Health", 1, 2, 1) + "key ]\npoint -2 2 -2\nwait 0.1\nclick 0\nwait 1");	// simple mode: on top
		Assert.Equal("(-4,0,-4)-(4,2,4) | Health(1,7,1) Jetpack(-2,7,-2)", World());
		Assert.Contains("ObjectMenu/Health/Text: Health (1)", s.Show());
		// With simple mode toggled off, the click goes to grid point (1,0,1), inside the block,
		// and is refused.
		s.Run("button Canvas/Editor/Toolbox/SimpleMode\npoint 1 0 1\nwait 0.1\nclick 0");
		Assert.Equal("Canvas/EditorMessage: <size=25>Can't place objects inside blocks.</size>", Msg(s));
		// Two [ steps choose Spawnpoint Red, placed beside the block; simple mode is toggled back
		// on and Ctrl is held over the Health at (1,7,1), which offers it for deletion.
		s.Run("key [\nkey [\npoint 6 0 6\nwait 0.1\nclick 0\nwait 0.1\nbutton Canvas/Editor/Toolbox/SimpleMode\npoint 1 7 1\n" + Ctrl + "wait 0.1");
		Assert.Contains("Canvas/EditorDeleter/Text: Delete <b>Health</b>", s.Show());
		s.Run("click 0\n" + NoCtrl + "wait 1");
		Assert.Equal("Jetpack(-2,7,-2) Spawnpoint Red(6,0,6)", Objects());
		Assert.Contains("ObjectMenu/Health/Text: Health (0)", s.Show());
	}

	[Fact]
	public void UndoAndRedo() {
		Session s = Editor();
		s.Run(Drag(-4, -4, 4, 4, 2));	// a step left behind by an earlier editor
		// A fresh editor starts with an empty history, so the first undo has nothing to undo.
		s = Editor();
		s.Run(Ctrl + "key z\n" + NoCtrl);
		Assert.Equal("Canvas/EditorMessage: <size=25>No more undo steps.</size>", Msg(s));
		s.Run(Drag(-4, -4, 4, 4, 2) + Place("Jetpack", 1, 2, 1));
		string full = World();
		// Undo takes back the newer step, the Jetpack, and keeps the block.
		s.Run(Ctrl + "key z\n" + NoCtrl);
		Assert.Equal("Canvas/EditorMessage: Undo", Msg(s));
		Assert.Equal("(-4,0,-4)-(4,2,4) | ", World());
		s.Run(Ctrl + "key z\n" + NoCtrl + Ctrl + "key z\n" + NoCtrl);
		Assert.Equal(" | ", World());
		Assert.Equal("Canvas/EditorMessage: <size=25>No more undo steps.</size>", Msg(s));
		// Ctrl+Shift+Z is redo; two redos restore both steps.
		s.Run(Ctrl + "hold LeftShift\nkey z\nkey z\nrelease LeftShift\n" + NoCtrl);
		Assert.Equal("Canvas/EditorMessage: Redo", Msg(s));
		Assert.Equal(full, World());
	}

	// Rules: each kind of edit action (add/delete/choose+modify of blocks and of objects, selection)
	// is undone to the state before it and redone to the state after it.
	[Fact]
	public void HistoryUndoesAndRedoesEveryActionKind() {
		Session s = Editor();
		string[] steps = { Drag(-4, -2, 4, 2, 2), Place("Health", 3, 2, 1), Drag(2, -6, 6, 6, 8, 0, "Erase"), Place("Jetpack", -2, 2, 0),
			Drag(-5, -3, 3, 3, 8, 0, "Select"), "button Canvas/Editor/Toolbox/EditMenu/RotateY+\nwait 0.1" };
		// world[0] is the empty map and world[i] the scene after step i, so undoing step i+1 must
		// give world[i].
		var world = new System.Collections.Generic.List<string> { World() };
		foreach (string step in steps) { s.Run(step); world.Add(World()); }
		// The Health at x 3 is missing because the erase over x 2..6 removed it too, leaving the
		// block at x -4..2 to turn with the Jetpack.
		Assert.Equal("(-3,0,-3)-(1,2,3) | Jetpack(-1,7,1)", world[6]);	// about (-1, 4, 0)
		for (int i = 5; i >= 0; i--) {
			s.Run(Ctrl + "key z\n" + NoCtrl);
			Assert.Equal("Canvas/EditorMessage: Undo", Msg(s));
			Assert.Equal(world[i], World());
		}
		for (int i = 1; i <= 6; i++) {
			s.Run(Ctrl + "hold LeftShift\nkey z\nrelease LeftShift\n" + NoCtrl);
			Assert.Equal("Canvas/EditorMessage: Redo", Msg(s));
			Assert.Equal(world[i], World());
		}
	}

	// Rules: a face is culled (its plate and two triangles) only where a neighbour covers it whole.
	[Fact]
	public void CullFacesDropsOnlyFullyCoveredFaces() {
		Session s = Editor();
		// A (0,0,0)-(4,2,4), B (4,0,-2)-(6,4,6) against A's +x side, C (-2,0,0)-(0,1,4) against
		// A's -x side; the spawn point lets the map be tested.
		s.Run(Drag(0, 0, 4, 4, 2) + Drag(4, -2, 6, 6, 4) + Drag(-2, 0, 0, 4, 1) + Place("Spawnpoint", 2, 2, 2));
		s.Run(Ctrl + "key p\n" + NoCtrl + "wait 0.1");	// test the map: the blocks are batched
		Assert.False(MapEditor.editing);
		var culled = Batcher.me.transform.Find("root").GetComponentsInChildren<BlockData>().Select(d => {
			// A culled face has no child object of its name.
			string[] gone = new[] { "Xpos", "Xneg", "Ypos", "Yneg", "Zpos", "Zneg" }.Where(f => !d.transform.Find(f)).ToArray();
			// Each face is two triangles of three indices: six faces give 36, and each culled face
			// takes away 6.
			Assert.Equal(3 * (12 - 2 * gone.Length), d.GetComponent<MeshFilter>().mesh.triangles.Length);
			return Box(d.transform) + ":" + string.Join(",", gone);
		});
		// Worked: A's +x face (y 0..2, z 0..4) lies within B's side, and C's +x face (y 0..1)
		// within A's, so both go; A's -x face is only half covered by the lower C, and B's -x face
		// only partly by A, so they stay.
		Assert.Equal("(-2,0,0)-(0,1,4):Xpos (0,0,0)-(4,2,4):Xpos (4,0,-2)-(6,4,6):", string.Join(" ", culled.OrderBy(x => x)));
	}

	// Rules: erasing cuts the blocks the region crosses, honouring the affect toggles; adding inside
	// a block cuts it and Cleanup merges the pieces back; lined-up blocks merge.
	[Fact]
	public void EraseCutsCrossingBlocksAndCleanupMerges() {
		Session s = Editor();
		// The second drag lies inside the first block, which is cut and merged back into one.
		s.Run(Drag(-4, -2, 4, 2, 2) + Drag(-1, -1, 1, 1, 2));
		Assert.Equal("(-4,0,-2)-(4,2,2)", Blocks());
		s.Run(Drag(2, 0, 6, 6, 2, 0, "Erase"));
		// Worked: 8 * 2 * 4 = 64, less the erased 2 * 2 * 2 corner, is 56, however the remainder
		// was split.
		Assert.Equal(56, Block.list.Sum(b => b.transform.localScale.x * b.transform.localScale.y * b.transform.localScale.z));
		// Centre (4,1,3) with half-size (2,1,3) is exactly the erased box x 2..6, y 0..2, z 0..6.
		Assert.DoesNotContain(Block.list, b => MapEditor.Intersect(b.transform.position, b.transform.localScale * 0.5f, new Vector3(4, 1, 3), new Vector3(2, 1, 3)));
		s.Run(Drag(2, 0, 4, 2, 2));
		Assert.Equal("(-4,0,-2)-(4,2,2)", Blocks());
		// With AffectBlocks toggled off, the same erase takes only the Health.
		s.Run(Place("Health", 3, 2, 1) + "button Canvas/Editor/Toolbox/AffectBlocks\n" + Drag(2, -6, 6, 6, 8, 0, "Erase"));
		Assert.Equal("(-4,0,-2)-(4,2,2) | ", World());
		// AffectBlocks back on and AffectObjects off: the erase now cuts the block to x -4..2 and
		// keeps the Health.
		s.Run(Place("Health", 3, 2, 1) + "button Canvas/Editor/Toolbox/AffectBlocks\nbutton Canvas/Editor/Toolbox/AffectObjects\n" + Drag(2, -6, 6, 6, 8, 0, "Erase"));
		Assert.Equal("(-4,0,-2)-(2,2,2) | Health(3,7,1)", World());
	}

	// Rules: while pasting, rotations and mirrors turn the clipboard's blocks (kept axis-aligned) and
	// objects about the clipboard's rounded position.
	[Fact]
	public void ClipboardModifyRotatesAboutThePivot() {
		Session s = Editor();
		// Copy rather than cut, so the originals stay; the paste is moved to (20,0,0).
		s.Run(Drag(-4, -2, 4, 2, 2) + Place("Health", 2, 2, 0) + Drag(-5, -5, 5, 5, 8, 0, "Select") + Ctrl + "key c\nkey v\n" + NoCtrl + "point 20 0 0\nwait 0.2");
		foreach (string b in new[] { "RotateX+", "RotateZ-", "MirrorY" }) s.Run("button Canvas/Editor/Toolbox/EditMenu/" + b);
		s.Run("click 0\nwait 0.2");
		// The 8 x 2 x 4 block ends as 4 x 8 x 2, still two corners, so axis-aligned.
		Assert.Equal("(-4,0,-2)-(4,2,2) (18,-5,-4)-(22,3,-2) | Health(2,7,0) Health(20,1,3)", World());
	}
}
