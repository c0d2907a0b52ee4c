using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// Pickup is an object that enables a soldier to recharge health or gain new property. The pickup manages itself, while Soldier only handles the effect of pickups.
/// Pickups are registered into a static list, whose searching is accelerated by AIController script using pickup info saved in the waypoints.
/// Note: before adding pickups to a preexisting design, make sure the Waypoints are rebuilt.
public class Pickup : MonoBehaviour {
	public const float oscFrq = 0.5f;
	public const float collectDist = 4;
	public const float spinSpeed = 60;
	public static List<Pickup> list = new List<Pickup>();
	public int action;
	// 1 health, 2 jetpack, 3 gun
	public float rechargeTime = 20;
	public GameObject fromPrefab;
	private float[] recharger = new float[Options.maxLocalPlayers];  // remaining recharge time for each player
	public Material matEnabled;
	public Material matDisabled;
	public Renderer rndr;
	public bool oscillate = true;		// seeesaw slightly; disable to save performance
	public bool spin = false;
	[HideInInspector]
	public bool isGhost = false;  // used by ghost pickups; noninteractive
	private Transform myobj;	// reference to the object of pickup
	private Vector3 defPos;
	public static Vector3 oscAmp = new Vector3(0, 0.5f, 0);
	[HideInInspector]
	public int waypoint = -1;  // which waypoint is nearest?
	public static float waypointNearDist = 20;
	[HideInInspector]
	public bool init = false;  // done instantiation?

	void Awake() 
	{
		if (fromPrefab && !init) {
			// keep a copy of the prefab as child
			GameObject child = Object.Instantiate(fromPrefab);
			child.transform.parent = this.transform;
			child.transform.localPosition = Vector3.zero;
			child.transform.SetAsFirstSibling();
		}
		init = true;
		myobj = this.transform.GetChild(0);
		if (myobj) {
			defPos = myobj.localPosition;
			if (!rndr) {
				rndr = myobj.GetComponent<Renderer>();
			}
		}
		else if (!rndr) {
			rndr = GetComponent<Renderer>();
		}
		if (!matEnabled) {
			matEnabled = rndr.sharedMaterial;
		}
		if (action == 3 && myobj) {
			myobj.localPosition = Vector3.zero;
			Gun gun = myobj.GetComponent<Gun>();
			matDisabled = gun.transparentMat;
			gun.enabled = false;
			GunScope scope = myobj.GetComponent<GunScope>();
			if (scope) {
				scope.enabled = false;
			}
		}
	}
	void Start()
	{
		if (isGhost) return;
		if (transform.parent == Clipboard.me.transform) {
			return;  // for firestarter
		}
		list.Add(this);
		RenewWaypoint();
	}
	void OnDestroy()
	{
		if (isGhost) return;
		list.Remove(this);
		if (AIOutliner.hasWaypoints) {
			for (int i = 0; i < AIOutliner.waypointPickups.Length; i ++) {
				AIOutliner.waypointPickups[i].RemoveAll(new System.Predicate<Pickup>(isMe));
			}
		}
	}
	void Update() 
	{
		if (Globals.paused) {
			return;
		}
		// positioning and animation
		if (oscillate && !MapEditor.editing) {
			myobj.localPosition = defPos + oscAmp * Mathf.Sin(3.14f * Time.time);
		}
		else {
			myobj.localPosition = defPos;
		}
		if (spin && !Globals.is2D) {
			myobj.localEulerAngles = Vector3.up * (spinSpeed * Time.time % 360);
		}
		if (isGhost) {
			return;
		}
		// pickup dist
		foreach(Soldier s in Soldier.list)
		{
			if (s.deadState) {
				continue;
			}
			if (s.delayedPickup.Contains(this)) {
				// already picked up, still recharging
				continue;
			}
			if ((s.transform.position - transform.position).sqrMagnitude > 16f) {
				// picked up only when near enough
				continue;
			}
			// ready to pickup
			Action(s);
			s.delayedPickup.Add(this);
			s.delayedPickupTime.Add(Time.time + rechargeTime);
			if (s.isPlayer) {
				recharger[s.playerInd] = rechargeTime;
				if (matDisabled && rndr) {
					rndr.sharedMaterial = matDisabled;  // interim invisible, but true false state is stored in recharger[i]
				}
			}
		}
		for (int i = 0; i < Options.maxLocalPlayers; i ++) {
			if (recharger[i] > 0) {
				recharger[i] -= Time.deltaTime;
				if (i == 0 && recharger[i] <= 0) {
					RechargeNow(0);
				}
			}
		}
	}
	public void RechargeNow(int pid = 0) 
	{
		if (isGhost) return;
		recharger [pid] = 0;
		if (matEnabled && rndr) {
			rndr.sharedMaterial = matEnabled;
		}
	}
	public void SetAsGhost() 
	{
		isGhost = true;
		if (matDisabled && rndr) {  // ghost has gray color; MapEditor.SpawnPickup
			rndr.sharedMaterial = matDisabled;
		}
	}
	public void RenewWaypoint() 
	{
		if (!AIOutliner.hasWaypoints || isGhost) {
			return;
		}
		for (int i = 0; i < AIOutliner.waypointPickups.Length; i ++) {
			AIOutliner.waypointPickups[i].RemoveAll(new System.Predicate<Pickup>(isMe));
		}
		waypoint = -1;
		float min = waypointNearDist * waypointNearDist;
		for (int i = 0; i < AIOutliner.waypoint.Count; i ++) {
			float v = (transform.position - AIOutliner.waypoint[i]).sqrMagnitude;
			if (v < waypointNearDist * waypointNearDist) {
				AIOutliner.waypointPickups[i].Add(this);
			}
			if (v < min && AIController.LOS(transform.position, AIOutliner.waypoint[i])) {
				min = v;
				waypoint = i;
			}
		}
	}
	bool isMe(Pickup p) {
		return p == this;
	}
	void Action(Soldier user) 
	{
		if (isGhost) {
			return;
		}
		if (action == 1) {
			// health
			user.health = 1;
			user.death.RegainHead(false);
			if (user.isPlayer) {
				AudioSource camAudio = user.mysc.cam.GetComponent<AudioSource>();
				camAudio.clip = Globals.me.healthSound;
				camAudio.Play();
			}
		}
		if (action == 2) {
			// jetpack
			user.EquipJetpack();
		}
		if (action == 3) {
			// new gun
			bool showsDisabledMat = rndr.sharedMaterial == matDisabled;
			if (showsDisabledMat) {
				rndr.sharedMaterial = matEnabled;
			}
			user.gunholder.Equip(myobj.gameObject);
			if (showsDisabledMat) {
				rndr.sharedMaterial = matDisabled;
			}
			user.au.Stop();
			user.au.clip = Globals.me.pickupSound;
			user.au.Play();
		}
	}
	public void CheckVisibility(int pid) 
	{
		if (recharger[pid] > 0) {
			rndr.sharedMaterial = matDisabled;
		}
		else {
			rndr.sharedMaterial = matEnabled;
		}
	}
	void OnDrawGizmosSelected()
	{
		Gizmos.color = new Color(0.25f, 1, 0.25f);
		if (waypoint >= 0) {
			Vector3 wayPos = AIOutliner.waypoint[waypoint];
			Gizmos.DrawCube(wayPos, Vector3.one * 4);
		}
	}
}
