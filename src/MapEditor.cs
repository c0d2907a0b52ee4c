/*
 * Runs an in-game map editor that switches the scene between an editing camera and UI and normal
 * gameplay, and turns mouse and keyboard input into edits of box-shaped blocks and placed map
 * objects. Each frame, Update pans, turns and zooms a camera rig, snaps a grid and a raycast
 * pointer, then handles region drags, object placement, selection shortcuts, undo and redo;
 * FixedUpdate smooths zoom and the rig's height. Region edits funnel into Erase, which deletes,
 * copies, mirrors or rotates whatever lies in a box and first splits partly covered blocks with
 * cut until each piece is wholly inside or outside. Edits are recorded in EditHistory between
 * StartStep and EndStep calls. The static fields me, editing, mode2d, transparent and gridSnap
 * hold state that other code reads.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class MapEditor : MonoBehaviour {
	/// <summary>
	/// Tolerance used by BoxContains, Intersect and Erase's containment and cut tests, so faces
	/// within 0.1 of each other count as touching or inside.
	/// </summary>
	public const float intersectionError = 0.1f;
	/// <summary>
	/// How far the pointer is pushed out along the hit normal when simple-mode object placement
	/// raycasts onto blocks; a hit on a top face at y 3 puts the pointer near y 8 before snapping.
	/// </summary>
	public const float simpleModeLift = 5f;

	/// <summary>
	/// Set in Start when the game mode is Edit; the first Update clears it and enters edit mode
	/// once.
	/// </summary>
	public bool startEnabled = false;
	/// <summary>
	/// True while the editor is active; changed only through requestToggleMapedit, and Update reads
	/// it to pick the editor branch or the gameplay branch.
	/// </summary>
	public static bool editing = false;
	public static MapEditor me;
	/// <summary>
	/// Cleared by applyToggle, which calls ToggleTransparency on each block so blocks leave editing
	/// in the non-transparent state.
	/// </summary>
	public static bool transparent = false;	// block transparency for editing only
	public Material defMaterial;
	public Material transpMaterial;
	public int defLayer;
	public int transpLayer;
	/// <summary>
	/// EditMode component on the same GameObject; its objectPrefab is what placement mode previews
	/// and spawns.
	/// </summary>
	EditMode emode;

	public float spawnTexSlide = 1f;
	public float spawnTexAmp = 1f;
	public float spawnTexFrq = 1f;
	public float XSensitivity = 2.0f;
	public float YSensitivity = 2.0f;
	public float panSpeed = 1.0f;
	public float turnSpeed = 1f;
	public float yCamLimitMin = -90.0f;
	public float yCamLimitMax = 90.0f;
	public float shiftMultiplier = 4f;
	public Transform mycam;
	Camera ccam;
	Camera ccam2;
	public Transform maincam;

	public GameObject myCanvas;
	public GameObject mainCanvas;

	/// <summary>
	/// Yaw and pitch of the editing camera in degrees, read from the camera in Awake; pitch is
	/// clamped to yCamLimitMin..yCamLimitMax.
	/// </summary>
	float xturn = 0f;
	float yturn = 0f;

	public Text projectionText;

	/// <summary>
	/// Awake sets this false. When true the camera faces straight along +z, panning stays in the
	/// x/y plane, Ctrl+scroll changes fatness2d, and FinishAction gives new regions a z depth of
	/// fatness2d centred on z 0.
	/// </summary>
	static public bool mode2d = true;
	bool ortho = true;

	Transform pointer;
	Transform grid;

	public float pointerScaleAmp = 0.1f;
	public float pointerScaleFrq = 0.7f;

	/// <summary>
	/// Target height of the rig; FixedUpdate eases the rig's y toward it and CenterView resets it.
	/// </summary>
	float altitude = 0f;
	public float altitudeLerp = 0.2f;

	/// <summary>
	/// Block depth in 2D mode, stepped by 2 and clamped to fatness2dMin..fatness2dMax; a value of 4
	/// makes blocks span z -2 to 2.
	/// </summary>
	public float fatness2d = 4f;
	public float fatness2dMin = 2f;
	public float fatness2dMax = 10f;

	/// <summary>
	/// Preview instance of emode.objectPrefab parented to the pointer; it is rebuilt whenever its
	/// name no longer matches the prefab's.
	/// </summary>
	GameObject pointerObjectGhost;
	public Material[] spawnMaterials;
	public GameObject deleter;
	RectTransform deleterTr;
	Text deleterText;
	public Vector2 deleterCursorOffset;

	/// <summary>
	/// zoomTrue is the target changed by the scroll wheel and clamped to zoomMin..zoomMax;
	/// zoomSmooth follows it in FixedUpdate and sets both the camera distance and, times
	/// camSizeFactor, the orthographic size.
	/// </summary>
	float zoomTrue = 10f;
	float zoomSmooth = 10f;
	public float zoomStepLinear = 1f;
	public float zoomSmoothLerp = 0.1f;
	public float zoomMin = 5f;
	public float zoomMax = 100f;
	public float camSizeFactor = 1f;

	/// <summary>
	/// Pixel width of the screen border in which the cursor pans the view.
	/// </summary>
	public float screenEdge = 64f;
	public float borderPanSmooth = 4f;
	/// <summary>
	/// Edge-pan speeds, each ramped toward -1, 0 or 1 at borderPanSmooth per second so panning
	/// starts and stops gradually.
	/// </summary>
	float borderXpan = 0f;
	float borderYpan = 0f;
	public Vector2 borderNoPanCorner;

	public float gridScale = 1f;
	public float gridScaleRoundTo = 0.5f;
	public float gridMultiply = 1f;
	public float gridScaleMin = 0.5f;
	public float gridSteps = 4f;
	public static float yDeath = -100f;
	/// <summary>
	/// Snap step used by snapped(); Update enlarges it for a moment to place the grid and puts it
	/// back in the same frame.
	/// </summary>
	public static float gridSnap = 1f;

	[HideInInspector]
	public Transform region;
	public Color[] regionCol = new Color[3];
	public Material regionMat;
	public float regionOutline = 0.2f;

	[HideInInspector]
	public int curAction = 0;	// selecting = 1, adding = 2
	/// <summary>
	/// Pointer position at the end of a flat drag; during the height stage the pointer's x and z (x
	/// and y in 2D) are held to it.
	/// </summary>
	Vector3 onAxis;
	/// <summary>
	/// Corner where the current drag began; the pointer supplies the opposite corner.
	/// </summary>
	Vector3 regionStart;
	[HideInInspector]
	public bool removeAffectBlocks = true;
	[HideInInspector]
	public bool removeAffectObjects = true;
	public GameObject blockPrefab;

	/// <summary>
	/// selStart and selEnd hold the min and max corners of the current selection once Select has
	/// accepted a box of non-zero size.
	/// </summary>
	bool haveSel;
	public Transform selection;
	public Material selectionMat;
	public Color selectionCol;
	public float selectionMatFrq = 2f;
	Vector3 selStart;
	Vector3 selEnd;

	/// <summary>
	/// 0 means no lock; 1, 2 and 3 lock the pointer to a line through axisLock along x, y or z.
	/// </summary>
	int curLock = 0;
	Vector3 axisLock;
	public Transform axisTr;
	public Material axisMat;
	public Color[] axisCol = new Color[3];
	public GameObject[] axisIcon = new GameObject[3];

	public PauseMenu pause;

	public GameObject msg;
	Text msgText;
	Color msgColor;
	/// <summary>
	/// Counts down from msgDuration; during the last second the text alpha is scaled by the time
	/// left.
	/// </summary>
	float msgTimer = 0f;
	public float msgDuration;

	public GameObject coords;
	Text coordsText;

	public GameObject xyzGizmo;
	public GameObject xyzGizmoCam;
	public GameObject xyzGizmoUI;

	public bool showFPS = true;
	public float updateInterval = 0.5f; 
	/// <summary>
	/// FPS accumulators: a sum of per-frame rates and a frame count, reset every updateInterval
	/// seconds.
	/// </summary>
	private float accum = 0; 
	private int frames = 0; 
	private float timeleft; 

	/// <summary>
	/// Screen areas over which clicks, scrolling and edge panning are ignored.
	/// </summary>
	public RectTransform[] menusToRespect;

	public GameObject aiTestDialog;


/// Inital
	void Awake() {
		me = this;
		mode2d = false;
		pointer = transform.Find("pointer");
		grid = transform.Find("grid");
		region = transform.Find("region");
		ccam = mycam.GetComponent<Camera>();
		// Child camera kept at the same orthographic size and projection as the main editing
		// camera.
		ccam2 = mycam.GetChild(0).GetComponent<Camera>();

		Vector3 euler = mycam.eulerAngles;
		xturn = euler.y;
		yturn = euler.x;
		zoomTrue = ccam.orthographicSize / camSizeFactor * 2f;	// idk why this is off by 2.0f so just compensate
		zoomSmooth = zoomTrue;
		altitude = transform.position.y;
		// editing is still false here, so this sets up gameplay cameras, canvases and soldiers.
		applyToggle();

		msgText = msg.GetComponent<Text>();
		msgColor = msgText.color;
		coordsText = coords.GetComponent<Text>();

		emode = GetComponent<EditMode>();

		timeleft = updateInterval;

		deleterTr = deleter.GetComponent<RectTransform>();
		deleterText = deleter.GetComponentInChildren<Text>();
	}

	void Start() {
		if(Globals.mode == GameMode.Edit) {
			startEnabled = true;
		}
	}

	/// <summary>
	/// Order matters: the grid and pointer are placed before the camera moves and before mode
	/// actions read pointer.position, and shortcuts run after the mode handlers have settled
	/// curAction.
	/// </summary>
	void Update() {
		if(xyzGizmo) {
			xyzGizmo.SetActive(editing);
		}
		if(xyzGizmoCam) {
			xyzGizmoCam.SetActive(editing);
		}
		if(xyzGizmoUI) {
			xyzGizmoUI.SetActive(editing);
		}

		// While the AI test runs, all editor input and drawing stop, and FixedUpdate returns early
		// in the same way.
		if(AIOutliner.me.testing) {
			return;
		}

		// if any dialog is open
		bool dialogOpen = Globals.AreDialogsOpen();

		// Entering here instead of in Start runs the toggle only after Start has run for the
		// objects in the scene.
		if(startEnabled) {
			startEnabled = false;
			requestToggleMapedit(1);
		}

		// Fades the message over its last second; a timer of 0.4 leaves 40 percent of the original
		// alpha.
		if(msg.activeSelf) {
			msgTimer -= Time.deltaTime;
			if(msgTimer <= 0f) {
				msg.SetActive(false);
			}
			else if(msgTimer < 1f) {
				Color c = msgColor;
				c.a *= msgTimer;
				msgText.color = c;
			}
		}

		// Outside the editor, Ctrl+P in Edit game mode unpauses and re-enters; the label shows
		// FPS, and nothing below this block runs.
		if(!editing) {
			if(Globals.mode == GameMode.Edit && !dialogOpen && Input.GetKeyDown(KeyCode.P) && Ctrl()) {
				Globals.paused = false;
				requestToggleMapedit(1);
			}

			if(showFPS) {
				setCoordsToFPS();
			}
			else {
				coords.SetActive(false);
			}

			deleter.SetActive(false);
			return;
		}

		if(Input.GetKeyDown(KeyCode.T) && !dialogOpen) {
			transparent = !transparent;
			foreach(Block b in Block.list) {
				b.ToggleTransparency();
			}
		}

		bool pasting = Clipboard.me.gameObject.activeSelf;

/// Panning
		Vector3 pan;
		float xpan = 0f;
		float ypan = 0f;
		if(!dialogOpen) {
			xpan = Input.GetAxis("Horizontal");
			ypan = Input.GetAxis("Vertical");
		}

		float frameBorderSmooth = borderPanSmooth * Time.deltaTime;
		// Middle-drag subtracts mouse motion so the map moves with the cursor.
		if(Input.GetMouseButton(2)) {
			xpan -= Input.GetAxis("Mouse X") * XSensitivity;
			ypan -= Input.GetAxis("Mouse Y") * YSensitivity;
		}
		// Edge panning applies only when no keyboard or drag input is given and the cursor is not
		// over a menu; otherwise the edge speeds decay to zero.
		if(xpan == 0f && ypan == 0f && !dialogOpen && !mouseOverToolbox()) {
			pan = Input.mousePosition;
			if(pan.x < screenEdge) {
				borderXpan = Mathf.MoveTowards(borderXpan, -1f, frameBorderSmooth);
			}
			else if(pan.x > (Screen.width - screenEdge)) {
				borderXpan = Mathf.MoveTowards(borderXpan, 1f, frameBorderSmooth);
			}
			else {
				borderXpan = Mathf.MoveTowards(borderXpan, 0f, frameBorderSmooth);
			}

			if(pan.y < screenEdge) {
				borderYpan = Mathf.MoveTowards(borderYpan, -1f, frameBorderSmooth);
			}
			else if(pan.y > (Screen.height - screenEdge)) {
				borderYpan = Mathf.MoveTowards(borderYpan, 1f, frameBorderSmooth);
			}
			else {
				borderYpan = Mathf.MoveTowards(borderYpan, 0f, frameBorderSmooth);
			}

			xpan = borderXpan;
			ypan = borderYpan;
		}
		else {
			borderXpan = Mathf.MoveTowards(borderXpan, 0f, frameBorderSmooth);
			borderYpan = Mathf.MoveTowards(borderYpan, 0f, frameBorderSmooth);
		}

		// With a flat grid in 3D, panning stays on the ground plane; if the camera looks straight
		// up or down, its up vector replaces forward so vertical input still moves the view.
		if(grid.rotation == Quaternion.identity && !mode2d) {
			Vector3 forward = mycam.forward;
			forward.y = 0f;
			if(forward != Vector3.zero) {
				pan = (mycam.right * xpan + mycam.forward * ypan);
			}
			else {
				pan = (mycam.right * xpan + mycam.up * ypan);
			}
			pan.y = 0f;
		}
		else {
			pan = (mycam.right * xpan + Vector3.up * ypan);
			pan.z = 0f;
		}
		// Normalizing makes any non-zero input move the rig exactly panSpeed units per frame,
		// times shiftMultiplier with Shift; a zero vector stays zero.
		pan.Normalize();

		float finalPanSpeed = panSpeed;
		if(Shift()) {
			finalPanSpeed *= shiftMultiplier;
		}

		transform.position += pan * finalPanSpeed;



/// Turning
		if(!mode2d && Input.GetMouseButton(1)) {
			xturn += Input.GetAxis("Mouse X") * XSensitivity;
			yturn += -Input.GetAxis("Mouse Y") * YSensitivity;
			yturn = Mathf.Clamp(yturn, yCamLimitMin, yCamLimitMax);
		}

/// Zooming
		if(!dialogOpen && !mouseOverToolbox()) {
			if(!Ctrl()) {
				if(Input.GetAxis("Mouse ScrollWheel") < 0f || Input.GetButtonDown("Wheel Alt Down")) {
					zoomTrue = Mathf.Min(zoomMax, zoomTrue + zoomStepLinear);
				}
				else if(Input.GetAxis("Mouse ScrollWheel") > 0f || Input.GetButtonDown("Wheel Alt Up")) {
					zoomTrue = Mathf.Max(zoomMin, zoomTrue - zoomStepLinear);
				}
			}
			else if(!mode2d) {
				float scrollstep = 1f;
				if(Shift()) scrollstep *= shiftMultiplier;

				if(Input.GetAxis("Mouse ScrollWheel") < 0f || Input.GetButtonDown("Wheel Alt Down")) {
					altitude = altitude - scrollstep;
				}
				else if(Input.GetAxis("Mouse ScrollWheel") > 0f || Input.GetButtonDown("Wheel Alt Up")) {
					altitude = altitude + scrollstep;
				}
			}
			else {
				float scrollstep = 2f;
				bool worked = false;
				if(Input.GetAxis("Mouse ScrollWheel") < 0f || Input.GetButtonDown("Wheel Alt Down")) {
					fatness2d = fatness2d - scrollstep;
					worked = true;
				}
				else if(Input.GetAxis("Mouse ScrollWheel") > 0f || Input.GetButtonDown("Wheel Alt Up")) {
					fatness2d = fatness2d + scrollstep;
					worked = true;
				}

				fatness2d = Mathf.Clamp(fatness2d, fatness2dMin, fatness2dMax);
				if(worked) 
					setMessage("Block depth: " + fatness2d);
			}
		}



		// Plus and minus change the grid multiplier, never below 1, except in simple-mode object
		// placement.
		if(!EditMode.simpleMode || EditMode.mode != 3) {
			if(Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus)) {
				gridMultiply += 1f;
			}
			else if(Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus)) {
				gridMultiply = Mathf.Max(1f, gridMultiply - 1f);
			}
		}
		// In simple-mode object placement in 3D the grid is hidden and the pointer ray hits blocks
		// instead of the grid.
		bool lockPointerY = EditMode.simpleMode && EditMode.mode == 3 && !mode2d;

		grid.gameObject.SetActive(!lockPointerY);

		// Grid size follows zoom, rounded to gridScaleRoundTo and at least gridScaleMin; zoom 10.3
		// with gridScale 1 and step 0.5 gives 10.5.
		float realGridScale = Mathf.Round((zoomTrue * gridScale) / gridScaleRoundTo) * gridScaleRoundTo;
		if(realGridScale < gridScaleMin) realGridScale = gridScaleMin;
		grid.localScale = Vector3.one * realGridScale * gridMultiply;

		// gridSnap is enlarged to one grid step so the grid follows the rig in whole steps, then
		// restored before snapped() uses it; snap 1, 4 steps and scale 10.5 give a step of 42.
		float trueSnap = gridSnap;
		gridSnap = gridSnap * gridSteps * realGridScale;

		pan = transform.position;
		if(mode2d) pan.z = 0f;
		grid.position = new Vector3(Mathf.Round(pan.x / gridSnap) * gridSnap,
									Mathf.Round(pan.y),
									Mathf.Round(pan.z / gridSnap) * gridSnap);

		gridSnap = trueSnap;


		// During the 3D height stage the grid stands upright, facing the axis the camera looks
		// along most and passing through the pointer, so ray hits give a height; otherwise it lies
		// flat. In 2D it is turned to lie in the x/y plane.
		if(!mode2d) {
			if(curAction >= 2) {
				if(Mathf.Abs(mycam.forward.z) > Mathf.Abs(mycam.forward.x)) {
					grid.rotation = Quaternion.Euler(-90f, 0f, 0f);
					grid.position = new Vector3(grid.position.x, grid.position.y, pointer.position.z);
				}
				else {
					grid.rotation = Quaternion.Euler(0f, 0f, 90f);
					grid.position = new Vector3(pointer.position.x, grid.position.y, grid.position.z);
				}
			}
			else {
				grid.rotation = Quaternion.identity;
			}
		}
		else {
			if(curAction >= 2) {
				grid.rotation = Quaternion.identity;
				grid.position = new Vector3(pointer.position.x, grid.position.y, grid.position.z);
			}
			else {
				grid.rotation = Quaternion.Euler(-90f, 0f, 0f);
			}
		}


		RaycastHit hit;
		Ray ray = ccam.ScreenPointToRay(Input.mousePosition);
		// The ray tests layer 14 normally and the block layer in simple-mode placement; with no
		// hit the pointer is hidden.
		int defmask = (1<<14);
		if(lockPointerY) defmask = (1<<Globals.blockLayer);

		bool pointerNotHit = false;
		if(Physics.Raycast(ray, out hit, Mathf.Infinity, defmask)) {
			pointer.gameObject.SetActive(true);

			if(!lockPointerY) {
				pointer.position = snapped(hit.point);
			}
			else {
				pointer.position = snapped(hit.point + hit.normal * simpleModeLift);
			}

			// During the height stage only the pointer's remaining axis follows the mouse.
			if(curAction >= 2) {
				if(!mode2d) {
					pointer.position = new Vector3(onAxis.x, pointer.position.y, onAxis.z);
				}
				else {
					pointer.position = new Vector3(onAxis.x, onAxis.y, pointer.position.z);
				}
			}

			// An axis lock keeps the two other coordinates from the position stored when the lock
			// was set.
			if(curLock > 0) {
				if(curLock == 1) {
					pointer.position = new Vector3(pointer.position.x, axisLock.y, axisLock.z);
				}
				if(curLock == 2) {
					pointer.position = new Vector3(axisLock.x, pointer.position.y, axisLock.z);
				}
				if(curLock == 3) {
					pointer.position = new Vector3(axisLock.x, axisLock.y, pointer.position.z);
				}
			}

			// Pulses the pointer; with amplitude 0.1 its scale swings between 0.9 and 1.1 at
			// pointerScaleFrq cycles per second.
			pointer.localScale = Vector3.one * (1f + pointerScaleAmp * Mathf.Sin(6.28f * pointerScaleFrq * Time.time));
		}
		else {
			pointerNotHit = true;
			pointer.gameObject.SetActive(false);
		}

		// The camera sits zoomSmooth units behind the rig along its view direction; in
		// orthographic view zoomSmooth also sets the view size.
		if(mode2d) {
			mycam.position = Vector3.back * zoomSmooth + transform.position;
			mycam.rotation = Quaternion.identity;
		}
		else {
			Quaternion rot = Quaternion.Euler(yturn, xturn, 0f);
			mycam.position = rot * Vector3.back * zoomSmooth + transform.position;
			mycam.rotation = rot;
		}

		ccam.orthographicSize = zoomSmooth * camSizeFactor;
		ccam2.orthographicSize = zoomSmooth * camSizeFactor;

/// Four modes: block adding, erasing, selecting, and spawn placement
		if(EditMode.mode != 3) {
			if(pointerObjectGhost) pointerObjectGhost.SetActive(false);

			// Pressing the button starts a region at the pointer and tints it with regionCol for
			// the mode, so regionCol needs an entry for modes 0 to 2.
			if(curAction == 0 && !pasting && Input.GetMouseButtonDown(0) && !mouseOverToolbox() && !dialogOpen) {
				curAction = 1;
				region.gameObject.SetActive(true);
				regionMat.color = regionCol[EditMode.mode];
				regionStart = pointer.position;
			}
			else if(curAction == 2 && Input.GetMouseButtonDown(0) && !mouseOverToolbox()) {
				FinishAction();
				curAction = 0;
			}
			else if(curAction == 1 && Input.GetMouseButtonUp(0)) {
				bool done = false;
				if(!mode2d) {
					done = (regionStart.x == pointer.position.x || regionStart.z == pointer.position.z);
				}
				else {
					done = (regionStart.x == pointer.position.x || regionStart.y == pointer.position.y);
				}

				if(!done) {
					if(!mode2d) {
						if(regionStart.y == pointer.position.y) {
							onAxis = pointer.position;
							curAction = 2;
						}
						else {
							FinishAction();
							curAction = 0;
						}
					}
					else {
						FinishAction();
						curAction = 0;
					}
				}
				else {
					FinishAction();
					curAction = 0;
				}
			}

			// The region box spans the two corners plus regionOutline on every side; corners
			// (0,0,0) and (2,1,3) with 0.2 give scale (2.4,1.4,3.4) around (1,0.5,1.5).
			if(curAction != 0) {
				Vector3 outReg = Vector3.Min(regionStart, pointer.position) - Vector3.one * regionOutline;
				Vector3 inReg = Vector3.Max(regionStart, pointer.position) + Vector3.one * regionOutline;

				region.position = (inReg + outReg) * 0.5f;
				region.localScale = inReg - outReg;
			}

		}
		else {
			curAction = 0;
			region.gameObject.SetActive(false);

 			// A click places the chosen object; Ctrl+click erases with a zero-size box, which
 			// removes only objects at the pointer and no blocks.
 			if(!pasting && pointer.gameObject.activeSelf && Input.GetMouseButtonDown(0) && !mouseOverToolbox() && !dialogOpen) {
				if(Ctrl()) {
					EditHistory.StartStep("Erase");
					Erase(pointer.position, pointer.position, 0, false);
					EditHistory.EndStep();
				}
				else {
					FinishAction();
				}
			}

			// The ghost takes the prefab's name so the comparison matches on later frames, and it
			// is flagged through Pickup or MapObject as a ghost.
			if(!pointerObjectGhost || !pointerObjectGhost.name.Equals(emode.objectPrefab.name)) {
				if(pointerObjectGhost) Destroy(pointerObjectGhost);
				pointerObjectGhost = Instantiate(emode.objectPrefab, pointer.position, Quaternion.identity);
				pointerObjectGhost.name = emode.objectPrefab.name;
				pointerObjectGhost.transform.SetParent(pointer, true);

				Pickup objp = pointerObjectGhost.GetComponent<Pickup>();
				if(objp) {
					objp.SetAsGhost();
				}

				MapObject objm = pointerObjectGhost.GetComponent<MapObject>();
				if(objm) {
					objm.isGhost = true;
				}
			}
			if(pointerObjectGhost) {
				pointerObjectGhost.SetActive(true);
			}

			// In simple mode, holding Ctrl hides the pointer and shows a delete label at the
			// cursor that names the map object under it; clicking erases at that object's
			// position.
			bool showDeleter = EditMode.simpleMode && Ctrl();

			// disable pointer if in deleter
			pointer.gameObject.SetActive(!showDeleter && !pointerNotHit);

			deleter.SetActive(showDeleter);
			if(showDeleter) {
				MapObject hitObject = null;
				deleterTr.anchoredPosition = (Vector2)Input.mousePosition + deleterCursorOffset;

				if(Physics.Raycast(ray, out hit, Mathf.Infinity, 1<<Globals.mapObjectLayer)) {	// objects
					hitObject = hit.transform.GetComponent<MapObject>();

					if(!hitObject) {
						hitObject = hit.transform.root.GetComponentInChildren<MapObject>();
					}

					if(hitObject) {
						deleterText.text = "Delete <b>" + hitObject.name + "</b>";
					}
				}

				if(!hitObject) {
					deleterText.text = "Delete";
				}
				else if(!pasting && Input.GetMouseButtonDown(0) && !mouseOverToolbox() && !dialogOpen) {
					EditHistory.StartStep("Erase");
					Erase(hitObject.transform.position, hitObject.transform.position, 0, false);
					EditHistory.EndStep();
				}
			}
		}

		// Shortcuts work only with no drag in progress: Delete, Ctrl+X and Ctrl+C map to SelAction
		// codes 0, 1 and 2, and Ctrl+V pastes.
		if(curAction == 0 && !dialogOpen) {
			if(Input.GetKeyDown(KeyCode.Delete)) {
				SelAction(0);
			}

			if(Ctrl()) {
				if(Input.GetKeyDown(KeyCode.X)) {
					SelAction(1);
				}
				else if(Input.GetKeyDown(KeyCode.C)) {
					SelAction(2);
				}
				else if(Input.GetKeyDown(KeyCode.V)) {
					requestPaste();
				}
			}

			// Releasing the left button while a paste is active drops the pasted content.
			if(pasting && Input.GetMouseButtonUp(0) && !mouseOverToolbox()) {
				Clipboard.EndPaste();
				EditMode.Cleanup();
			}
		}

// undo / redo
		if(curAction == 0 && !pasting && !dialogOpen && Input.GetKeyDown(KeyCode.Z) && Ctrl()) {
			if(!Shift()) {
				HistoryAction(0);
			}
			else {
				HistoryAction(1);
			}
		}


// toggle mapedit
		if(curAction == 0 && !pasting && !dialogOpen && Input.GetKeyDown(KeyCode.P) && Ctrl()) {
			if(!Shift() && !Alt()) {
				requestToggleMapedit(0);
			}
			if(Shift() && !Alt()) {
				aiTestDialog.GetComponent<AITestDialog>().OpenMe(0);
			}
			if(!Shift() && Alt()) {
				aiTestDialog.GetComponent<AITestDialog>().OpenMe(1);
			}
		}


// lock along an axis
		if(!dialogOpen && !Ctrl() && !Shift() && !Alt()) {
			if(Input.GetKeyDown(KeyCode.X))	toggleAxisLock(1);
			if(Input.GetKeyDown(KeyCode.Y))	toggleAxisLock(2);
			if(Input.GetKeyDown(KeyCode.Z))	toggleAxisLock(3);
		}

// center the view
		if(curAction == 0 && !dialogOpen && Input.GetKeyDown(KeyCode.Home)) {
			CenterView(0);
		}

// flickering effect for selection mat
		if(haveSel) {
			Color c = selectionCol;
			c.a *= 0.75f + 0.25f * Mathf.Sin(6.28f * selectionMatFrq * Time.time);
			selectionMat.color = c;
		}

// spawnpoint texture flickering
		Vector2 matSlide = new Vector2(spawnTexSlide * Time.time % 1f, spawnTexAmp * Mathf.Sin(6.28f * spawnTexFrq * Time.time));
		foreach(Material m in spawnMaterials) {
			m.mainTextureOffset = matSlide;
		}


		// The label shows, in order of priority, the drag size, the block count while transparent,
		// then the padded selection size.
		if(region.gameObject.activeSelf) {
			setCoords(region.localScale);
		}
		else if(transparent) {
			setCoords(Block.list.Count + " blocks");
		}
		else if(haveSel) {
			setCoords(selection.localScale);
		}
		else {
			coords.SetActive(false);
		}
	}

	/// <summary>
	/// Both lerps run per fixed step; the rig's height is left alone during the height stage.
	/// </summary>
	void FixedUpdate() {
		if(AIOutliner.me.testing) {
			return;
		}

/// Zoom smoothing
		zoomSmooth = Mathf.Lerp(zoomSmooth, zoomTrue, zoomSmoothLerp);

		if(!mode2d && curAction != 2) {
			Vector3 p = transform.position;
			p.y = Mathf.Lerp(p.y, altitude, altitudeLerp);
			transform.position = p;
		}
	}

	/// <summary>
	/// Each axis is rounded to an integer, so a scale of (2.4,1.4,3.4) shows as "2 x 1 x 3".
	/// </summary>
	public void setCoords(Vector3 c) {
		coords.SetActive(true);
		coordsText.text = Mathf.RoundToInt(c.x).ToString() + " x " + Mathf.RoundToInt(c.y).ToString() + " x " + Mathf.RoundToInt(c.z).ToString();
	}
	public void setCoords(string t) {
		coords.SetActive(true);
		coordsText.text = t;
	}

	/// <summary>
	/// Averages timeScale/deltaTime over the interval; 30 frames of 1/60 s at time scale 1 sum to
	/// 1800, giving 60.00 FPS.
	/// </summary>
	void setCoordsToFPS() {
		timeleft -= Time.deltaTime; 
		accum += Time.timeScale/Time.deltaTime; 
		++frames; 
		if(timeleft <= 0.0) { 
			float fps = accum/frames; 
			string format = System.String.Format("{0:F2} FPS",fps); 

			coords.SetActive(true);
			coordsText.text = format;

			timeleft = updateInterval; 
			accum = 0f; 
			frames = 0; 
		} 
	}

	/// <summary>
	/// Restores full colour and restarts the timer, so a new message cuts off any fade in progress.
	/// </summary>
	public void setMessage(string t) {
		msgText.text = t;
		msgText.color = msgColor;
		msgTimer = msgDuration;
		msg.SetActive(true);
	}

	/// <summary>
	/// Pressing the active axis again unlocks; a new axis takes the current pointer position and
	/// uses index axis-1 into axisCol and axisIcon, which need at least three entries.
	/// </summary>
	void toggleAxisLock(int axis) {
		if(curLock == axis) {
			curLock = 0;
			axisTr.gameObject.SetActive(false);
			foreach(GameObject g in axisIcon) {
				g.SetActive(false);
			}
		}
		else {
			curLock = axis;
			axisLock = pointer.position;
			axisMat.color = axisCol[axis-1];
			axisTr.gameObject.SetActive(true);
			if(axis == 1) {
				axisTr.forward = Vector3.right;
			}
			else if(axis == 2) {
				axisTr.forward = Vector3.up;
			}
			else if(axis == 3) {
				axisTr.forward = Vector3.forward;
			}

			for(int i = 0; i < axisIcon.Length; i++) {
				axisIcon[i].SetActive(axis == (i+1));
			}
		}
	}

/// Specific actions
	// history action
	public void HistoryAction(int type) {
		if(type == 0) {
			int u = EditHistory.Undo();
			if(u == 1) {
				setMessage("Undo");
			}
			else if(u == 0) {
				setMessage("<size=25>No more undo steps.</size>");
			}
			else {
				setMessage("<size=25>Error occurred in undo.</size>");
			}
		}
		else if(type == 1) {
			int u = EditHistory.Redo();
			if(u == 1) {
				setMessage("Redo");
			}
			else if(u == 0) {
				setMessage("<size=25>No more redo steps.</size>");
			}
			else {
				setMessage("<size=25>Error occurred in redo.</size>");
			}
		}
	}

	// common selection action
	public void SelAction(int action) {
		bool pasting = Clipboard.me.gameObject.activeSelf;

		if(curAction != 0) return;
		if(!haveSel) {
			if(!pasting || action < 3) {
				setMessage("<size=25>Nothing selected.</size>");
			return;
			}
		}

		if(action == 0) {
			setMessage("Delete");
		}
		else if(action == 1) {
			setMessage("Cut");
		}
		else if(action == 2) {
			setMessage("Copy");
		}
		else if(action == 3) {
			setMessage("Mirror X");
		}
		else if(action == 4) {
			setMessage("Mirror Y");
		}
		else if(action == 5) {
			setMessage("Mirror Z");
		}
		else if(action == 6) {
			setMessage("Rotate X +90");
		}
		else if(action == 7) {
			setMessage("Rotate X -90");
		}
		else if(action == 8) {
			setMessage("Rotate Y +90");
		}
		else if(action == 9) {
			setMessage("Rotate Y -90");
		}
		else if(action == 10) {
			setMessage("Rotate Z +90");
		}
		else if(action == 11) {
			setMessage("Rotate Z -90");
		}

		if(action != 2 && (!pasting || action < 3)) {
			EditHistory.StartStep(msgText.text);
		}

		// Copy passes code 2 to Erase so contents go into the clipboard without deletion; cut then
		// deletes with code 0, and Select on a single point collapses the selection with a
		// Deselect record.
		if(action > 0 && action <= 2) {	// cut/copy
			Clipboard.StartCopy();
			Erase(selStart, selEnd, 2, false);
			Clipboard.EndCopy();
		}
		if(action < 2) {	// delete/cut
			Erase(selStart, selEnd, 0, false);
			Select(selEnd, selEnd);
		}
		// Clipboard.added is cleared around the transform because Erase uses it to skip blocks
		// already moved in earlier passes.
		if(action > 2) {	// mirror/rotate
			if(!pasting) {
				Clipboard.added.Clear();
				Erase(selStart, selEnd, action, false);
				Clipboard.added.Clear();
			}
			else {
				Clipboard.Modify(action);
			}
		}

		EditMode.Cleanup();

		if(action != 2 && (!pasting || action < 3)) {
			EditHistory.EndStep();
		}
	}

	// paste
	public void requestPaste() {
		if(curAction != 0) return;
		if(Clipboard.StartPaste()) {
			// everything's done in the start method
			Select(selEnd, selEnd);
			setMessage("Paste");
		}
		else {
			setMessage("<size=25>Nothing to paste.</size>");
		}
	}

	// finish current action
	void FinishAction() {
		Vector3 final = pointer.position;
		if(mode2d) {
			regionStart.z = -fatness2d * 0.5f;
			final.z = fatness2d * 0.5f;
		}

		if(EditMode.mode == 0) {
			EditHistory.StartStep("Add Block");

			Erase(regionStart, final, 0, false);
			AddCube(regionStart, final);
			EditMode.Cleanup();

			EditHistory.EndStep();
		}
		else if(EditMode.mode == 1) {
			EditHistory.StartStep("Erase");

			Erase(regionStart, final, 0, true);
			EditMode.Cleanup();

			EditHistory.EndStep();
		}
		else if(EditMode.mode == 2) {
			Select(regionStart, final);
		}
		else if(EditMode.mode == 3) {
			if(!emode.objectPrefab) {
				setMessage("<size=25>No object chosen.</size>");
			}
			else {
				bool canMakeObject = true;

				// don't allow creating objects inside blocks due to collision fuckery
				foreach(Block b in Block.list) {
					Transform ob = b.transform;
					Vector3 p1 = ob.position - ob.localScale * 0.5f;
					Vector3 p2 = ob.position + ob.localScale * 0.5f;
					if(BoxContains(p1, p2, pointer.position)) {
						canMakeObject = false;
						break;
					}
				}

				/// actually spawn the object
				if(canMakeObject) {
					EditHistory.StartStep("Add " + emode.objectPrefab.name);

					// Objects already at exactly the pointer position are removed and recorded in
					// the same step before the new one is created.
					EditHistory.StepAddAction(EditHistory.EditAction.ActionType.AddObj, pointer.position, EditMode.getObjectInd(emode.objectPrefab.name));
					// delete objects that will be overridden
					foreach(MapObject m in MapObject.list) {
						if(m.transform.position == pointer.position) {
							EditHistory.StepAddAction(EditHistory.EditAction.ActionType.DelObj, pointer.position, EditMode.getObjectInd(m.gameObject.name));
							Destroy(m.gameObject);
						}
					}
					GameObject o = Instantiate(emode.objectPrefab, pointer.position, Quaternion.identity);
					o.name = emode.objectPrefab.name;
					
					EditHistory.EndStep();
				}
				else {
					setMessage("<size=25>Can't place objects inside blocks.</size>");
				}
			}
		}
		region.gameObject.SetActive(false);
	}

	/// <summary>
	/// Inclusive test with intersectionError slack that expects b1 to be the min corner and b2 the
	/// max corner on every axis.
	/// </summary>
	public static bool BoxContains(Vector3 b1, Vector3 b2, Vector3 p) {
		return (b1.x - intersectionError <= p.x && b2.x + intersectionError >= p.x
			&& b1.y - intersectionError <= p.y && b2.y + intersectionError >= p.y
			&& b1.z - intersectionError <= p.z && b2.z + intersectionError >= p.z);
	}

	/// <summary>
	/// GetWorldCorners gives bottom-left at index 0 and top-right at index 2; rects inactive in the
	/// hierarchy are skipped, and the bounds include the left and bottom edges only.
	/// </summary>
	bool mouseOverToolbox() {
		Vector2 mp = Input.mousePosition;
		Vector3[] corners = new Vector3[4];
		foreach(RectTransform r in menusToRespect) {
			if(r.gameObject.activeInHierarchy) {
				r.GetWorldCorners(corners);
				if(mp.x >= corners[0].x && mp.x < corners[2].x && mp.y >= corners[0].y && mp.y < corners[2].y) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// While the map has no spawn point, leaving is refused, with a message unless state is 1.
	/// Leaving resets the current game mode, and applyToggle runs only when the state changes.
	/// </summary>
	public void requestToggleMapedit(int state) {	// 0: exit, 1: enter, anything else: toggle
		if(editing && SpawnPoint.list.Count == 0) {
			if(state != 1) {
				setMessage("<size=25>Please add at least 1 spawnpoint.</size>");
			}
			return;
		}

		bool prev = editing;

		if(state == 0)		editing = false;
		else if(state == 1)	editing = true;
		else				editing = !editing;

		if(!editing) {
			Globals.curGameMode = GameMode.None;
		}

		if(prev != editing) applyToggle();
	}

	/// <summary>
	/// Swaps cameras and canvases, clears transparency and recalculates bounds. Soldiers are hidden
	/// while editing; on leaving they respawn, and the main player becomes the only local player.
	/// It ends by batching blocks on leaving and unbatching on entering.
	/// </summary>
	void applyToggle() {
		pointer.gameObject.SetActive(editing);
		grid.gameObject.SetActive(editing);

		mycam.gameObject.SetActive(editing);
		maincam.gameObject.SetActive(!editing);
		if(myCanvas) myCanvas.SetActive(editing);
		mainCanvas.SetActive(!editing);

		if(transparent) {
			transparent = false;
			foreach(Block b in Block.list) {
				b.ToggleTransparency();
			}
		}

		MapSaveLoad.RecalcBounds();

		// respawn for gameplay
		foreach(Soldier s in Soldier.list) {
			s.gameObject.SetActive(!editing);
			if(!editing) {
				s.body.GetComponent<SoldierDeath>().RespawnNow();
			}
		}
		if(!editing && Soldier.mainPlayer) {
			SoldierDeath.spawnDelayCurrent = 0f;
			Soldier.localPlayerNum = 1;
			Soldier.mainPlayer.playerInd = 0;
			Soldier.mainPlayer.con.PrepareControls();

			Soldier.localPlayer = new Soldier[Soldier.localPlayerNum];
			Soldier.localPlayer[0] = Soldier.mainPlayer;

			// misc mode-specific code
			if(Globals.is2D) {
				Soldier p = Soldier.localPlayer[0];
				p.laserline.exclusiveCamera = PlayerUI.me.mpCamera[0].GetComponent<Camera>();
				p.laserline.exclusiveDecalCamera = PlayerUI.me.mpCamera[0].transform.Find("Decal Camera").GetComponent<Camera>();
			}
		}

		foreach(SpawnPoint s in SpawnPoint.list) {
			s.Visibility();
		}

		Globals.Set2dMode(mode2d);

		// finally batch box meshes back up if starting game
		if(!editing) {
			Batcher.Batch(false);
		}
		else {
			Batcher.Unbatch();
		}
	}

	/// <summary>
	/// Corners are ordered into min and max; a box flat on any axis clears the selection. History
	/// records the raw corners, and the visible box is padded by 0.2.
	/// </summary>
	void Select(Vector3 p1, Vector3 p2) {

		Vector3 sp1 = Vector3.Min(p1, p2);
		Vector3 sp2 = Vector3.Max(p1, p2);
		Vector3 size = sp2 - sp1;

		// case where it's a plane/line or a point/nothing
		if(size.x == 0f || size.y == 0f || size.z == 0f) {
			EditHistory.StartStep("Deselect");
			EditHistory.StepAddAction(EditHistory.EditAction.ActionType.SetSel, p1, p2);
			EditHistory.EndStep();

			haveSel = false;
			selection.gameObject.SetActive(false);
			selEnd = selStart;

			return;
		}

		EditHistory.StartStep("Select");
		EditHistory.StepAddAction(EditHistory.EditAction.ActionType.SetSel, p1, p2);
		EditHistory.EndStep();

		haveSel = true;
		selection.gameObject.SetActive(true);
		selStart = sp1;
		selEnd = sp2;
		selection.position = (sp2 + sp1) * 0.5f;
		selection.localScale = sp2 - sp1 + Vector3.one * 0.2f;
	}

	/// <summary>
	/// A box flat on any axis adds nothing. Objects inside the box, with tolerance, are removed and
	/// recorded first; corners (0,0,0) and (2,1,3) give a block centred at (1,0.5,1.5) with scale
	/// (2,1,3).
	/// </summary>
	public void AddCube(Vector3 p1, Vector3 p2) {
		Vector3 sp1 = Vector3.Min(p1, p2);
		Vector3 sp2 = Vector3.Max(p1, p2);

		Vector3 size = sp2 - sp1;
		// case where it's a plane/line or a point/nothing
		if(size.x == 0f || size.y == 0f || size.z == 0f) {
			return;
		}

		EditHistory.StartStep("Add Block");

		foreach(MapObject m in MapObject.list) {
			if(BoxContains(sp1, sp2, m.transform.position)) {
				EditHistory.StepAddAction(EditHistory.EditAction.ActionType.DelObj, m.transform.position, EditMode.getObjectInd(m.gameObject.name));
				Destroy(m.gameObject);
			}
		}
		EditHistory.StepAddAction(EditHistory.EditAction.ActionType.AddCube, sp1, sp2);

		GameObject nc = Instantiate(blockPrefab, (sp1 + sp2) * 0.5f, Quaternion.identity);
		nc.transform.localScale = size;
		nc.GetComponent<Block>().Init(false);

		EditHistory.EndStep();
	}

	// erase, copy, mirror or rotate everything inside the region, depending on action
	void Erase(Vector3 p1, Vector3 p2, int action = 0, bool checkRespects = false) {
		Vector3 sp1 = Vector3.Min(p1, p2);
		Vector3 sp2 = Vector3.Max(p1, p2);

		Vector3 size = sp2 - sp1;

		// do object code first
		Vector3 b1, b2;
		Transform t;
		bool done = false;
		int count = 0;

		// Mirrors and rotations pivot on the box centre rounded to integers; with reference x 2, a
		// mirror in x moves x 5 to -1.
		Vector3 reference = (sp2 + sp1) * 0.5f;
		reference.x = Mathf.Round(reference.x);
		reference.y = Mathf.Round(reference.y);
		reference.z = Mathf.Round(reference.z);


		if(!checkRespects || removeAffectObjects) {
			foreach(MapObject m in MapObject.list) {
				if(m.transform.parent != Clipboard.me.transform && BoxContains(sp1, sp2, m.transform.position)) {
					if(action > 0 && action < 3) {
						Clipboard.Add(m.transform);
					}

					if(action >= 0 && action < 2) {
						EditHistory.StepAddAction(EditHistory.EditAction.ActionType.DelObj, m.transform.position, EditMode.getObjectInd(m.gameObject.name));
						Destroy(m.gameObject);
					}
					
					if(action >= 3 && action <= 5) {
						EditHistory.StepAddAction(EditHistory.EditAction.ActionType.ChooseObj, m.transform.position, EditMode.getObjectInd(m.gameObject.name));
						Clipboard.added.Add(m.transform);

						Vector3 pos = m.transform.position;
						if(action == 3) {
							pos.x = reference.x - (pos.x - reference.x);
						}
						else if(action == 4) {
							pos.y = reference.y - (pos.y - reference.y);
						}
						else if(action == 5) {
							pos.z = reference.z - (pos.z - reference.z);
						}
						m.transform.position = pos;

						EditHistory.StepAddAction(EditHistory.EditAction.ActionType.ModObj, m.transform.position, EditMode.getObjectInd(m.gameObject.name));
					}

					if(action > 5) {
						EditHistory.StepAddAction(EditHistory.EditAction.ActionType.ChooseObj, m.transform.position, EditMode.getObjectInd(m.gameObject.name));

						Quaternion rot = Quaternion.Euler(90f,0f,0f);
						if(action == 6) 		rot = Quaternion.Euler(90f,0f,0f);
						else if(action == 7) 	rot = Quaternion.Euler(-90f,0f,0f);
						else if(action == 8)	rot = Quaternion.Euler(0f,90f,0f);
						else if(action == 9)	rot = Quaternion.Euler(0f,-90f,0f);
						else if(action == 10)	rot = Quaternion.Euler(0f,0f,90f);
						else if(action == 11)	rot = Quaternion.Euler(0f,0f,-90f);

						// Objects move at once, while blocks are only collected here and rotated
						// after the cutting loop.
						m.transform.position = reference + rot*(m.transform.position - reference);

						EditHistory.StepAddAction(EditHistory.EditAction.ActionType.ModObj, m.transform.position, EditMode.getObjectInd(m.gameObject.name));
					} 
				}
			}
		}

		// do block code
		// case where it's a plane/line or a point/nothing - if no size, never erase blocks
		if(size.x == 0f || size.y == 0f || size.z == 0f) {
			return;
		}

		List<Block> rotatedBlocks = new List<Block>();

		if(!checkRespects || removeAffectBlocks) {
			// Each pass handles at most one block and then breaks, because deleting or cutting
			// changes Block.list during the foreach; done stays true only on a pass that finds
			// nothing to do. After 500 passes it stops with a message, and changes made so far
			// remain.
			while(!done) {
				done = true;
				count += 1;
				if(count > 500) {
					setMessage("<size=25>Operation took too many iterations, aborted.</size>");
					return;
				}
				foreach(Block b in Block.list) {
					// Code 0 ignores Clipboard.added; any other code skips blocks already listed
					// there, so a block handled in one pass is not handled again.
					if(b.transform.parent != Clipboard.me.transform && (action == 0 || !Clipboard.added.Contains(b.transform))) {
						t = b.transform;
						b1 = t.position - t.localScale * 0.5f;
						b2 = t.position + t.localScale * 0.5f;

						// case where whole block fits in region
						if(b1.x + intersectionError >= sp1.x && b2.x - intersectionError <= sp2.x
							&& b1.y + intersectionError >= sp1.y && b2.y - intersectionError <= sp2.y
							&& b1.z + intersectionError >= sp1.z && b2.z - intersectionError <= sp2.z) {
							if(action > 0 && action < 3) {
								Clipboard.Add(t);
							}
							if(action >= 0 && action < 2) {
								EditHistory.StepAddAction(EditHistory.EditAction.ActionType.DelCube, b1, b2);
								Destroy(t.gameObject);
								Block.list.Remove(b);
							}
							if(action >= 3 && action <= 5) {
								EditHistory.StepAddAction(EditHistory.EditAction.ActionType.ChooseCube, b1, b2);
								Clipboard.added.Add(b.transform);

								Vector3 pos = t.position;
								if(action == 3) {
									pos.x = reference.x - (pos.x - reference.x);
								}
								else if(action == 4) {
									pos.y = reference.y - (pos.y - reference.y);
								}
								else if(action == 5) {
									pos.z = reference.z - (pos.z - reference.z);
								}
								t.position = pos;

								b1 = t.position - t.localScale * 0.5f;
								b2 = t.position + t.localScale * 0.5f;
								EditHistory.StepAddAction(EditHistory.EditAction.ActionType.ModCube, b1, b2);
							}
							if(action > 5) {
								rotatedBlocks.Add(b);
								Clipboard.added.Add(b.transform);
							}
							if(action >= 0) {
								done = false;
							}
							break;
						}

						// case where region is disjoint from the box
						if(!Intersect(t.position, t.localScale * 0.5f, (sp1 + sp2) * 0.5f, (size * 0.5f))) {
							continue;
						}

						// case where partial corner fits
						if(b1.x + intersectionError < sp1.x && b2.x - intersectionError > sp1.x) {
							cut(b, sp1.x, 0);
							done = false;
							break;
						}
						if(b1.x + intersectionError < sp2.x && b2.x - intersectionError > sp2.x) {
							cut(b, sp2.x, 0);
							done = false;
							break;
						}
						if(b1.y + intersectionError < sp1.y && b2.y - intersectionError > sp1.y) {
							cut(b, sp1.y, 1);
							done = false;
							break;
						}
						if(b1.y + intersectionError < sp2.y && b2.y - intersectionError > sp2.y) {
							cut(b, sp2.y, 1);
							done = false;
							break;
						}
						if(b1.z + intersectionError < sp1.z && b2.z - intersectionError > sp1.z) {
							cut(b, sp1.z, 2);
							done = false;
							break;
						}
						if(b1.z + intersectionError < sp2.z && b2.z - intersectionError > sp2.z) {
							cut(b, sp2.z, 2);
							done = false;
							break;
						}
					}
				}
			}
		}

		// at the end, fix the rotated blocks
		foreach(Block b in rotatedBlocks) {
			t = b.transform;
			b1 = t.position - t.localScale * 0.5f;
			b2 = t.position + t.localScale * 0.5f;

			EditHistory.StepAddAction(EditHistory.EditAction.ActionType.ChooseCube, b1, b2);

			Quaternion rot = Quaternion.Euler(90f,0f,0f);
			if(action == 6) 		rot = Quaternion.Euler(90f,0f,0f);
			else if(action == 7) 	rot = Quaternion.Euler(-90f,0f,0f);
			else if(action == 8)	rot = Quaternion.Euler(0f,90f,0f);
			else if(action == 9)	rot = Quaternion.Euler(0f,-90f,0f);
			else if(action == 10)	rot = Quaternion.Euler(0f,0f,90f);
			else if(action == 11)	rot = Quaternion.Euler(0f,0f,-90f);

			b1 = reference + rot*(b1 - reference);
			b2 = reference + rot*(b2 - reference);

			Vector3 fixedb1 = Rounden(Vector3.Min(b1, b2));
			Vector3 fixedb2 = Rounden(Vector3.Max(b1, b2));

			t.position = (fixedb2 + fixedb1) * 0.5f;
			b.resize(fixedb2 - fixedb1);

			EditHistory.StepAddAction(EditHistory.EditAction.ActionType.ModCube, fixedb1, fixedb2);
		}
	}

	/// <summary>
	/// Rounds each axis to the nearest multiple of gridSnap; with 0.5, a value of 1.3 becomes 1.5.
	/// </summary>
	public static Vector3 snapped(Vector3 v) {
		return new Vector3(Mathf.Round(v.x / gridSnap) * gridSnap, Mathf.Round(v.y / gridSnap) * gridSnap, Mathf.Round(v.z / gridSnap) * gridSnap);
	}

	/// <summary>
	/// Separating-axis test per axis; centres 2 apart with extents 1 and 1 give 2.1 ≥ 2, so the
	/// boxes count as not intersecting.
	/// </summary>
	public static bool Intersect(Vector3 center1, Vector3 extent1, Vector3 center2, Vector3 extent2) {
		if(Mathf.Abs(center1.x - center2.x) + intersectionError >= Mathf.Abs(extent1.x) + Mathf.Abs(extent2.x)) return false;
		if(Mathf.Abs(center1.y - center2.y) + intersectionError >= Mathf.Abs(extent1.y) + Mathf.Abs(extent2.y)) return false;
		if(Mathf.Abs(center1.z - center2.z) + intersectionError >= Mathf.Abs(extent1.z) + Mathf.Abs(extent2.z)) return false;

		return true;
	}

	// cut Block b at value intersecting with a plane with normal (xyz)
	void cut(Block b, float at, int xyz /*0, 1, & 2 for X, Y, & Z respectively*/) {
		at = Mathf.Round(at);

		Transform t = b.GetComponent<Transform>();
		Vector3 p1 = t.position - t.localScale * 0.5f;
		Vector3 p2 = t.position + t.localScale * 0.5f;
		p1 = Rounden(p1);
		p2 = Rounden(p2);

		if(xyz == 0) if(p1.x >= at || p2.x <= at) { Debug.Log("cut X coordinate error"); return;}
		if(xyz == 1) if(p1.y >= at || p2.y <= at) { Debug.Log("cut Y coordinate error"); return;}
		if(xyz == 2) if(p1.z >= at || p2.z <= at) { Debug.Log("cut Z coordinate error"); return;}

		EditHistory.StepAddAction(EditHistory.EditAction.ActionType.ChooseCube, p1, p2);

		Vector3 newp2 = p2;
		if(xyz == 0) {
			newp2.x = at;
		}
		else if(xyz == 1) {
			newp2.y = at;
		}
		else if(xyz == 2) {
			newp2.z = at;
		}
		t.position = (p1 + newp2) * 0.5f;
		b.resize(newp2 - p1);

		EditHistory.StepAddAction(EditHistory.EditAction.ActionType.ModCube, p1, newp2);

		Vector3 newp1 = p1;
		if(xyz == 0) {
			newp1.x = at;
		}
		else if(xyz == 1) {
			newp1.y = at;
		}
		else if(xyz == 2) {
			newp1.z = at;
		}
		GameObject nc = Instantiate(blockPrefab, (newp1 + p2) * 0.5f, Quaternion.identity);
		nc.transform.localScale = p2 - newp1;
		nc.GetComponent<Block>().Init(false);

		EditHistory.StepAddAction(EditHistory.EditAction.ActionType.AddCube, newp1, p2);
	}

/// Functions for GUI buttons
	public void CenterView(int onto) {
		if(onto == 0) {
			MapSaveLoad.RecalcBounds();
			transform.position = MapSaveLoad.mapBounds.center;
			altitude = transform.position.y;
		}
		else {
			if(!haveSel) {
				setMessage("<size=25>Nothing selected.</size>");
				return;
			}
			else {
				transform.position = selection.position;
				altitude = transform.position.y;
			}
		}
	}

	// instant turn, return true if finished
	public bool TurnView(float x, float y, float speed) {
		if(y < yCamLimitMin) y += 360f;
		if(y > yCamLimitMax) y -= 360f;
		while(xturn > 360f) xturn -= 360f;
		while(xturn < 0f) xturn += 360f;

		xturn = Mathf.MoveTowardsAngle(xturn, x, speed);
		yturn = Mathf.MoveTowards(yturn, y, speed);

		return (xturn == x && yturn == y);
	}

	// toggle orthographic view
	public void ToggleProjection() {
		ortho = !ortho;
		ccam.orthographic = ortho;
		ccam2.orthographic = ortho;
		projectionText.text = ortho ? "Ortho" : "Persp";
	}

	/// <summary>
	/// Does nothing when no pause menu is assigned.
	/// </summary>
	public void Exit() {
		if(pause) {
			pause.gameObject.SetActive(true);
			pause.GotButton(1);
		}
	}

/// Utility functions
	public static Vector3 Rounden(Vector3 v) {
		return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
	}

	/// <summary>
	/// Command keys count as Ctrl so the shortcuts also work on macOS keyboards.
	/// </summary>
	bool Ctrl() {
		return (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand));
	}
	bool Shift() {
		return (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
	}
	bool Alt() {
		return (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt));
	}
}
