/*
 * Places the soldier's camera every LateUpdate relative to the shoulder transform. It uses one of
 * three mounts: a third-person mount scaled by zoomSmooth, a fixed first-person mount once
 * zoomSmooth falls to zoomMin or below, or a scope mount while scope exceeds 1. Update reads the
 * view inputs and eases zoomSmooth toward zoomTrue, and LateUpdate consumes that value. In 2D mode
 * it instead follows the soldier from a fixed depth, leading in the facing direction. While the
 * SoldierDeath sibling reports fallenApart, control stops after a one-time dead setup, and in
 * first-person the own head renderers are reduced to shadows.
 */
using UnityEngine;

public class SoldierCamera : MonoBehaviour {

	/// <summary>
	/// Cycled by the View Mode button: 0.7 gives a third-person view, and 0.1 lies below zoomMin
	/// (0.3), so selecting it ends in first-person placement.
	/// </summary>
	public static float[] zoomLevels = new float[]{0.7f,0.1f};
	public const float zoomStepLinear = 0.1f;
	public const float zoomSmoothSpeed = 4f;
	public const float zoomMin = 0.3f, zoomMax = 1f;
	public static bool viewFlip = false;

	/// <summary>
	/// Compared against squared distances in FPSEnable, so a detached head or helmet shows again
	/// beyond about 1.41 units from the camera.
	/// </summary>
	public const float showHeadBeyondDistSqr = 2f;

	[HideInInspector]
	public Transform camtr;
	[HideInInspector]
	public Camera cam;
	float camFovDefault;
	Camera[] subCams;

	public Transform shoulder;
	/// <summary>
	/// Local offset from the shoulder, multiplied by zoomSmooth each frame; at zoom 0.7 it becomes
	/// roughly (5.33, 0, -7.15).
	/// </summary>
	public Vector3 mountPoint = new Vector3(7.61f, 0, -10.22f);
	public Vector3 mountPointFPS = new Vector3(0f, 1.5f, 0.5f), mountPointScope = new Vector3(0, 0, 2f);
	[HideInInspector]
	public float zoomTrue = 1f;
	[HideInInspector]
	public float zoomSmooth = 1f;
	GameObject laser;

	Soldier soldier;
	SoldierAnim anim;
	SoldierDeath death;
	bool deadMode;
	MeshRenderer[] headRenderers;
	bool hadHead = true, hadHelm = true;
	public MeshRenderer[] armRenderers;
	[HideInInspector]
	public float scope = 1f;

	ParticleSystemRenderer headBloodRenderer;

	bool inFPS = false;

	/// <summary>
	/// LateUpdate checks this flag, clears it and skips exactly one frame of camera placement.
	/// </summary>
	[HideInInspector]
	public bool tempDisable; // avoid wonky spinning effect when resurrecting

	//every script could easily use oscillation value to add a shake effect to its tranform.
	//this is done based on velocity changes and collisions in existing scripts.
	public float oscillation = 0f; //decreases over time after every start, thus decaying
	public float oscAmp = 2f, oscFrq = 8f, oscDecay = 2f;

	public const float dist2d = 80;
	public const float aimAhead2d = 25f;
	public const float aheadSmoothFactor = 0.02f;
	/// <summary>
	/// Smoothed facing direction, used only in 2D to push the camera ahead of the soldier.
	/// </summary>
	Vector3 ahead = Vector3.zero;
	bool is2d = false;
	Transform aulistener;
	
	void Awake () {
	
		// Both zoom values start at the first level, so the camera does not ease in from 1 on
		// spawn.
		zoomTrue = zoomLevels[0];
		zoomSmooth = zoomTrue;

		Transform body = transform.Find("body");

		soldier = GetComponent<Soldier>();
		anim = body.GetComponent<SoldierAnim>();
		death = body.GetComponent<SoldierDeath>();

		// Includes the helmet renderer, which is also cached in helmRenderer; that field stays
		// null if no child renderer is named "helmet".
		headRenderers = anim.headtr.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer rend in headRenderers) {
			if(rend.name.Equals("helmet")){
				helmRenderer = rend;
				break;
			}
		}

		laser = shoulder.Find("laserParent").gameObject;

	}

	void Start () {
	
		headBloodRenderer = soldier.headBlood.GetComponent<ParticleSystemRenderer>();

		// An explicitly assigned camera takes priority over the scene's main camera.
		if(!cam){
			cam = Camera.main;
		}
			
		camtr = cam.transform;
		camFovDefault = cam.fieldOfView;
		// GetComponentsInChildren also returns the camera on camtr itself, so setFov writes the
		// main camera's value a second time through this array.
		subCams = camtr.GetComponentsInChildren<Camera>();
		aulistener = camtr.Find("listener");

	}

	/// <summary>
	/// Rebinds every camera-derived reference to the per-player camera indexed by playerInd,
	/// repeating Start's setup so split-screen players get their own view.
	/// </summary>
	public void Reassign () {
	
		cam = PlayerUI.me.mpCamera[soldier.playerInd].GetComponent<Camera>();
		camtr = cam.transform;
		MouseLook look = GetComponent<MouseLook>();
		if(look){
			look.camtr = camtr;
		}
		camFovDefault = cam.fieldOfView;
		subCams = camtr.GetComponentsInChildren<Camera>();
		aulistener = camtr.Find("listener");

	}

	void Update () {
	
		if(Globals.paused || deadMode){
			return;
		}

		if(Globals.is2D){

			// Lerps 2% of the remaining gap per frame toward the shoulder's facing, and holds
			// still while a gun switch is in progress.
			if(soldier.gunholder.switchPhase <= 0.0f){
				ahead = Vector3.Lerp(ahead, shoulder.forward, aheadSmoothFactor);
			}
			return;
		
		}

		if (Input.GetButtonDown ("View Mode")) {

			bool zoomed = false;

			GunScope scoped = null; 
			if(soldier.gunholder.activeGun){
				scoped = soldier.gunholder.activeGun.GetComponent<GunScope>();
			}
			// A scoped gun replaces zoom cycling: the zoom snaps back to the first level and the
			// scope toggles instead.
			if(scoped){

				zoomTrue = zoomLevels[0];
				scoped.zooming = !scoped.zooming;
				zoomed = true;
			}
			if(!zoomed){

				// by default, choose next
				int nextInd = 0;
				for(nextInd=0; nextInd<zoomLevels.Length; nextInd++){
					if(zoomLevels[nextInd] == zoomTrue){
						break;
					}
				}
				nextInd ++;
				if(nextInd >= zoomLevels.Length){ nextInd = 0; }
				zoomTrue = zoomLevels[nextInd];
			}
		}

		if(Input.GetButtonDown("View Side")){
			ToggleViewSide();
		}


		// move "real" zoom towards true zoom
		if(!deadMode){
			// Moves at 4 units per second, so easing from 0.7 to 0.1 takes 0.15 s.
			zoomSmooth = Mathf.MoveTowards(zoomSmooth, zoomTrue, zoomSmoothSpeed * Time.deltaTime);
		}
	}
	
	void LateUpdate () {
	
		if(Globals.paused){
			return;
		}

		// Decays linearly by oscDecay per second; an oscillation of 1 fades out in 0.5 s at the
		// default of 2.
		oscillation = Mathf.Max(0f, oscillation - oscDecay * Time.deltaTime);

		// Runs only on a change of mode: in 2D the "listener" child hears and the camera's own
		// AudioListener is disabled, and the reverse applies in 3D.
		if(is2d != Globals.is2D){	// 2D change

			is2d = Globals.is2D;
			if(aulistener){
				aulistener.gameObject.SetActive(is2d);
				camtr.GetComponent<AudioListener>().enabled = !is2d;
			}
		}

		if(Globals.is2D){

			Setup2d();
			ApplyShake ();
			return;
		}

		if(death.fallenApart){

			if(!deadMode){ 
				deadMode = true;

				// Zoomed closer than the first level when dying, the camera jumps out to that
				// level's mount, so the ragdoll is seen in third person.
				if(zoomSmooth < zoomLevels[0]){	// dead zoom is max allowed
					Vector3 mount = mountPoint * zoomLevels[0];
					if(viewFlip){
						mount.x = -mount.x;
					}
					camtr.position = shoulder.TransformPoint(mount);
				}

				if(inFPS){ FPSDisable(); }

				Globals.me.scopeParent.SetActive(false);
				SetScope(1);

				setFov(camFovDefault);
			}

			ApplyShake ();
			return; // dead? no control

		}
		else {
			deadMode = false;
			Globals.me.scopeParent.SetActive(scope > 1);
		}

		if(tempDisable){
			tempDisable = false;
			return;
		}

		// The shoulder is briefly turned to the animation's forward rotation, so TransformPoint
		// below uses that frame; it is restored afterwards so the pose is left untouched.
		Quaternion prevShoulderRot = shoulder.rotation;
		shoulder.rotation = anim.forwardrot; // cam always forward
		camtr.rotation = shoulder.rotation;

		if(scope <= 1){ setFov(camFovDefault); }

		// The field of view is divided by the scope factor, e.g. a default of 60 with scope 4
		// gives 15.
		if(scope > 1){
			camtr.position = shoulder.TransformPoint(mountPointScope);
			setFov(camFovDefault / scope);
		}
		else if(zoomSmooth > zoomMin){

			Vector3 mount = mountPoint * zoomSmooth;
			if(viewFlip){
				mount.x = -mount.x;
			}
			// viewFlip mirrors the sideways offset, so the camera sits over the other shoulder.
			camtr.position = shoulder.TransformPoint(mount);	// always follow mount point with relative to shoulder, for correct transitions

			if(inFPS){ FPSDisable(); }
		}
		else {	// FPS mode

			Vector3 mount = mountPointFPS;
			if(viewFlip){
				mount.x = -mount.x;
			}
			camtr.position = shoulder.TransformPoint(mount);
			
			if(!inFPS){ FPSEnable(); }
		}

		// Losing or regaining the head or helmet while in first person re-runs FPSEnable to
		// rebuild renderer visibility.
		if(hadHead != soldier.hasHead || hadHelm != soldier.hasHelm){
			hadHead = soldier.hasHead;
			hadHelm = soldier.hasHelm;

			if(zoomSmooth <= zoomMin){ // update visibility of parts
				FPSEnable();
			}
		}

		// A detached head or helmet can move relative to the camera, so FPSEnable re-evaluates its
		// distance rule every frame.
		if(zoomSmooth < zoomMin){
			if(!hadHead || (!hadHelm && anim.helmettr.gameObject.activeSelf)){
				FPSEnable(); // update visibility of helmet
			}

		}

		shoulder.rotation = prevShoulderRot;

		ApplyShake ();
	}
	MeshRenderer helmRenderer;

	/// <summary>
	/// Keeps the audio listener at the camera's x/y on the z=0 plane. The camera sits at -80 on z,
	/// or -40 when more than two local players share the screen, and leads by 25 units along ahead.
	/// </summary>
	void Setup2d () {

		if(aulistener){
			Vector3 aurpos = camtr.position;
			aurpos.z = 0f;
			aulistener.position = aurpos;
		}

		if(!death.fallenApart){

			Vector3 camPos = transform.position + ahead * aimAhead2d;
			camPos.z = -dist2d * (Soldier.localPlayerNum > 2 ? 0.5f : 1f);
			camtr.position = camPos;
			camtr.rotation = Quaternion.identity;
		}
		else {
			// While dead, the lead is cleared, so the camera does not jump ahead after respawn.
			ahead = Vector3.zero;
		}
	}

	void ApplyShake () {

		if(oscAmp > 0){
			// Sideways sine shake at oscFrq Hz, with oscillation capped at 1, so the peak offset
			// is oscAmp.
			camtr.position += oscAmp * Mathf.Min(oscillation,1) * Mathf.Sin(6.28f*oscFrq*Time.time) * camtr.right;
		}
	}

	void setFov (float fov) {
	
		// Skips redundant writes when the main camera already has this value.
		if(cam.fieldOfView == fov){
			return;
		}

		cam.fieldOfView = fov;
		foreach(Camera cam in subCams){
			cam.fieldOfView = fov;
		}

	}

	public void SetScope (float zoom) {

		// Ignored in 2D and when the value is unchanged.
		if(scope == zoom || Globals.is2D){
			return;
		}

		// Arm visibility changes only when crossing the threshold of 1. Entering the scope turns
		// shadow-casting arms into shadows-only and disables the rest; leaving it re-enables them
		// all.
		if((scope > 1 && zoom <= 1) || (scope <= 1 && zoom > 1)){

			foreach(MeshRenderer rend in armRenderers){

				if(zoom <= 1){
					rend.enabled = true; // all visible
					if(rend.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly){
						rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
					}
				}
				else {
					if(rend.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.On){
						rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
					}
					else {
						rend.enabled = false;	// hidden only in FPS mode
					}
				}
			}

			laser.SetActive(zoom <= 1);
		}

		scope = zoom;
	}

	void FPSDisable () {
		// Leaves first person: every head renderer is shown with shadows restored, and head blood
		// becomes visible.
		inFPS = false;

		foreach(MeshRenderer rend in headRenderers){ // all visible
			rend.enabled = true;
			if(rend.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly){
				rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
			}
			
		}
		headBloodRenderer.enabled = true;
	}

	void FPSEnable () {
		inFPS = true;
				
		foreach(MeshRenderer rend in headRenderers){

			bool keepVisible = false; // else keep own head hidden

			// Only a head or helmet already knocked off can be shown, and only once it is farther
			// than the distance threshold from the camera.
			if(!hadHead && rend != helmRenderer){ // keep own head hidden if not yet lost
				if((anim.headtr.position - camtr.position).sqrMagnitude > showHeadBeyondDistSqr){
					keepVisible = true; // visible only if looking away from own head
				}
			}
			
			if(!hadHelm && rend == helmRenderer){ // keep own helmet hidden if not yet lost
				if((anim.helmettr.position - camtr.position).sqrMagnitude > showHeadBeyondDistSqr){
					keepVisible = true; // visible only if looking away
				}
			}

			if(keepVisible){
				rend.enabled = true; // visible only if looking away
				if(rend.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly){
					rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
				}
			}
			else if(rend.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.On || rend.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly) { // invisible own shadow
				// Hidden, but still casting its shadow.
				rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
			}
			else { // else also hidden
				rend.enabled = false;
			}

		}
		headBloodRenderer.enabled = false;
	}

	public void ToggleViewSide () {

		// viewFlip is static, so flipping affects the mount side for every soldier. Handedness is
		// inverted and each inventory gun's local x is mirrored to match.
		viewFlip = !viewFlip;
		anim.leftHanded = !anim.leftHanded;

		foreach(GameObject gun in soldier.gunholder.inventory){

			if(gun){

				Vector3 locpos = gun.transform.localPosition;
				locpos.x = -locpos.x;
				gun.transform.localPosition = locpos;
			}

		}

	}

}
