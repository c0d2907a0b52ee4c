/*
 * Works beside Gun when its isRocketLauncher flag is set: Gun.Fire calls Fire here after its
 * raycasts. Update shows the loaded rocket model only while the gun can fire (delay over, ammo
 * left) or has no soldier. Fire spawns a copy of that rocket, unparents it, and passes it damage,
 * range and the owner.
 */
using UnityEngine;

public class GunRocketLauncher : MonoBehaviour{

	public ParticleSystem smokePrt;
	public int smokePrtEmit;

	public GameObject rocket;
	private Renderer rocketRndr;
	private Renderer myRndr;
	private Gun gun;	// delay handling is still up to gun

	public float damage;
	public float range;

	private bool showRocket = true;

	void Awake(){
		rocketRndr = rocket.GetComponent<Renderer>();
		myRndr = transform.GetComponent<Renderer>();
	}

	void Start(){
		gun = GetComponent<Gun>();
	}

	void Update(){
		if(Globals.paused){ return; }
		bool shouldShowRocket = ((gun.delay <= 0 && gun.ammo > 0) || (!gun.soldier)); // if we can in principle reload, that's not shown
		if(shouldShowRocket != showRocket){
			rocket.SetActive(shouldShowRocket);
			showRocket = shouldShowRocket;
		}
		if(showRocket && rocketRndr){
			// Gives the rocket the launcher's current material when it shows the gun's default or
			// transparent one.
			if(rocketRndr.sharedMaterial == gun.defMat || rocketRndr.sharedMaterial == gun.transparentMat){
				rocketRndr.sharedMaterial = myRndr.sharedMaterial;
			}
		}
	}

	public void Fire(){
		if(smokePrt){
			smokePrt.Emit(smokePrtEmit);
		}
		// Spawned at the parent position, matching the origin of Gun's raycasts.
		GameObject newRkt = Instantiate(rocket, transform.parent.position, rocket.transform.rotation );
		newRkt.transform.parent = null;
		Rocket scr = newRkt.GetComponent<Rocket>();
		scr.damage = damage;
		scr.range = range;
		scr.flying = true;
		scr.soldier = gun.soldier;
		if(!newRkt.activeSelf){ newRkt.SetActive(true); }
	}
}
