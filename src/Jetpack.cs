/*
 * Gives a soldier upward lift through Propell, burning fuel for each physics step of thrust. When
 * fuel runs out or Dump is called, it detaches and gains a Rigidbody with the soldier's velocity
 * and a random spin. It also clears the soldier's reference to it. Once dumped it falls under
 * extra gravity and is destroyed when its lifetime ends, in the editor, or with an explosion on a
 * hard impact or below the death height.
 */
using UnityEngine;

public class Jetpack : MonoBehaviour {

	public float liftForce = 5;
	public float maxSpeedNormal = 60f;
	public float maxSpeedIdle = 80f;
	public float extraGrav = 80f;
	public float lifetime = 10f;
	private ParticleSystem prt;
	private int layermask;
	[HideInInspector]
	public float fuel;
	public const float fuelMax = 7f;
	public const float explodeMinForce = 40f;
	public const float explodeDamage = 2f;
	public const float explodeRange = 25f;
	private bool dumped;
	private Rigidbody rb;
	public Vector3 dumpMaxSpin;
	[HideInInspector]
	public Soldier soldier;

	void Awake(){
		prt = transform.GetChild(0).GetComponent<ParticleSystem>();
		layermask = (1<<Globals.blockLayer);
		fuel = fuelMax;
	}
	
	void FixedUpdate(){
		if(Globals.paused) return;
		if(dumped){
			if(MapEditor.editing){
				Destroy(gameObject);
				return;
			}
			rb.AddForce(Physics.gravity * extraGrav * Time.fixedDeltaTime, ForceMode.Acceleration);
			lifetime -= Time.deltaTime;
			if(lifetime<=0){
				Destroy(gameObject);
			}
		}
		if(dumped){
			if(transform.position.y < MapEditor.yDeath){
				Globals.Explosion(transform.position, explodeDamage, explodeRange, soldier, Soldier.hitType.JETPACK);
				Destroy(gameObject);
			}
		}
	}
	
	public Vector3 Propell(bool propell, CharacterController con){
		if(dumped || fuel<=0) return Vector3.zero;
		var emis = prt.emission;
		emis.enabled = propell;
		if(propell){
			// Lerp clamps its factor, so with the defaults lift is the full liftForce at an upward
			// speed of 60 or less, half of it at 70, and zero from 80 up, which skips thrust.
			var lift = Mathf.Lerp(liftForce, 0, (con.velocity.y - maxSpeedNormal) / (maxSpeedIdle-maxSpeedNormal));
			if(lift > 0){
				var ray = new Ray(con.transform.position + con.center, Vector3.up);
				// A block within half the controller height above stops thrust and costs no fuel.
				if(Physics.SphereCast(ray, con.radius, con.height*0.5f, layermask)){
					return Vector3.zero;
				}
				fuel -= Time.fixedDeltaTime;
				if(fuel <= 0){
					Dump();
				}
				return Vector3.up * lift;
			}
		}
		return Vector3.zero;
	}
	
	public void Dump(){
		if(dumped) return;
		dumped = true;
		var emis = prt.emission;
		emis.enabled = false;
		transform.parent = null;
		rb = gameObject.AddComponent<Rigidbody>();
		// Each spin axis gets a random fraction of dumpMaxSpin with a random sign.
		var dspin = dumpMaxSpin;
		dspin.x *= Random.value;
		dspin.y *= Random.value;
		dspin.z *= Random.value;
		if(Random.value>0.5f) dspin.x = -dspin.x;
		if(Random.value>0.5f) dspin.y = -dspin.y;
		if(Random.value>0.5f) dspin.z = -dspin.z;
		if(soldier){
			var scon = soldier.GetComponent<CharacterController>();
			if(scon){
				rb.velocity = scon.velocity;
			}
		}
		rb.AddRelativeTorque(dspin, ForceMode.VelocityChange);
		if(soldier) {
			soldier.con.jetpack = null;
		}
	}
	
	public void OnCollisionEnter(Collision col){
		if(col.relativeVelocity.magnitude < explodeMinForce) return;
		Globals.Explosion(transform.position, explodeDamage, explodeRange, soldier, Soldier.hitType.JETPACK);
		Destroy(gameObject);
	}

}
