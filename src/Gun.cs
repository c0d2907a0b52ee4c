using UnityEngine;

public class Gun : MonoBehaviour{

	// adjustable vars

	public string title;		// displayed when picking up or switching weapons

	public Vector3 holdPos;		// arrange this for each model
	public Vector3 handPrimary;	// the hand that holds the gun (only one way, don't mess it up!)
	public Vector3 handSecondary;	// the other hand
	public Vector3 shellPos;	// relative to holdPos
	public GameObject shellPrefab;	// this can be disabled with an options line
	public Vector3 shellForce;
	private float shellForceMag;
	public ParticleSystem muzzleFlash;
	public ParticleSystem muzzleSmoke;
	public GameObject bulletPrefab;
	private Transform muzzle;
	private int layermask;

	private float inaccuracy;	// aim sways all the time (this is its current value)
	public float inaccuracyMin;
	public float inaccuracyMax;
	public float inaccuracyAdd;	// when you fire or move
	public float inaccuracyDec;	// how soon it gets back to normal
	public float kickbackAmount = 0.5f;	// how far gun hand is pulled back
	public const float inaccuracyCrouchFactor = 0.75f;
	public const float innacuracyFactor2d = 2f;
	// these two values depend on weapon type:
	public int smokeCount = 5;	// smoke particles per shot
	// these should be set depending on weapon and its attachments
	public float range = 500f;	// before bullets are discarded
	public float damage = 0.2f;
	public int pelletCount = 1;	// shotgun will leave this >1
	public float headshotMultiplier = 1.5f;

	public const float minBulletTrailLength = 5f;
	public const int hitmaskLayer = Globals.hitmaskLayer;

	public int ammoMax;	// changes when you take ammo
	[HideInInspector]public int ammo;	// used ammo
	public bool canReload;	// mainly to exclude melee
	[Tooltip("Extra clips included with gun (-1 = infinite)")]
	public int clips;
	public bool isRocketLauncher;
	private GunRocketLauncher rocketLauncher;

	[HideInInspector]public GunScope scope;	// to be enabled by holder

	public bool semiAuto = false;	// a pistol, instead!
	private bool trigger = false;

	public float minInterval;	// time between shots
	[HideInInspector]public float delay;	// time till next shot

	[HideInInspector]public bool triggerSec;

	[HideInInspector]public bool noParticles;	// for thrown GUNS

	private bool discarded = false;
	private Rigidbody rb;
	public float extraGrav;	// to counter character gravity or whatever
	[HideInInspector] public float tillDestroy = 0f;	// discarded only

	[HideInInspector]public Soldier soldier;	// only for proper gun activity (reload animation)

	public Material transparentMat;
	[HideInInspector]public Material defMat;

	// gun panel
	public Sprite icon;
	public Color iconColor;
	[HideInInspector]public GunPanel gunPanel;	// here we store which object contains this gun's UI element
	public float panelSort;	// when adding a new gun panel, we want to avoid random order

	// sound
	public AudioClip sound;
	private AudioSource[] au;
	private int audioCount;
	private int audioNext;
	public const int audioCountMax = 5;	// no more than 5 sounds attached to a gun please - instead use bigger minInterval
	public const float soundVol = 0.75f;

	void Awake(){
		MeshRenderer rndr = GetComponent<MeshRenderer>();
		if(rndr){
			defMat = rndr.sharedMaterial;
		}
		if(isRocketLauncher){
			rocketLauncher = GetComponent<GunRocketLauncher>();
			if(!rocketLauncher){
				isRocketLauncher = false;
			}
		}
		scope = GetComponent<GunScope>();
	}

	void Start(){
		Init();
	}

	public void Init(){
		ammo = ammoMax;
		transform.localPosition = holdPos;
		if(soldier && soldier.anim.leftHanded){
			Vector3 lp = holdPos;
			lp.x = -lp.x;
			transform.localPosition = lp;
		} else {
			transform.localPosition = holdPos;
		}
		transform.localRotation = Quaternion.identity;
		shellForceMag = shellForce.magnitude;
		if(muzzleFlash){
			muzzle = muzzleFlash.transform;
		}
		layermask = Globals.layermask;

		if(sound){
			audioCount = Mathf.CeilToInt(sound.length/Mathf.Max(minInterval,0.01f));
			audioCount = Mathf.Min(audioCount,audioCountMax);
			au = new AudioSource[audioCount];
			for(int i=0; i<au.Length; i++){
				GameObject newSrc = Instantiate(Globals.me.defaultSoundSource, transform.position, transform.rotation, transform);
				au[i] = newSrc.GetComponent<AudioSource>();
				au[i].clip = sound;
			}
		}
	}

	void OnDestroy(){
		foreach(Soldier s in Soldier.list){
			s.gunholder.inventory.Remove(gameObject);
		}
	}

	void FixedUpdate(){
		if(Globals.paused){ return; }
		if(discarded){
			rb.AddForce(Vector3.down*extraGrav, ForceMode.Acceleration);
			if(MapEditor.editing){
				Destroy(gameObject);
				return;
			}
		}
	}

	void Update(){
		if(Globals.paused){ return; }
		inaccuracy = Mathf.Max(inaccuracyMin, inaccuracy-inaccuracyDec*Time.deltaTime);
		if(delay>0){ delay-=Time.deltaTime; }
		if(tillDestroy>0){
			tillDestroy-=Time.deltaTime;
			if(tillDestroy<=0){
				Destroy(gameObject);
			}
		}
	}

	// do the shooting itself
	public bool Fire(bool enable=true){	// enable allows for "is running" toggles etc. Returns "is it able to fire"
		if(!enable || Clock.timeUp){
			trigger = false;
			return false;
		}
		if(semiAuto && trigger){
			return false;
		}
		if(delay>0){
			return false;
		}
		if(soldier.death.invincible>0){
			return false;
		}
		trigger = true;
		if(ammo <= 0){
			if(canReload && clips != 0 && soldier.anim.reloadDelta==0f){
				soldier.anim.reloadDelta = 1f;
			}
			return false;
		}
		ammo--;

		delay = minInterval;

		CapsuleCollider bCol;
		foreach(Soldier s in Soldier.list){
			bCol = s.bodyCol;
			if(s.deadState || s.death.invincible>0f){
				bCol.enabled = false;
				continue;
			}
			bCol.enabled = (s.team==0 || s.team!=soldier.team);
		}
		bCol = soldier.bodyCol;
		bCol.enabled = false;


		GameObject go;
		RaycastHit hit;

		Vector3 tPos = Vector3.zero;
		if(muzzle){
			tPos = muzzle.position;
		}

		Quaternion saveRot = transform.rotation;
		if(!Globals.is2D && soldier.gunholder.aimByCrosshair){
			transform.forward = soldier.gunholder.aimPoint - transform.parent.position;
		}

		for(int i=0; i<pelletCount; i++){
			float emitLength = range;
			Vector3 emitDir = transform.TransformDirection(Vector3.forward + (Vector3)((inaccuracy*(Globals.is2D?innacuracyFactor2d:1f))*Random.insideUnitCircle));
			if(Globals.is2D){ emitDir.z=0; }
			if(Physics.Raycast(transform.parent.position, emitDir, out hit, range, layermask)){
				emitLength = hit.distance;
				go = hit.collider.gameObject;
				if(go.layer == hitmaskLayer){
					Soldier target = go.transform.parent.GetComponent<Soldier>();
					Vector3 hitPos = go.transform.InverseTransformPoint(hit.point);
					target.lastHitFrom = soldier;
					target.lastHitType = Soldier.hitType.BULLET;
					if(soldier.isPlayer){
						PlayerUI.MarkHit();
					}
					if(target.hasHead && target.isHeadshot(hitPos.y)){
						if(target.hasHelm){
							target.helmHealth -= damage;
							Globals.Spark(hit.point, hit.normal);
						} else {
							target.health -= damage*headshotMultiplier;
							Globals.Blood(hit.point, damage * headshotMultiplier);
							target.RequestLoseHead(emitDir*50*damage, soldier);
						}
					} else {
						target.health -= damage;
						Globals.Blood(hit.point, damage);
					}
				} else {
					Globals.Dust(hit.point, hit.normal);
				}
			}

			if(!noParticles && emitLength > minBulletTrailLength){
				Globals.me.trailPool[Globals.me.trailPoolIndex].Place(tPos, transform.parent.position + emitDir * emitLength);
				Globals.me.trailPoolIndex++;
				if(Globals.me.trailPoolIndex>=Globals.trailPoolSize){
					Globals.me.trailPoolIndex = 0;
				}
			}
		}

		if(isRocketLauncher){
			rocketLauncher.Fire();
		}

		if(!Globals.is2D && soldier.gunholder.aimByCrosshair){
			transform.rotation = saveRot;
		}

		if(!noParticles){
			if(muzzleFlash){
				muzzleFlash.Emit(1);
			}

			if(muzzleSmoke){
				muzzleSmoke.Emit(smokeCount);
			}

			if(Options.shells > 0 && shellPrefab){
				Vector3 sForce = shellForce + Random.onUnitSphere*(0.1f*shellForceMag);
				if(soldier.anim.leftHanded){
					sForce.x = -sForce.x;
				}
				sForce = transform.TransformDirection(sForce);
				if(shellPrefab==Globals.me.shellPrefab){
					Globals.me.shellPool[Globals.me.shellPoolIndex].Place(transform.TransformPoint(shellPos), transform.rotation, sForce);
					Globals.me.shellPoolIndex++;
					if(Globals.me.shellPoolIndex>=Globals.shellPoolSize){
						Globals.me.shellPoolIndex = 0;
					}
				} else {
					go = Instantiate(shellPrefab, transform.TransformPoint(shellPos), transform.rotation);
					Rigidbody rb = go.GetComponent<Rigidbody>();
					rb.AddForceAtPosition(sForce, rb.transform.position+1f*Random.onUnitSphere, ForceMode.Impulse);	// A BIT of random torque
					if(Options.shells == 1){
						go.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
					}
				}
			}
		}

		if(audioCount>0){
			au[audioNext].volume = soundVol;
			SoundControl.ListenAs2d(au[audioNext],soundVol);
			au[audioNext].Play();
			audioNext++;
			if(audioNext>=audioCount){
				audioNext = 0;
			}
		}

		if(soldier.anim.crouching < 1f){
			inaccuracy = Mathf.Min(inaccuracyMax, inaccuracy+inaccuracyAdd);
		} else {
			inaccuracy = Mathf.Min(inaccuracyMax, inaccuracy+inaccuracyAdd*inaccuracyCrouchFactor);
		}

		return true;
	}

	public void Reload(){
		if(!canReload || clips==0){ return; }
		ammo = ammoMax;
		if(clips>0){ clips--; }
		delay = 0;
	}

	public void SetAsDiscarded(float lifetime){
		discarded = true;
		rb = gameObject.GetComponent<Rigidbody>();
		tillDestroy = lifetime;
	}

}
