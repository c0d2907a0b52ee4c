/*
 * Loads and saves editor maps as a binary stream. The stream holds a version string, a
 * length-prefixed byte block and an int (both skipped on load), block corner pairs, placed objects
 * stored by index into the editor's object list, and an optional waypoint section with a density
 * flag, positions, per-waypoint path index lists and matching time lists. Awake resolves the maps
 * folder and caches the file dialog's text fields. Update and showDialog pick the visible panel
 * and record curMode, then gotConfirm runs LoadMap or SaveMap on the prompt text and reports the
 * returned status code. Every stream load clears the scene and edit history first, and
 * RecalcBounds recomputes mapBounds and the editor's death height.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using UnityEngine.UI;

public class MapSaveLoad : MonoBehaviour
{
	//Static Variables
	public static MapSaveLoad me;
	public static string mapsPath = "./maps/";
	public static string mapsExtension = ".ssm";
	public static string mapsExtension2d = ".ssm2d";
	/// <summary>
	/// Written by SaveMap. Loading accepts it or any entry of compatibleMWs, and SSV100 has no int
	/// after the skipped bytes, SSV100 and SSV101 have no object section, and everything before
	/// SSV103 has no waypoint section.
	/// </summary>
	public static string magicWord = "SSV103";
	public static List<string> compatibleMWs = new List<string> {"SSV100", "SSV101", "SSV102"};
	/// <summary>
	/// Update loads this on the first frame spent in editing mode, then empties it so it runs once.
	/// </summary>
	public string loadOnStart;//assigned if map passed in on command line

	//common 2d dialog boxes
	public GameObject filedialog;
	public GameObject newdialog;
	public GameObject helpdialog;
	public GameObject publishdialog;
	Text fdTitle;
	Text fdSideText;
	Text confirmText;
	[HideInInspector]
	public InputField prompt;

	/// <summary>
	/// Last type passed to showDialog other than 4; gotConfirm only acts on 0 (open) and 1 (save).
	/// </summary>
	public static int curMode = 0;
	public MapDialogButtonSwitcher switcher;
	/// <summary>
	/// Starts as a zero-size box at the origin, so after RecalcBounds it always contains the
	/// origin.
	/// </summary>
	public static Bounds mapBounds;
	/// <summary>
	/// RecalcBounds puts MapEditor.yDeath this far below the lowest point of the map.
	/// </summary>
	public static float heightFromDeath = 100;

	void Awake()
	{
		me = this;
		curMode = 0;
		// Children are found by name, so the dialog must contain "title", "sidetext", "confirm"
		// and "input" or Awake throws.
		fdTitle = filedialog.transform.Find("title").GetComponent<Text>();
		fdSideText = filedialog.transform.Find("sidetext").GetComponent<Text>();
		confirmText = filedialog.transform.Find("confirm").GetChild(0).GetComponent<Text>();
		prompt = filedialog.transform.Find("input").GetComponent<InputField>();
		mapBounds = new Bounds(Vector3.zero, Vector3.zero);

		//be sure the maps path exists
		if (Options.customMapsPath != string.Empty)
			SetPath(Options.customMapsPath);

		// Runs when neither the custom path nor the relative default exists, trying the game data
		// folder, then persistent data, and creating the latter as a last resort.
		if (!Directory.Exists(mapsPath))
		{
			if (Directory.Exists(Application.dataPath + "/maps/")) //first, look inside game folder (TribesSFM/maps)
			{
				mapsPath = Application.dataPath + "/maps/";
			}
			else if (Directory.Exists(Application.persistentDataPath + "/maps/")) //second, check AppData
			{
				mapsPath = Application.persistentDataPath + "/maps/";
			}
			else //finally, make an AppData folder
			{
				mapsPath = Application.persistentDataPath + "/maps/";
				Directory.CreateDirectory(mapsPath);
			}
		}
	}

	public static void SetPath(string path)
	{
		// Makes mapsPath + fname a valid path, e.g. "/home/u/maps" becomes "/home/u/maps/"; a
		// folder that does not exist leaves mapsPath unchanged.
		if (!path.EndsWith("" + Path.DirectorySeparatorChar) && !path.EndsWith("" + Path.AltDirectorySeparatorChar))
			path += Path.DirectorySeparatorChar;
		if (Directory.Exists(path))
		{
			mapsPath = path;
		}
	}
	
	void Update () {
		// Shortcuts and the pending command-line load only run while editing and not while AI
		// testing.
		if (!MapEditor.editing || AIOutliner.me.testing)
			return;

		if (loadOnStart != string.Empty) {
			LoadMap(loadOnStart);
			loadOnStart = string.Empty;
		}
		//check modifier keys here because they are being set by the mapeditor menu items
		if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftCommand))
		{
			if (Input.GetKeyDown(KeyCode.N))
			{
				// Ctrl+N reopens the new-map dialog in the same mode as the last new request,
				// since wait2d is set by showDialog(2) and showDialog(-2).
				if (!wait2d)
					showDialog(2);
				else
					showDialog(-2);
			}
			else if (Input.GetKeyDown(KeyCode.O))
				showDialog(0);
			else if (Input.GetKeyDown(KeyCode.S))
				showDialog(1);
		}
	}
	
	/// <summary>
	/// Full mapping: 0 open, 1 save, 2 new 3D, -2 new 2D, 3 help, 4 publish. Type 4 returns before
	/// curMode changes, so a later confirm still uses the earlier mode.
	/// </summary>
	public void showDialog(int type) { //0=open, 1=save, 2=new
		if (type == 4)
		{
			newdialog.SetActive(false);
			filedialog.SetActive(false);
			helpdialog.SetActive(false);
			publishdialog.SetActive(true);
			return;
		}

		curMode = type;
		
		//2=new, 3=help
		if (type == 3) {
			newdialog.SetActive(false);
			filedialog.SetActive(false);
			helpdialog.SetActive(true);
			publishdialog.SetActive(false);
			return;
		}

		helpdialog.SetActive(false);
		
		if (type == 2)
		{
			wait2d = false;
			newdialog.SetActive(true);
			filedialog.SetActive(false);
			publishdialog.SetActive(false);
			return;
		}
		else if (type == -2)
		{
			wait2d = true;
			newdialog.SetActive(true);
			filedialog.SetActive(false);
			publishdialog.SetActive(false);
			return;
		}
		else {
			newdialog.SetActive(false);
			publishdialog.SetActive(false);

		}
		
		//2 doesnt go past here
		
		filedialog.SetActive(true);
		
		if (type == 0)
			fdTitle.text = "Open Map";
		else fdTitle.text = "Save Map";
		
		if (type == 0)
			fdSideText.text = "Open:";
		else fdSideText.text = "Save As";
		if (type == 0)
			confirmText.text = "Open";
		else confirmText.text = "Save";
	}
	
	bool wait2d; //true if we click clear in 2d and confirm it
	/// <summary>
	/// Chooses 2D or 3D from wait2d before clearing; in 2D this object is also moved back to the
	/// origin.
	/// </summary>
	public void requestClearMap()
	{
		MapEditor.mode2d = wait2d;
		if (wait2d)
			transform.position = Vector3.zero;
		ClearMap();
		newdialog.SetActive(false);
	}
	
	/// <summary>
	/// Resets waypoint data with density -1 (meaning unset), destroys every block and map object,
	/// and resets each AI controller so soldiers drop paths built on the old waypoints.
	/// </summary>
	public static void ClearMap() //clear map geometry but not gameplay settings
	{
		AIOutliner.ClearWaypoints();
		AIOutliner.densityOfWaypoints = -1;

		mapBounds = new Bounds(Vector3.zero, Vector3.zero);
		//remove existing map stuff
		foreach (Block block in Block.list)
		{
			block.noRebuild = true;
			Object.Destroy(block.gameObject);
		}
		
		foreach (MapObject mapobject in MapObject.list)
		{
			Object.Destroy(mapobject.gameObject);
		}
		
		foreach (Soldier s in Soldier.list) { //clear paths
			AIController ai = s.gameObject.GetComponent<AIController>();
			if (ai)
				ai.Reset();
		}

		AIOutliner.needsRebuild = false;
	}

	/// <summary>
	/// Returns 1 on success, -3 if the file is missing (before touching the scene), -2 for an
	/// unknown version and -1 for a truncated or unreadable file. The path is relative to mapsPath
	/// unless absolutePath is set.
	/// </summary>
	public static int LoadMap(string fname, bool absolutePath=false)
	{//reads the map into the scene from the map filename
		string fullname = mapsPath + fname;
		if (absolutePath)
			fullname = fname;
		if (!File.Exists(fullname))
			return -3;
		ClearMap();
		EditHistory.Clear();
		int rval = -3; //file not found

		using (FileStream stream = new FileStream(fullname, FileMode.Open, FileAccess.Read)) {
			// The extension selects 2D, e.g. "arena.ssm2d" loads in 2D and "arena.ssm" in 3D.
			rval = LoadMapStream(stream, fullname.EndsWith(mapsExtension2d));
		}
		// Only successful loads reach the recent list, and files ending in ".title" are kept off
		// it.
		if (rval > 0 && !fullname.EndsWith(".title"))
			MapRepo.AddMRUByName(fullname, true); //don't deal with lookup issues until we try to load later ;)
		return rval;
	}

	/// <summary>
	/// Disposing the BinaryReader also closes the passed stream, so callers cannot reuse it
	/// afterwards.
	/// </summary>
	public static int LoadMapStream(Stream stream, bool is2d)
	{//reads the map from a stream rather than from disk
		ClearMap();
		EditHistory.Clear();
		int rval = -10; //exception
		
		using (BinaryReader reader = new BinaryReader (stream)) {
			rval = 1;
			try {
				//Read "SSV103"
				string mword = reader.ReadString();
				// An unknown version reads nothing more and returns -2, but still runs the
				// post-load steps below on the now empty scene.
				if (!mword.Equals(magicWord) && !compatibleMWs.Contains(mword)) {
					rval = -2; //file corrupted
				}
				else {
					//Read & ignore this data
					int dataLength = ReadCount(reader, 1);
					reader.ReadBytes(dataLength);
					if (mword != "SSV100") {
						//Read & ignore uint
						reader.ReadInt32();
					}
					
					//Blocks
					int blockCount = reader.ReadInt32();
					for (int i = 0; i < blockCount; i++) {
						Vector3 startPos = ReadIntVector(reader);
						Vector3 endPos = ReadIntVector(reader);
						// Corners are integers relative to the saved center, so the loaded map
						// sits around the origin.
						MapEditor.me.AddCube(startPos, endPos);
					}
					
					//Objects
					//-32-bit int: number of map objects
					//for each map object:
					//-32-bit int: x position
					//-32-bit int: y position
					//-32-bit int: z position
					//-32-bit int: index of object in map editor list
					AIOutliner.waypoint.Clear();
					if (mword != "SSV100" && mword != "SSV101") {
						int objCount = reader.ReadInt32();
						for (int i = 0; i < objCount; i++) {
							Vector3 pos = ReadIntVector(reader);
							int objInd = reader.ReadInt32();

							// Index -1 (written by SaveMap for an unknown prefab) and out-of-range
							// indices are skipped, so that object is simply missing.
							if (objInd >= 0 && objInd < EditMode.me.availableObjects.Count) {//prevent -1 from being deleted (used in mp load)
								GameObject prefab = EditMode.me.availableObjects[objInd];
								GameObject aMapObject = GameObject.Instantiate(prefab, pos, Quaternion.identity);
								// Instantiate appends "(Clone)" to names; restoring the prefab
								// name lets EditMode.getObjectInd find it on the next save.
								aMapObject.name = prefab.name;
							}
						}
					}
					
					if (mword != "SSV100" && mword != "SSV101" && mword != "SSV102") {
						// SaveMap writes 0 for no waypoints or 10 + density, so 10 to 13 map back
						// to 0 to 3 (e.g. density 2 saved as 12); 1 is read as density 1. Any
						// other nonzero flag sets hasWaypoints but leaves density at -1 from
						// ClearMap.
						byte densityFlag = reader.ReadByte();
						AIOutliner.hasWaypoints = densityFlag > 0;
						if (densityFlag == 1 || densityFlag == 11)
							AIOutliner.densityOfWaypoints = 1;
						else if (densityFlag == 10)
							AIOutliner.densityOfWaypoints = 0;
						else if (densityFlag == 12)
							AIOutliner.densityOfWaypoints = 2;
						else if (densityFlag == 13)
							AIOutliner.densityOfWaypoints = 3;
						if (AIOutliner.hasWaypoints) {
							// 12 bytes per waypoint: three int32 coordinates.
							int waypointListCount = ReadCount(reader, 12);
							
							AIOutliner.waypoint.Clear();
							for (int i = 0; i < waypointListCount; i++) {
								AIOutliner.waypoint.Add(ReadIntVector(reader));
							}
							
							AIOutliner.UpdatePickupWaypoints(false);

							//Read length of paths now. Pathlength of "0" means not a path point!
							AIOutliner.paths = new int[waypointListCount][];
							AIOutliner.pathTimes = new float[waypointListCount][];
							int[] pathLengths = new int[waypointListCount];
							for (int i = 0; i < waypointListCount; i++) {
								pathLengths[i] = ReadCount(reader, 4);
								AIOutliner.paths[i] = new int[pathLengths[i]];
								for (int j = 0; j < pathLengths[i]; j++)
									AIOutliner.paths[i][j] = reader.ReadInt32();
							}
							for (int i = 0; i < waypointListCount; i++) {
								AIOutliner.pathTimes[i] = new float[pathLengths[i]];
								for (int j = 0; j < pathLengths[i]; j++)
									AIOutliner.pathTimes[i][j] = reader.ReadSingle();
							}
						}
					}
				}
			} catch (EndOfStreamException e) {
				Debug.Log(e);
				rval = -1; //file corrupt or incompatible
			} catch (IOException e) {
				Debug.Log(e);
				rval = -1; //file corrupt or incompatible
			}
		}

		// Only -1 clears the partly built scene; a -2 result keeps the already cleared scene and
		// continues.
		if (rval == -1) { //aborted from midway through some stage
			ClearMap();
		}
		else {
			RecalcBounds();
			//note that this is not redundant, as sometimes this object exists already in 2d
			me.transform.position = Vector3.zero;
			MapEditor.mode2d = is2d;
			Globals.Set2dMode(MapEditor.mode2d);
			Vector3 camLocalTarget = Vector3.zero;
			// Cameras start 80 units back, halved when more than two local players share the
			// screen, e.g. three players give z = -40.
			camLocalTarget.z = -80 * (Soldier.localPlayerNum > 2 ? 0.5f : 1);
			foreach (GameObject g in PlayerUI.me.mpCamera) {
				g.transform.position = camLocalTarget;
				g.transform.rotation = Quaternion.identity;
			}
		}
		EditHistory.Clear();
		// Blocks are initialised only after the whole file is read and the history is cleared.
		foreach (Block block in Block.list)
		{
			block.Init(false);
		}
		AIOutliner.needsRebuild = false;

		return rval;
	}

	/// <summary>
	/// Returns 1, or -1 on an IO error or when any object's prefab is unknown; in the latter case
	/// the file is still written completely.
	/// </summary>
	public static int SaveMap(string fname, bool absolutePath=false)
	{//saves the map into a file of specified filename
		RecalcBounds();
		// The rounded center is subtracted from every coordinate so the saved map is centered on
		// the origin and integer blocks stay integer. E.g. one block spanning x 10 to 14 gives
		// bounds 0 to 14 (the origin is always included), center 7, saved as 3 to 7.
		Vector3 center = mapBounds.center;
		center.x = Mathf.Round(center.x);
		center.y = Mathf.Round(center.y);
		center.z = Mathf.Round(center.z);
		int rval = 1;
		string fullname = mapsPath + fname;
		if (absolutePath)
			fullname = fname;
		
		//start at the blocks
		try {
		using(FileStream fstream = new FileStream(fullname, FileMode.Create)) {
			using(BinaryWriter writer = new BinaryWriter (fstream)) {
					//Magic word and length
					writer.Write (magicWord); //"SSV103"
					// The first zero is read back as the skipped data length (no bytes), the
					// second as the ignored int.
					writer.Write(0); //uint32
					writer.Write(0); //uint32

					//Blocks
					writer.Write(Block.list.Count);
					foreach (Block block in Block.list) {
						Transform blockT = block.transform;
						// Corners are the block center plus or minus half its scale, rounded to
						// integers by WriteIntVector.
						WriteIntVector(writer,  blockT.position - blockT.localScale * 0.5f - center);
						WriteIntVector(writer,  blockT.position + blockT.localScale * 0.5f - center);
					}

					//Objects
					writer.Write (MapObject.list.Count);
					foreach (MapObject mapobject in MapObject.list) 
					{
						Transform objT = mapobject.transform;
						WriteIntVector(writer, objT.position - center);
						int objInd = EditMode.getObjectInd(mapobject.gameObject.name);
						if (objInd == -1)
							rval = -1; //prefab not found. just go with it, boss is gone either way
						writer.Write(objInd);
					}

					//Waypoints
					if (!AIOutliner.hasWaypoints)
						writer.Write((byte)0);
					else
						writer.Write((byte)(10 + AIOutliner.densityOfWaypoints));
					// The waypoint data follows only when the flag is nonzero, matching the
					// loader's hasWaypoints check.
					if (AIOutliner.hasWaypoints) //waypoint data if we have any
					{
						writer.Write(AIOutliner.waypoint.Count);
						for (int i = 0; i < AIOutliner.waypoint.Count; i++) {
							WriteIntVector(writer, AIOutliner.waypoint[i] - center);
						}


						// paths needs one entry per waypoint in waypoint order, because the loader
						// reads waypoint.Count lists. Times carry no counts, so each pathTimes[i]
						// must have the same length as paths[i].
						foreach (var path in AIOutliner.paths) {
							writer.Write (path.Length); //number of points in each entry's path
							foreach (var id in path)
								writer.Write (id);
						}

						foreach (var times in AIOutliner.pathTimes) {
							foreach (var time in times)
								writer.Write (time);
						}
					}
			}
		}
		} catch (System.Exception e) when (e is IOException || e is System.UnauthorizedAccessException) {
			Debug.Log(e);
			rval = -1; //exception
		}

		return rval;
	}

	/// <summary>
	/// The dialog closes only on success, so after a failure the user can correct the name; modes
	/// other than 0 and 1 do nothing.
	/// </summary>
	public void gotConfirm() { //makes the load/save happen
		if (switcher)
			switcher.Check(1);

		int rVal = 0;
		if (curMode == 0)
		{
			rVal = LoadMap(prompt.text);
			
			if (rVal == 1)
			{ //camera moves to center of loaded map
				MapEditor.me.setMessage("Opened");
				MapEditor.me.CenterView(0);
			}
			else if (rVal == -2)
				MapEditor.me.setMessage("File corrupted or incompatible!");
			else if (rVal == -3)
				MapEditor.me.setMessage("File not found!");
			else if (rVal == -1)
				MapEditor.me.setMessage("Error occurred while loading map!");
		}
		else if (curMode == 1)
		{
			rVal = SaveMap(prompt.text);
			if (rVal == 1)
				MapEditor.me.setMessage("Saved");
			else
				MapEditor.me.setMessage("<size=25>Error occurred. Map was not saved correctly.</size>");
		}
		if (rVal == 1)
			filedialog.SetActive(false);
	}
		
	//helper funcs for save/load format

	public static void WriteIntVector(BinaryWriter w, Vector3 v) {
		// Mathf.RoundToInt rounds halves to even, e.g. 2.5 becomes 2 and 3.5 becomes 4.
		w.Write(Mathf.RoundToInt(v.x));
		w.Write(Mathf.RoundToInt(v.y));
		w.Write(Mathf.RoundToInt(v.z));
	}

	/// <summary>
	/// Reads the 12 bytes written by WriteIntVector back as whole-number floats.
	/// </summary>
	public static Vector3 ReadIntVector(BinaryReader r) {
		Vector3 rval = Vector3.zero;
		rval.x = r.ReadInt32 ();
		rval.y = r.ReadInt32 ();
		rval.z = r.ReadInt32 ();
		return rval;
	}

	//reads a count and checks that the stream can hold that many entries
	private static int ReadCount(BinaryReader r, long bytesPerEntry) {
		// The product is computed in long to avoid overflow. E.g. 1000 waypoints at 12 bytes need
		// 12000 remaining bytes, or EndOfStreamException is thrown, which the callers turn into a
		// failure. Non-seekable streams only get the sign check.
		int count = r.ReadInt32();
		Stream s = r.BaseStream;
		if (count < 0 || (s.CanSeek && (long)count * bytesPerEntry > s.Length - s.Position))
			throw new EndOfStreamException();
		return count;
	}
	
	//If 0 is returned, map was not found or was corrupted.
	public static Vector3 GetMapDimensions(string fname, bool absolutePath=false) {
		string fullpath = mapsPath + fname;
		if (absolutePath)
			fullpath = fname;
		if (!File.Exists(fullpath))
			return Vector3.zero;
		Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
		using(FileStream fstream = new FileStream(fullpath, FileMode.Open, FileAccess.Read)) {
			using(BinaryReader reader = new BinaryReader (fstream)) {
				try {
					//Read "SSV100"
					string mword = reader.ReadString();
					if (!mword.Equals(magicWord) && !compatibleMWs.Contains(mword)) {
						return Vector3.zero; //file corrupted
					}
					
					//Read & ignore this data
					int dataLength = ReadCount(reader, 1);
					reader.ReadBytes(dataLength);
					//Read & ignore uint
					if (mword != "SSV100") {
						reader.ReadInt32();
					}
					

					//Blocks
					int blockCount = reader.ReadInt32();
					for (int i = 0; i < blockCount; i++) {
						Vector3 startPos = ReadIntVector(reader);
						Vector3 endPos = ReadIntVector(reader);
						// Corners may be stored in either order, so each pair is sorted per axis.
						Vector3 myMin = Vector3.Min(startPos, endPos);
						Vector3 myMax = Vector3.Max(startPos, endPos);
						bounds.min = Vector3.Min (bounds.min, myMin);
						bounds.max = Vector3.Max (bounds.max, myMax);
					}


				} catch (EndOfStreamException e) {
					Debug.Log(e);
					return Vector3.zero; //file corrupt or incompatible
				} catch (IOException e) {
					Debug.Log(e);
					return Vector3.zero; //file corrupt or incompatible
				}
			}
		}
		return bounds.max - bounds.min;
	}
	
	public static string MakeValidFileName(string name) {
		string regexSearch = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
		// The first alternative turns any trailing run of dots (with invalid characters before it)
		// into one "_", the second turns each run of invalid characters into one "_". E.g.
		// "my/map..." becomes "my_map_".
		string regex = string.Format(@"([{0}]*\.+$)|([{0}]+)", regexSearch);
		return System.Text.RegularExpressions.Regex.Replace(name, regex, "_");
	}

	/// <summary>
	/// Blocks count by their full extent and objects as single points. E.g. a lowest block bottom
	/// of y = -5 gives yDeath = -105; a map entirely above the origin gives -100.
	/// </summary>
	public static void RecalcBounds() {
		mapBounds = new Bounds (Vector3.zero, Vector3.zero);
		foreach (Block block in Block.list) 
		{
			Transform blockT = block.transform;
			Vector3 blockMin = blockT.position - blockT.localScale * 0.5f;
			Vector3 blockMax = blockT.position + blockT.localScale * 0.5f;
			mapBounds.min = Vector3.Min(mapBounds.min, blockMin);
			mapBounds.max = Vector3.Max(mapBounds.max, blockMax);
		}

		foreach (MapObject mo in MapObject.list)
		{
			mapBounds.min = Vector3.Min(mapBounds.min, mo.transform.position);
			mapBounds.max = Vector3.Max(mapBounds.max, mo.transform.position);
		}

		MapEditor.yDeath = mapBounds.min.y - heightFromDeath;
	}
}
