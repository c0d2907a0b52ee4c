/*
 * Holds scene-wide game state and shared effects behind a single instance me and static fields.
 * Awake resets static flags and player counters, caches particle systems, applies the shadow and
 * sound options, and prebuilds inactive pools of bullet holes, trails and shells. Each frame,
 * Update first turns menu choices into a loaded match once MainMenu.playReady is set. It then
 * routes Escape to the topmost open element or toggles pause, and finally sets the cursor and time
 * scale. The static effect helpers move one shared emitter to the hit point and burst it, so they
 * rely on Awake having run.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Globals : MonoBehaviour {
	public const int dustCount = 4;
	public const int debrisCount = 5;
	public const int expBlazeCount = 6;
	public const int expSmokeCount = 10;
	public const float expShakeRangeFactor = 2.0f;
	public const int holePoolSize = 400;
	public const int trailPoolSize = 100;
	public const int shellPoolSize = 300;
	public const int hitmaskLayer = 9;
	public const int blockLayer = 8;
	public const int mapObjectLayer = 15;
	public const float bloodCountPer = 0.1f;
	public const int bloodCountMax = 25;
	public const int sparkCount = 6;
	public static Globals me;

	public GameObject pausemenu;
	PauseMenu pausemenuScr;
	public GameObject[] dialogs;

	public GameObject scopeParent;
	public Transform mainCamTr;
	public Light sun;
	public static bool paused=false;
	/// <summary>
	/// With mode -1, Escape flips fakepause instead of paused, and time never stops; values above 0
	/// enable joypad pausing and pausing on focus loss.
	/// </summary>
	public static int mode=-2;
	public static bool is2D=false;
	public static bool fakepause=false;
	float normalspeed;
	bool slowmo;

	public GameObject defaultSoldier;
	public GameObject defaultGun;
	public GameObject defaultJetpack;
	public GameObject defaultHead;

	public GameObject defaultSoundSource;
	public GameObject[] optionSoundSource=new GameObject[2];

	public AudioClip reloadSound;
	public AudioClip pickupSound;
	public AudioClip explodeSound;
	public AudioClip[] dieSound;
	public AudioClip headpopSound;
	public AudioClip healthSound;

	public Vector3[] pose_stand=new Vector3[2];
	public Vector3[] pose_crouch=new Vector3[2];
	public Vector3[] pose_jump=new Vector3[2];
	public Vector3[] pose_fall=new Vector3[2];

	public Vector3 jetpackLocalPos;

	public GameObject bulletDust;
	Transform dusttr;
	ParticleSystem[] dustps=new ParticleSystem[2];

	public GameObject holePrefab;
	[HideInInspector]
	public BulletHole[] holePool;
	[HideInInspector]
	public int holePoolIndex;

	public GameObject trailPrefab;
	[HideInInspector]
	public BulletTrail[] trailPool;
	[HideInInspector]
	public int trailPoolIndex;

	public GameObject shellPrefab;
	[HideInInspector]
	public BulletShell[] shellPool;
	[HideInInspector]
	public int shellPoolIndex;

	public GameObject explosion;
	Transform exptr;
	ParticleSystem[] expps=new ParticleSystem[2];
	public static int layermask;

	public GameObject blood;
	Transform bloodtr;
	ParticleSystem bloodps;

	public GameObject spark;
	Transform sparktr;
	ParticleSystem sparkps;

	public GameObject clock;

	public static int[] teamScore=new int[2];
	public static int curGameMode=0;

	void Awake () {
		me=this;
		// Statics outlive a scene load, so the pause flags are cleared here.
		paused=false;
		fakepause=false;
		// The starting time scale is kept so pause and AI testing can restore or multiply it.
		normalspeed=Time.timeScale;
		pausemenuScr=pausemenu.GetComponent<PauseMenu>();

		dusttr=bulletDust.transform;
		dustps[0]=bulletDust.GetComponent<ParticleSystem>();
		dustps[1]=dusttr.GetChild(0).GetComponent<ParticleSystem>();
		exptr=explosion.transform;
		expps[0]=explosion.GetComponent<ParticleSystem>();
		expps[1]=exptr.GetChild(0).GetComponent<ParticleSystem>();
		layermask=LayerMask.GetMask("Block","Hitmask");

		bloodtr=blood.transform;
		bloodps=blood.GetComponent<ParticleSystem>();
		sparktr=spark.transform;
		sparkps=spark.GetComponent<ParticleSystem>();

		AIAimer.difficulty = 1;

		if (Options.shadows) sun.shadows=LightShadows.Soft;
		else sun.shadows=LightShadows.None;

		if (Options.filters) defaultSoundSource=optionSoundSource[0];
		else defaultSoundSource=optionSoundSource[1];

		holePool=new BulletHole[holePoolSize];
		for (int j=0;j<holePoolSize;j++) {
			GameObject tmp=Instantiate(holePrefab);
			holePool[j]=tmp.GetComponent<BulletHole>();
			tmp.SetActive(false);
		}

		trailPool=new BulletTrail[trailPoolSize];
		for (int j=0;j<trailPoolSize;j++) {
			GameObject tmp=Instantiate(trailPrefab);
			trailPool[j]=tmp.GetComponent<BulletTrail>();
			tmp.SetActive(false);
		}

		shellPool=new BulletShell[shellPoolSize];
		for (int j=0;j<shellPoolSize;j++) {
			GameObject tmp=Instantiate(shellPrefab);
			shellPool[j]=tmp.GetComponent<BulletShell>();
			tmp.SetActive(false);
		}

		SoldierDeath.spawnDelayCurrent = 0f;

		Soldier.botCount=0; //Reset player id counter
		Soldier.localPlayerNum=1;
	}

	void GetPlayData() {
		// The flag is cleared before loading, so a failed load is not retried every frame.
		if (!MainMenu.playReady) return;
		MainMenu.playReady=false;
		MainMenu.error=string.Empty;
		int result=MapSaveLoad.LoadMap(MainMenu.playMap,false);
		if (result==-3) MainMenu.error="Map file not found!";
		else if (result==-2) MainMenu.error="Map file corrupted or incompatible!";
		else if (result==-1) MainMenu.error="Error occurred while loading map!";

		// Any load error returns to the title scene with MainMenu.error set.
		if (!MainMenu.error.Equals(string.Empty)) {
			SceneManager.LoadScene("title");
			return;
		}

		int[] teamcount=new int[2];
		teamcount[0]=0;
		teamcount[1]=0;

		// Only 2D mode has several local players; each extra one is a copy of mainPlayer with its
		// own index, controls and camera.
		if (is2D) Soldier.localPlayerNum=MainMenu.playPlayerCount;
		else Soldier.localPlayerNum=1;
		if (MainMenu.playMode==(int)Batcher.GameMode.FFA) Soldier.mainPlayer.team=0;
		else Soldier.mainPlayer.team=1;
		Soldier.mainPlayer.anim.Recolor();
		Soldier.mainPlayer.score=0;

		Soldier.mainPlayer.playerInd=0;
		Soldier.mainPlayer.con.PrepareControls();
		Soldier.localPlayer = new Soldier[Soldier.localPlayerNum];
		Soldier.localPlayer[0] = Soldier.mainPlayer;
		for (int j=1;j<Soldier.localPlayerNum;j++) {
			GameObject tmp = Instantiate(Soldier.mainPlayer.gameObject);
			Soldier player = tmp.GetComponent<Soldier>();
			player.playerInd=j;
			player.con.PrepareControls();
			Soldier.localPlayer[j] = player;
			tmp.GetComponent<SoldierCamera>().Reassign();
		}

		if (is2D) {
			for (int j=0;j<Soldier.localPlayerNum;j++) {
				Soldier player=Soldier.localPlayer[j];
				player.username=MainMenu.playPlayerNames[j];
				if (MainMenu.playMode==(int)Batcher.GameMode.Teams) player.team=MainMenu.playPlayerTeams[j];
				player.laserline.exclusiveCamera=PlayerUI.me.mpCamera[j].GetComponent<Camera>();
				player.laserline.exclusiveDecalCamera=PlayerUI.me.mpCamera[j].transform.Find("Decal Camera").GetComponent<Camera>();
			}
			if (Soldier.localPlayerNum>1) PlayerUI.InitMultiplayer();
			// Counts humans per team; teams 1 and 2 map to slots 0 and 1.
			if (MainMenu.playMode==(int)Batcher.GameMode.Teams) for (int j=0;j<Soldier.localPlayerNum;j++) teamcount[Soldier.localPlayer[j].team-1]++;
		} else {
			Soldier.mainPlayer.username=MainMenu.playPlayerName;
			if (MainMenu.playMode==(int)Batcher.GameMode.Teams) teamcount[0]=1;
		}


		AIAimer.difficulty = MainMenu.playBotDiff;
		for (int j=0;j<MainMenu.playBotCount;j++) {
			GameObject tmp=Instantiate(defaultSoldier);
			Soldier bot=tmp.GetComponent<Soldier>();
			bot.isPlayer=false;
			if (MainMenu.playMode==(int)Batcher.GameMode.FFA) bot.team = 0;
			else { //Assign teams to start with
				// Each bot joins the smaller team, with ties going to team 1. Example: one human
				// on team 1 gives counts 1,0; three bots then go to teams 2, 1, 2, ending at 2,2.
				if (teamcount[0] > teamcount[1]) {
					bot.team = 2;
					teamcount[1] ++;
				} else {
					bot.team = 1;
					teamcount[0] ++;
				}
			}
		}

		// Minutes become seconds; zero hides the clock, and playTime is cleared after use.
		Clock.playtime=MainMenu.playTime*60f;
		clock.SetActive(Clock.playtime>0);
		MainMenu.playTime=0;

		curGameMode=MainMenu.playMode;
		teamScore[0]=0;
		teamScore[1]=0;

		Batcher.Batch(true);
	}
	
	// Update is called once per frame
	void Update () {
		if (MainMenu.playReady && Soldier.mainPlayer) GetPlayData();
		// Escape first closes the joypad setup screen and is consumed there.
		bool pressed = Input.GetKeyDown(KeyCode.Escape);
		if (JoypadConfig.me && JoypadConfig.me.gameObject.activeSelf) {
			if (pressed) { JoypadConfig.me.gameObject.SetActive(false); pressed = false; }
		} else if (!pressed && mode > 0) {
			for (int j=0;j<Soldier.localPlayerNum;j++) {
				if (j==0 && MainMenu.playP1controls) continue;
				if (Input.GetKeyDown(JoypadConfig.btn[j][8])) {
					pressed = true;
					break;
				}
			}
		}
		// Escape closes the most specific open element in order: map browser, first active dialog,
		// clipboard, region action, and only then toggles pause.
		if (pressed) {
			bool found=false;
			if (MapRepo.me) {
				Destroy(MapRepo.me.gameObject);
				found = true;
			} else {
			foreach (GameObject dialog in dialogs) {
				if (dialog.activeInHierarchy) {
					// An active Options dialog stays open but still counts as found, so Escape
					// does not also pause.
					if (!dialog.GetComponent<Options>()) dialog.SetActive(false);
					found = true;
					break;
				}
			}
			}
			if (!found) {
				if (MapEditor.editing && Clipboard.me && Clipboard.me.gameObject.activeSelf) {
					Clipboard.me.gameObject.SetActive(false);
				} else if (MapEditor.editing && MapEditor.me && MapEditor.me.curAction >= 2) {
					MapEditor.me.region.gameObject.SetActive(false);
					MapEditor.me.curAction = 0;
				} else if (!pausemenuScr.options || !pausemenuScr.options.activeInHierarchy) {
					if (mode != -1) paused=!paused;
					else fakepause = !fakepause;
				}
			}
		}

		if (AIOutliner.me) {
			AIOutliner.me.loader.SetActive(AIOutliner.me.testing);
			// AI testing runs at 100 times normal speed with the pause menu hidden, and it skips
			// the cursor and time handling below.
			if (AIOutliner.me.testing) {
				Time.timeScale=normalspeed*100f;
				if (pausemenu) pausemenu.SetActive(false);
				return;
			}
		}

		if (pausemenu) pausemenu.SetActive(paused || fakepause);
		bool scoreboardOpen = PlayerUI.me.boardFFA.activeSelf || PlayerUI.me.boardTDM.activeSelf;
		// The cursor is locked only during unpaused 3D play with no editor, scoreboard or mode -1.
		Cursor.visible = paused || MapEditor.editing || scoreboardOpen || mode==-1 || is2D;
		if (!paused) {
			if (!MapEditor.editing && !scoreboardOpen && mode != -1 && !is2D) Cursor.lockState=CursorLockMode.Locked;
			else Cursor.lockState=CursorLockMode.None;
			Time.timeScale=normalspeed;
		} else {
			Cursor.lockState=CursorLockMode.None;
			// Pausing freezes time only outside the editor and mode -1.
			if (!MapEditor.editing && mode != -1) Time.timeScale=0f;
			else Time.timeScale=normalspeed;
		}
	}

	public static void Set2dMode(bool to2D) {
		// Does nothing before Awake or when the mode is unchanged.
		if (!me || is2D == to2D) return;
		is2D = to2D;
	}

	public static void Explosion(Vector3 pos, float damage, float range, Soldier from, Soldier.hitType type) {
		me.exptr.position=pos;
		me.expps[0].Emit(expBlazeCount);
		me.expps[1].Emit(expSmokeCount);
		GameObject a = Instantiate(me.defaultSoundSource,pos,Quaternion.identity);
		AudioSource ac = a.GetComponent<AudioSource>();
		ac.volume=1;
		ac.clip=me.explodeSound;
		SoundControl.ListenAs2d(ac, 1f);
		ac.Play();
		SoundControl soundControl = a.GetComponent<SoundControl>();
		soundControl.enabled = true;
		soundControl.deleteOnSilence = true;

		// Zero or negative damage plays only the visuals and sound.
		if (damage<=0) return;
		float sqDist,dist;
		float sqRange = range * range;
		foreach (Soldier s in Soldier.list) {
			if (s.deadState) continue;
			sqDist = (s.transform.position-pos).sqrMagnitude;
			SoldierCamera script=s.GetComponent<SoldierCamera>();
			if (script && script.enabled) {
				float camsqdist = 0f;
				// In 2D the depth offset is dropped, so shake depends on screen-plane distance.
				if (is2D) {
					Vector3 camoffset = script.camtr.position - pos;
					camoffset.z = 0f;
					camsqdist = camoffset.sqrMagnitude;
				} else 
					camsqdist = (script.camtr.position-pos).sqrMagnitude;
				// Cameras shake out to twice the blast range, even beyond the damage range.
				// Example: with range 10, a camera 8 away adds (10-4)/10 = 0.6, and one 20 away
				// adds 0.
				if (camsqdist < sqRange * expShakeRangeFactor * expShakeRangeFactor) {
					camsqdist = Mathf.Sqrt(camsqdist);
					script.oscillation += (range-camsqdist/expShakeRangeFactor)/range;
				}
			}
			if (sqDist >= sqRange) continue;
			dist = Mathf.Sqrt(sqDist);
			// Falloff is linear: range 10 and distance 4 give 0.6, so 50 damage removes 30 health
			// and the push points away from the blast with length 0.6.
			float hitfactor=(range-dist)/range;
			s.lastHitFrom=from;
			s.lastHitType=type;
			s.lastHitPush=(s.transform.position-pos)/dist*hitfactor;
			s.health-=damage*hitfactor;
			if (from.isPlayer && from != s) PlayerUI.MarkHit();
		}
	}

	public static void Dust(Vector3 pos, Vector3 dir) {
		me.dusttr.position=pos;
		me.dusttr.forward=dir;
		me.dustps[0].Emit(dustCount);
		me.dustps[1].Emit(debrisCount);
		if (!is2D) {
			// Holes are skipped in 2D; holePool is a ring, so the 401st hole reuses the first.
			me.holePool[me.holePoolIndex].Place(pos,me.dusttr.rotation);
			me.holePoolIndex ++;
			if (me.holePoolIndex >= holePoolSize) me.holePoolIndex = 0;
		}
	}

	public static void Blood(Vector3 pos, float damage) {
		// One particle per 0.1 damage, rounded and capped at 25: damage 1.2 emits 12, damage 5
		// emits 25, and damage 0.04 emits none.
		int count=Mathf.Min(bloodCountMax,Mathf.RoundToInt(damage/bloodCountPer));
		if (count>0) {
			me.bloodtr.position=pos;
			me.bloodps.Emit(count);
		}
	}

	public static void Spark(Vector3 pos, Vector3 dir) {
		me.sparktr.position=pos;
		me.sparktr.forward=dir;
		me.sparkps.Emit(sparkCount);
	}

	/// <summary>
	/// Brings the angle into -360..360 before clamping, so -400 becomes -40 first.
	/// </summary>
	public static float ClampAngle (float angle, float min, float max) {
		while (angle < -360) angle += 360;
		while (angle > 360) angle -= 360;
		return Mathf.Clamp(angle,min,max);
	}

	/// <summary>
	/// EditMode uses this to ignore shortcuts while any menu is up.
	/// </summary>
	public static bool AreDialogsOpen() {
		if (me.pausemenu.activeInHierarchy) return true;
		bool found=false;
		foreach (GameObject dialog in me.dialogs) {
			if (dialog.activeInHierarchy) {
				found = true;
				break;
			}
		}
		return found;
	}

	void OnApplicationFocus(bool focusStatus) {
		// Losing focus after the first second, outside the editor application, pauses a match or
		// edit mode while not editing; regaining focus does not unpause.
		if (!focusStatus && Time.time > 1 && !Application.isEditor) {
			if (mode > 0 || (mode == GameMode.Edit && !MapEditor.editing)) paused=true;
		}
	}
}
