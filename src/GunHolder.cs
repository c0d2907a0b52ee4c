/*
 * Keeps a soldier's list of gun objects, tracks which one is current, and handles picking up,
 * switching, dropping and clearing guns. Equip either adds clips to an owned gun with the same
 * title or instantiates the prefab as a child, sorts the list with Reorder and may make the new
 * gun current. Change and DeleteCurrent move the index and go through setActiveGun. Each switch
 * sets switchPhase to 1 and the gun's delay to switchDuration, which blocks firing and crosshair
 * aiming until they run out. FixedUpdate casts a ray from the camera to set aimPoint, which
 * Gun.Fire turns toward.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GunHolder : MonoBehaviour{

	// gun pickup system


	public const float switchDuration = 0.5f;
	// active gun = inventory[invCurrent]
	[HideInInspector]public List<GameObject> inventory = new List<GameObject>();
	/// <summary>
	/// -1 means no current gun; DeleteAll resets it to this.
	/// </summary>
	[HideInInspector]public int invCurrent = -1;

	public GameObject activeGun;
	[HideInInspector]public Gun gun;

	/// <summary>
	/// Update lowers it by deltaTime/switchDuration, so it falls from 1 to 0 over half a second.
	/// </summary>
	[HideInInspector]public float switchPhase = 0f;	// 1f right after switching, 0f after, allows to not switch twice etc

	public bool aimByCrosshair = false;	// not by body x position
	[HideInInspector]public Vector3 aimPoint;	// for the gun to face properly
	public const float aimRange = 1000f;

	private SoldierCamera cam;
	private SoldierAnim anim;
	private Soldier soldier;

	/// <summary>
	/// Expects SoldierAnim two parents up and Soldier three parents up.
	/// </summary>
	void Awake(){
		// 3rd parent because initially we add a ArmLcontainer
		anim = transform.parent.parent.GetComponent<SoldierAnim>();
		soldier = transform.parent.parent.parent.GetComponent<Soldier>();
		cam = soldier.GetComponent<SoldierCamera>();
	}

	/// <summary>
	/// A gun assigned in the inspector only has its Gun component cached here; it is not added to
	/// inventory.
	/// </summary>
	void Start(){
		if(activeGun){
			gun = activeGun.GetComponent<Gun>();
		} else {
			EquipDefault();
		}
	}

	void Update(){
		if(Globals.paused){ return; }
		if(switchPhase > 0){
			switchPhase -= Time.deltaTime/switchDuration;
		}
		// Discards the current gun once its cooldown has ended, its magazine is empty and no clips
		// remain; infinite clips (-1) never trigger this.
		if(activeGun && gun.delay <= 0f && gun.ammo <= 0 && gun.clips==0){
			DeleteCurrent(true);	// no ammo, throw away
		}
	}

	void FixedUpdate(){
		// Same collider toggling as Gun.Fire: enemies and team-0 soldiers can be hit, while dead
		// soldiers and this soldier cannot, so the aim ray passes through teammates.
		if(!aimByCrosshair || Globals.is2D || Globals.paused || soldier.deadState || switchPhase>0){ return; }
		CapsuleCollider bCol;
		foreach(Soldier s in Soldier.list){
			bCol = s.bodyCol;
			if(s.deadState){
				bCol.enabled = false;
				continue;
			}
			bCol.enabled = (s.team==0 || s.team!=soldier.team);
		}
		bCol = soldier.bodyCol;
		bCol.enabled = false;
		RaycastHit hit;
		if(Physics.Raycast(cam.camtr.position, cam.camtr.forward, out hit, aimRange, Globals.layermask)){
			aimPoint = hit.point;
		} else {
			aimPoint = cam.camtr.position+cam.camtr.forward*aimRange;
		}
	}

	// core functions
	public void setActiveGun(GameObject go){
		// Copies grip positions and kickback into SoldierAnim so the arms match the new gun.
		if(activeGun  && activeGun.activeSelf){
			activeGun.SetActive(false);
		}
		activeGun = go;
		if(!activeGun.activeSelf){
			activeGun.SetActive(true);
		}
		gun = activeGun.GetComponent<Gun>();
		anim.handPrimary = gun.handPrimary;
		anim.handSecondary = gun.handSecondary;
		anim.kickbackAmount = gun.kickbackAmount;
	}

	public void EquipDefault(){
		Equip(Globals.me.defaultGun);
	}


	public static bool switchGunOnPickup = true;
	// equip a new gun (or reload one and set as current optionally)
	public void Equip(GameObject gunPrefab){
		// Switches by default on pickup or when nothing is held, but not while zoomed through a
		// scope (cam.scope > 1), and not for a player who has weapon switching turned off in
		// options.
		bool switchGun = (switchGunOnPickup || !activeGun);
		if(gun && gun.scope && cam.scope>1f){
			switchGun = false;
		}
		if(soldier.isPlayer && !Options.wpnswitch && activeGun){
			switchGun = false;
		}

		Gun prefabGun = gunPrefab.GetComponent<Gun>();
		GameObject newGo;

		// reload gun if already got
		foreach(GameObject go in inventory){
			if(!go){ continue; }
			Gun checkGun = go.GetComponent<Gun>();
			// Duplicates are matched by title. An infinite prefab makes the owned gun infinite;
			// otherwise prefab clips plus one are added, e.g. owned 2 and prefab 3 give 6. An
			// owned infinite gun stays infinite.
			if(checkGun.title.Equals(prefabGun.title)){
				if(prefabGun.clips == -1){
					checkGun.clips = -1;
				} else if(checkGun.clips != -1){
					checkGun.clips += prefabGun.clips + 1;
				}

				if(switchGun && activeGun!=go){
					if(activeGun){
						activeGun.SetActive(false);
					}
					invCurrent = inventory.IndexOf(go);
					setActiveGun(go);

					switchPhase = 1f;
					gun.delay = switchDuration;

					soldier.CheckLaser();

					if(soldier.isPlayer){
						if(Soldier.localPlayerNum < 2){
							PlayerUI.RefreshOrder();
						} else {
							PlayerUI.mpRefreshOrder(soldier.playerInd);
						}
					}
				}
				return;
			}
		}

		// or instantiate
		newGo = Instantiate(gunPrefab);
		newGo.name = gunPrefab.name;
		newGo.transform.parent = transform;
	
		Gun newGun = newGo.GetComponent<Gun>();
		// Init runs now, with soldier already set, so ammo, the left-handed hold position and
		// audio sources are ready at once.
		newGun.enabled = true;
		newGun.soldier = soldier;
		newGun.Init();

		GunScope newScope = newGo.GetComponent<GunScope>();
		if(newScope){
			newScope.enabled = true;
		}

		if(activeGun && switchGun){
			activeGun.SetActive(false);
		}
		if(!switchGun){
			newGo.SetActive(false);
		}

		inventory.Add(newGo);
		// Sorting moves indexes, so invCurrent is looked up again with IndexOf in both branches
		// below.
		inventory.Sort(new Reorder());

		if(switchGun){
			invCurrent = inventory.IndexOf(newGo);
			setActiveGun(newGo);

			switchPhase = 1f;
			gun.delay = switchDuration;
		} else {
			invCurrent = inventory.IndexOf(activeGun);
		}

		soldier.CheckLaser();

		// With fewer than two local players only the main player gets a panel (index -1);
		// otherwise any soldier with playerInd >= 0 does.
		if(Soldier.localPlayerNum < 2){
			if(soldier==Soldier.mainPlayer){
				newGun.gunPanel = PlayerUI.CreateGunPanel(newGun, -1);
				PlayerUI.RefreshOrder();
			}
		} else {
			if(soldier.playerInd>=0){
				newGun.gunPanel = PlayerUI.CreateGunPanel(newGun, soldier.playerInd);
				PlayerUI.mpRefreshOrder(soldier.playerInd);
			}
		}
	}

	/// <summary>
	/// shift is an offset or, with relative false, an absolute index. Out-of-range values wrap:
	/// with 3 guns, current 2 and shift +1, 3 becomes 0. Does nothing while reloading.
	/// </summary>
	public void Change(int shift, bool relative=true){
		if(soldier.anim.reloadDelta > 0){
			return;
		}
		int newInv = invCurrent;
		if(relative){
			newInv += shift;
		} else {
			newInv = shift;
		}
		if(newInv >= inventory.Count){ newInv = 0; }
		if(newInv < 0){ newInv = inventory.Count-1; }

		if(newInv == invCurrent){ return; }

		if(gun && gun.scope){
			gun.scope.Unzoom();
		}
		if(activeGun){
			activeGun.SetActive(false);
		}

		invCurrent = newInv;
		setActiveGun(inventory[newInv]);
		activeGun.SetActive(true);

		switchPhase = 1f;

		soldier.CheckLaser();

		gun.delay = switchDuration;

		if(Soldier.localPlayerNum < 2){
			if(Soldier.mainPlayer==soldier){
				PlayerUI.RefreshOrder();
			}
		} else {
			if(soldier.playerInd>=0){
				PlayerUI.mpRefreshOrder(soldier.playerInd);
			}
		}
	}

	// remove the current gun, throwing it away or destroying it
	public void DeleteCurrent(bool throwAway){
		if(!activeGun){ return; }
		// The gun at index 0 is never removed here.
		if(invCurrent==0){ return; }
		if(gun && gun.scope){
			gun.scope.Unzoom();
		}

		if(Soldier.localPlayerNum < 2){
			if(soldier==Soldier.mainPlayer && gun.gunPanel){
				PlayerUI.DeletePanel(gun.gunPanel, -1);
			}
		} else {
			if(soldier.playerInd>=0 && gun.gunPanel){
				PlayerUI.DeletePanel(gun.gunPanel, soldier.playerInd);
			}
		}

		inventory.Remove(activeGun);
		if(throwAway){
			soldier.death.DiscardGun(soldier.death.centralExplosion, Vector3.zero);
			// Cleared so setActiveGun below does not hide the thrown gun.
			activeGun = null;	// it flies on, active
		} else {
			Destroy(activeGun);
		}

		// Clamps when the last gun was removed: with 3 guns, removing index 2 leaves 2, so the
		// index becomes 1.
		if(invCurrent >= inventory.Count){
			invCurrent = inventory.Count-1;
		}
		setActiveGun(inventory[invCurrent]);
		activeGun.SetActive(true);

		switchPhase = 1f;

		soldier.CheckLaser();

		gun.delay = switchDuration;

		if(Soldier.localPlayerNum < 2){
			if(Soldier.mainPlayer==soldier){
				PlayerUI.RefreshOrder();
			}
		} else {
			if(soldier.playerInd>=0){
				PlayerUI.mpRefreshOrder(soldier.playerInd);
			}
		}
	}

	/// <summary>
	/// Without activeToo, only hidden guns are destroyed; the held gun object stays in the scene
	/// but loses all references from here.
	/// </summary>
	public void DeleteAll(bool activeToo=false){
		if(gun && gun.scope){
			gun.scope.Unzoom();
		}

		if(Soldier.localPlayerNum < 2){
			if(soldier == Soldier.mainPlayer){
				PlayerUI.DeleteAllPanels();
			}
		} else {
			if(soldier.playerInd>=0){
				PlayerUI.mpDeleteAllPanels(soldier.playerInd);
			}
		}

		foreach(GameObject go in inventory){
			if(activeToo || !go.activeSelf){
				Destroy(go);
			}
		}
		inventory.Clear();
		activeGun = null;
		gun = null;
		invCurrent = -1;
	}

	public class Reorder : IComparer<GameObject>{
	    /// <summary>
	    /// Orders by panelSort, then by name when equal.
	    /// </summary>
	    public int Compare(GameObject x, GameObject y){
			int ret = x.GetComponent<Gun>().panelSort.CompareTo(y.GetComponent<Gun>().panelSort);
			if(ret == 0){
				return (x.name.CompareTo(y.name));
			} else {
				return ret;
			}
		}
	}
}
