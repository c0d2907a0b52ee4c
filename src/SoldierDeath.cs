/*
 * Runs a soldier's death and respawn cycle by detaching twelve recorded body parts into a physics
 * ragdoll and later putting them back. Start records each part's parent and local pose. FallApart
 * unparents the parts, gives them rigidbodies and impulses, drops the gun and starts the respawn
 * countdown. Update counts down the parts, helmet and respawn timers, checks the suicide input and
 * the fall-out height, and triggers Revive: automatically for bots, on a button press for players.
 * Revive and RegainHead restore parts from the recorded poses. BecomeGhost enters the dead state
 * with all parts hidden and no physics.
 */
using UnityEngine;

public class SoldierDeath : MonoBehaviour {

	public static float respawnDelay = 4f;
	public static float invincibleDuration = 2f;

	public const float spawnDelayPerBot = 0.2f;
	/// <summary>
	/// Shared across all soldiers: each bot that starts with a pending respawn adds the current
	/// value and raises it by 0.2. Three bots therefore wait 4, 4.2 and 4.4 s.
	/// </summary>
	public static float spawnDelayCurrent = 0;

	public const float shieldWobble = 0.05f;
	public const float shieldWobbleFrq = 1.5f;


	public float explosionRandom = 0.1f;
	public float centralExplosion = 10f;
	public float maxOriginOffset = 1f;
	public float headHelmetSeparation = 5f;

	[HideInInspector]
	public bool fallenApart = false;

	/// <summary>
	/// Index order is fixed by Start; slot 10 is the head, whose saved pose RegainHead reads back,
	/// and slot 11 the helmet.
	/// </summary>
	Transform[] parts = new Transform[12];
	Transform[] partParents = new Transform[12];
	Vector3[] partPos = new Vector3[12];
	Quaternion[] partRot = new Quaternion[12];

	SoldierAnim anim;
	Transform gun;
	GunHolder gunholder;

	public float partsDuration = 4f;
	float partsTimer = 0f;
	float helmTimer = 0f;

	[HideInInspector]
	public float respawn = 0f;

	public bool beginAsGhost = true;

	ParticleSystem blood;
	public int bloodEmit = 10;


	[HideInInspector]
	public GameObject shield;
	Transform shieldTr;
	Vector3 shieldScale;
	[HideInInspector]
	public float invincible;

	Soldier soldier;
	SoldierCamera cam;

	AudioSource au;
	public float hitPitchVariation = 1.1f;

	void Awake () {
		cam = transform.parent.GetComponent<SoldierCamera>();
		soldier = transform.parent.GetComponent<Soldier>();
		au = GetComponent<AudioSource>();
		// A soldier begins with full invincibility.
		invincible = invincibleDuration;

		shieldTr = transform.parent.Find("shield");
		shield = shieldTr.gameObject;
		shieldScale = shieldTr.localScale;

	}

	void Start () {

		anim = GetComponent<SoldierAnim>();

		// save relevant transforms and their positions for ragdoll death use
		parts[0] = anim.torsotr;
		parts[1] = anim.shoulderstr;
		parts[2] = anim.handtr[0];
		parts[3] = anim.handtr[1];
		parts[4] = anim.armtr[0];
		parts[5] = anim.armtr[1];
		parts[6] = anim.foottr[0];
		parts[7] = anim.foottr[1];
		parts[8] = anim.legtr[0];
		parts[9] = anim.legtr[1];
		parts[10] = anim.headtr;
		parts[11] = anim.helmettr;

		// The parents and local poses recorded here are what Revive and RegainHead restore after
		// parts have been unparented.
		for(int i=0;i<parts.Length;i++){
			partParents[i] = parts[i].parent;
			partPos[i] = parts[i].localPosition;
			partRot[i] = parts[i].localRotation;
		}

		gun = anim.guntr;
		gunholder = gun.GetComponent<GunHolder>();
		
		blood = transform.Find("blood").GetComponent<ParticleSystem>();

		// BecomeGhost sets respawn, so a ghost-started bot receives the staggered extra delay
		// below.
		if(beginAsGhost){
			BecomeGhost();
			beginAsGhost = false;
		}

		if(respawn > 0 && !soldier.isPlayer){
			respawn += spawnDelayCurrent;
			spawnDelayCurrent += spawnDelayPerBot;
		}



	}

	void OnDisable () {

		// Unparented parts are no longer under the soldier's hierarchy, so they must be hidden
		// explicitly.
		foreach(Transform part in parts){
			if(part){
				part.gameObject.SetActive(false);
			}

		}

	}

	void OnDestroy () {

		// Detached parts would outlive the soldier, so they are destroyed by reference.
		foreach(Transform part in parts){
			if(part){
				UnityEngine.Object.Destroy(part.gameObject);
			}
			
		}
	}

	void Update () {

		if(Globals.paused){ return; }
		
		if(invincible > 0){
			// The shield pulses ±5% in scale at 1.5 Hz while invincibility counts down.
			shieldTr.localScale = shieldScale * (1f + shieldWobble * Mathf.Sin(6.28f * shieldWobbleFrq * Time.time));
			invincible -= Time.deltaTime;
		}
		shield.SetActive(!fallenApart && invincible > 0f);

		if(soldier.isPlayer && !Globals.is2D && Input.GetButtonDown("Suicide")){
			// A suicide is credited to the soldier itself.
			soldier.lastHitFrom = soldier;
			soldier.lastHitType = Soldier.hitType.SUICIDE;
			FallApart(centralExplosion, Vector3.zero);
		}

		if(!fallenApart){
			// Falling below the map's death height counts as a fall death, with a central
			// explosion.
			if(transform.position.y < MapEditor.yDeath){
				soldier.lastHitFrom = soldier;
				soldier.lastHitType = Soldier.hitType.FALL;
				FallApart(centralExplosion, Vector3.zero);
			}
		}

		if(fallenApart && partsTimer < partsDuration){
			partsTimer += Time.deltaTime;

			// After partsDuration seconds the ragdoll parts are hidden, but not destroyed, so
			// Revive can reuse them.
			if(partsTimer >= partsDuration){ // finally, dispose parts
				
				foreach(Transform part in parts){
					
					if(part.gameObject.activeSelf){
						part.gameObject.SetActive(false);
					}
				}
			}
		}

		// helmTimer runs only while the helmet is lost; it hides the fallen helmet partsDuration
		// seconds after LoseHelmet started it.
		if(soldier.hasHelm){
			helmTimer = 0f;
		}
		else if(helmTimer > 0f){

			helmTimer -= Time.deltaTime;

			if(helmTimer <= 0f){
				
				if(anim.helmettr.gameObject.activeSelf){
					anim.helmettr.gameObject.SetActive(false);
				}
			}

		}

		if(fallenApart){	// wait for key to respawn
			// Bots revive as soon as the timer expires. Players must hold Fire, or their first
			// joypad button, and this is ignored while a dialog is open.
			if(respawn > 0){
				respawn -= Time.deltaTime;
			}
			else {
				if(!soldier.isPlayer){
					Revive ();
				}
				else if (!Globals.AreDialogsOpen()){
					
					bool revive = false;
										
					if(soldier.con.standardControls){
						revive = Input.GetButton ("Fire");
					}
					else {
						revive = Input.GetKey(JoypadConfig.btn[soldier.playerInd][0]);
					}

					if(revive){
						Revive();
					}
				}
			}
		}

	}

	public void Revive () {

		// Ignored unless dead, so repeated calls do nothing.
		if(!fallenApart){
			return;
		}
		fallenApart = false;

		soldier.head.Duplicate();
		
		// resurrect ragdoll
		foreach(Transform part in parts){
			
			// Physics is stripped from every part before reparenting, so the restored pose is not
			// moved by leftover rigidbodies.
			part.GetComponent<Collider>().enabled = false;
			
			Rigidbody partRb = part.gameObject.GetComponent<Rigidbody>();
			if(partRb){
				partRb.inertiaTensor = Vector3.one;
				UnityEngine.Object.Destroy(partRb);
			}
			if(!part.gameObject.activeSelf){
				part.gameObject.SetActive(true);
			}
		}
		// restore parents & positions
		for(int i=0; i<parts.Length; i++){
			
			parts[i].parent = partParents[i];
			parts[i].localPosition = partPos[i];
			parts[i].localRotation = partRot[i];
		}
			
		// The inventory is cleared and the default loadout equipped, since the active gun was
		// thrown away by DiscardGun.
		gunholder.DeleteAll(true);
		gunholder.EquipDefault();

		partsTimer = 0f;
		helmTimer = 0f;

		if(cam){
			// Skips one camera frame so the view does not sweep from the corpse to the spawn
			// point.
			cam.tempDisable = true;
		}
		soldier.setDeathState(false,false);

		randomSpawnpoint();

		invincible = invincibleDuration;
	}

	public void FallApart (float explosion, Vector3 push) {

		if(fallenApart){
			return;
		}
		fallenApart = true;

		// Random horizontal vector of length headHelmetSeparation; head and helmet receive
		// opposite signs of it.
		Vector3 separation = Quaternion.Euler(0, Random.value * 360f, 0) * Vector3.right * headHelmetSeparation;

		// unparent all ragdoll parts
		for(int i=0; i<parts.Length; i++){
			// Every part is detached, including inactive ones, so Revive's reparenting applies to
			// all twelve.
			parts[i].parent = null;
		}

		float pushMag2 = push.sqrMagnitude;

		foreach(Transform part in parts){
			
			// A head or helmet already lost was detached earlier by LoseHead or LoseHelmet, so it
			// is skipped here and keeps its current physics.
			if(part.gameObject.activeSelf){ // all eligible: visible
				
				// if no helmet present, dont show it anymore
				if(part == anim.helmettr && !soldier.hasHelm){
					continue;
				}
				// if no head present, dont show it anymore
				if(part == anim.headtr && !soldier.hasHead){
					continue;
				}
				
				part.GetComponent<Collider>().enabled = true;
				
				Rigidbody rb = part.gameObject.GetComponent<Rigidbody>();
				if(!rb){
					rb = part.gameObject.AddComponent<Rigidbody>();
				}
				
				// Zeroing the centre of mass places it at the part's pivot; the helmet keeps the
				// rigidbody's computed one.
				if(part != anim.helmettr){	// keep default COM to distribute TORQUE more evenly
					rb.centerOfMass = Vector3.zero;
				}
				
				// The head (slot 10) is processed before the helmet (slot 11), so the sign flip
				// sends them apart in opposite directions.
				if(part == anim.headtr || part == anim.helmettr){	// encourage separation of head & helmet
					
					rb.AddForce(separation, ForceMode.Impulse);
					separation = -separation;
				}
				else if(part == anim.shoulderstr){	// lock position
					rb.constraints = RigidbodyConstraints.FreezePositionZ;
				}
				else {	// lock rotation
					rb.constraints = RigidbodyConstraints.FreezeRotationX;
				}

				// Explosive impulse applies only when there is something to apply.
				if(explosion > 0 || pushMag2 > 0){
					pushLimb(rb, explosion, push);
				}

				if(Globals.is2D && part == anim.headtr){
					// soldier essentially has neutral pitch (no head tilt)
					rb.velocity = new Vector3(rb.velocity.x, rb.velocity.y, 0);
				}

			}


		}

		// A worn jetpack is dumped rather than destroyed, unlike in BecomeGhost and RespawnNow.
		if(soldier.con.jetpack){ // dump jetpack object
			soldier.con.jetpack.Dump();
		}

		DiscardGun(explosion, push);

		partsTimer = 0f;
		// Starts the countdown that Update's revive logic waits on.
		respawn = respawnDelay;

		// blood shoot
		blood.Emit(bloodEmit);


		if(Options.voices){
			au.Stop();
			// Picks a random death clip and plays it, only when the voices option is enabled.
			au.clip = Globals.me.dieSound[Random.Range(0, Globals.me.dieSound.Length)];
			SoundControl.ListenAs2d(au);
			au.Play();
		}

		soldier.setDeathState(true,false);

	}

	public void RespawnNow () {

		AIController agent = transform.parent.GetComponent<AIController>();
		// Flags an AI controller on the soldier for reset before respawning.
		if(agent){ agent.mustReset = true; }

		if(fallenApart){
			
			Revive();
		}
		else { // interrupt, restore all parts
			
			// Used while still alive: parts are reactivated and the death state is cycled on and
			// off without any ragdoll.
			foreach(Transform part in parts){
				if(part){
					part.gameObject.SetActive(true);
				}
			}
			
			if(soldier.con.jetpack){
				UnityEngine.Object.Destroy(soldier.con.jetpack.gameObject);
				soldier.con.jetpack = null;
			}
			
			soldier.setDeathState(true, true); // must deactivate while broken to avoid down-red hud
			
			partsTimer = 0f;
			helmTimer = 0f;
			
			if(cam){
				cam.tempDisable = true;
			}
			soldier.setDeathState(false, false);
			
			randomSpawnpoint();
		}
	}

	public void BecomeGhost () {
	
		if(fallenApart){ return; }
		fallenApart = true;

		for(int i=0; i<parts.Length; i++){
			parts[i].gameObject.SetActive(false);
		}

		if(soldier.con.jetpack){
			UnityEngine.Object.Destroy(soldier.con.jetpack.gameObject);
			soldier.con.jetpack = null;
		}

		respawn = respawnDelay;

		soldier.setDeathState(true, true); // set updown sprite

	}

	public void randomSpawnpoint () {
		
		Transform reset = transform.parent;

		Vector3 random = Vector3.zero;
		// The 3D offset lies on the unit sphere, so it can be up to 1 unit below the point. The 2D
		// offset lies inside the unit circle and has z = 0.
		if(!Globals.is2D){ random = Random.onUnitSphere; }
		else { random = Random.insideUnitCircle; }

		// Fallback order: the soldier's team group, then group 0, then any spawn point. With none
		// at all, the soldier stays where it is.
		if(SpawnPoint.group[soldier.team].Count > 0){		// teamed spawn

			int spawnPointsCount = SpawnPoint.group[soldier.team].Count;
			SpawnPoint point = SpawnPoint.group[soldier.team][ Random.Range(0, spawnPointsCount) ];

			reset.position = point.transform.position + random;
		}
		else if(SpawnPoint.group[0].Count > 0) {		// restricted "solo" spawn

			int spawnPointsCount = SpawnPoint.group[0].Count;
			SpawnPoint point = SpawnPoint.group[0][ Random.Range(0, spawnPointsCount) ];

			reset.position = point.transform.position + random;
		}
		else if(SpawnPoint.list.Count > 0) {	// general purpose spawn

			int spawnPointsCount = SpawnPoint.list.Count;
			SpawnPoint point = SpawnPoint.list[ Random.Range(0, spawnPointsCount) ];
			
			reset.position = point.transform.position + random;
		}

	}

	public void DiscardGun (float explosion, Vector3 push) {

		// ragdoll gun
		if(gunholder.activeGun){
			
			// The active gun becomes a free physics object with all its colliders enabled.
			gunholder.activeGun.transform.parent = null;

			foreach (Collider col in gunholder.activeGun.GetComponentsInChildren<Collider>()) {
				col.enabled = true;
			}

			Rigidbody rb = gunholder.activeGun.GetComponent<Rigidbody>();
			
			if(!rb){
				rb = gunholder.activeGun.AddComponent<Rigidbody>();
			}

			if(explosion > 0 || push.sqrMagnitude > 0){
				pushLimb(rb, explosion, push);
			}


			// Hands the gun the same lifetime as the ragdoll parts.
			gunholder.gun.SetAsDiscarded(partsDuration);

			GunScope scope = gunholder.activeGun.GetComponent<GunScope>();
			// A zoomed scope is undone before being disabled, so the dropped gun does not keep the
			// view zoomed.
			if(scope){ 
				if(scope.zooming){
					scope.Unzoom();
				}
				scope.enabled = false; 
			}

		}

	}

	public void LoseHead (float explosion, Vector3 push, Soldier from) {

		// Does nothing if the head is already gone; a present helmet is knocked off first with the
		// same impulse.
		if(!soldier.hasHead){ return; }
		
		// also discard helmet if present
		if(soldier.hasHelm){ LoseHelmet(explosion, push); }
		
		Transform head = anim.headtr;
		Rigidbody rb;
		float pushMag2 = push.sqrMagnitude;
		
		// The head is detached even when inactive, but it only gets collider and rigidbody physics
		// while active.
		head.parent = null;
		
		if(head.gameObject.activeSelf){
			head.GetComponent<Collider>().enabled = true;
			rb = head.gameObject.GetComponent<Rigidbody>();
			if(!rb){
				rb = head.gameObject.AddComponent<Rigidbody>();
			}
			if(explosion > 0 || pushMag2 > 0){
				pushLimb(rb, explosion, push);
			}
			
			if(Globals.is2D){
				// soldier essentially has neutral pitch (no head tilt)
				rb.velocity = new Vector3(rb.velocity.x, rb.velocity.y, 0);
			}
		}
		
		// Marks the soldier headless, starts the head block timer and records who decapitated it.
		soldier.head.inPlace = false;

		soldier.hasHead = false;
		soldier.headBlockTimer = Soldier.headBlockDuration;

		soldier.lastDecapFrom = from;
	}

	public void LoseHelmet (float explosion, Vector3 push) {

		if(!soldier.hasHelm){ return; }
		
		Transform helm = anim.helmettr;
		Rigidbody rb;
		float pushMag2 = push.sqrMagnitude;
		
		helm.parent = null;
		
		if(helm.gameObject.activeSelf){
			helm.GetComponent<Collider>().enabled = true;
			rb = helm.GetComponent<Rigidbody>();
			if(!rb){
				rb = helm.gameObject.AddComponent<Rigidbody>();
			}
			if(explosion > 0 || pushMag2 > 0){
				pushLimb(rb, explosion, push);
			}
			AudioSource helmAudio = helm.GetComponent<AudioSource>();
			// Pitch is randomised within [1/1.1, 1.1], about 0.91 to 1.1.
			helmAudio.pitch = Random.Range (1f/hitPitchVariation, hitPitchVariation);
			helmAudio.Play();
		}

		soldier.hasHelm = false;
		// Starts the countdown after which Update hides the fallen helmet.
		helmTimer = partsDuration;

	}

	/// <summary>
	/// Restores the head to its recorded pose from slot 10 and removes its physics; noduplicate
	/// skips the Duplicate call.
	/// </summary>
	public void RegainHead (bool noduplicate=false) {

		if(soldier.hasHead){ return; }

		Transform head = anim.headtr;
		if(!noduplicate){
			soldier.head.Duplicate();
		}

		head.parent = partParents[10];
		head.localPosition = partPos[10];
		head.localRotation = partRot[10];

		head.gameObject.SetActive(true);
		head.GetComponent<Collider>().enabled = false;
		Rigidbody rb = head.gameObject.GetComponent<Rigidbody>();
		if(rb){
			Object.Destroy(rb);
		}

		soldier.head.inPlace = true;

		soldier.hasHead = true;
		soldier.headBlockTimer = 0f;
		
	}


	void pushLimb (Rigidbody rb, float explosion, Vector3 push) {

		// The direction runs from this body to the limb, jittered by a vector of length
		// explosionRandom, normalised, then scaled. A limb 1 unit above the body with explosion 10
		// gets about a (0, 10, 0) impulse, plus push.
		Vector3 explosionForce = rb.transform.position - transform.position;
		explosionForce += Random.onUnitSphere * explosionRandom;
		explosionForce = explosionForce.normalized * explosion;
		
		explosionForce += push;

		// Applying the impulse up to maxOriginOffset away from the limb's centre adds random spin.
		rb.AddForceAtPosition(explosionForce, rb.transform.position + Random.insideUnitSphere * maxOriginOffset, ForceMode.Impulse);
	}

}
