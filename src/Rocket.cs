/*
 * Moves a fired rocket in FixedUpdate with a sphere cast against the Block and Hitmask layers. It
 * explodes through Globals.Explosion on a hit or when its lifetime ends. Explode hides the mesh
 * and stops the smoke, and the object is destroyed one second later.
 */
using UnityEngine;

public class Rocket : MonoBehaviour {

	public const int hitmaskLayer = Globals.hitmaskLayer;

	public bool flying;
	private bool blown;
	public float speed;
	public float radius;
	public ParticleSystem smoke;
	private ParticleSystem.EmissionModule smokeEm;

	[HideInInspector]
	public float damage;
	[HideInInspector]
	public float range;

	private int layermask;
	
	[HideInInspector]
	public Soldier soldier;

	public float lifetime = 5f;

	private float blownTimer = 1;

	void Awake() {
		layermask = LayerMask.GetMask("Block", "Hitmask");
		smokeEm = smoke.emission;
	}

	void Start() {
		if (flying && smoke) {
			smokeEm.enabled = true;
		}
	}

	void FixedUpdate() {
		if (Globals.paused) {
			return;
		}

		if (blown) {
			blownTimer -= Time.deltaTime;
			if (blownTimer <= 0) {
				Destroy(gameObject);
			}
			return;
		}

		if (!flying) {
			return;
		}

		// If the shooter no longer exists, or the map editor is open, the rocket is removed
		// without exploding.
		if (!soldier) {
			Destroy(gameObject);
			return;
		}

		if (MapEditor.editing) {
			Destroy(gameObject);
			return;
		}

		lifetime -= Time.deltaTime;
		if (lifetime <= 0) {
			Explode();
			return;
		}

		// Before each cast, every soldier's body capsule is set so that dead or invincible
		// soldiers, teammates sharing a nonzero team, and the shooter are not hit. Team 0 never
		// counts as a shared team.
		foreach (Soldier sold in Soldier.list) {
			CapsuleCollider cc = sold.body.GetComponent<CapsuleCollider>();
			if (sold.deadState || sold.death.invincible > 0) {
				cc.enabled = false;
			}
			else if (sold.team != 0 && sold.team == soldier.team) {
				cc.enabled = false;
			}
			else {
				cc.enabled = true;
			}
		}
		soldier.body.GetComponent<CapsuleCollider>().enabled = false;

		RaycastHit rh;
		float speedfc = speed * Time.deltaTime;
		// The sweep starts one radius behind the rocket and runs for step + 2 × radius. For
		// example, speed 40, step time 0.02 and radius 0.2 give a start 0.2 back and a length of
		// 1.2. On a hit, the rocket is placed at the hit point before it explodes.
		if (Physics.SphereCast(transform.position - radius * transform.forward,
			radius, transform.forward,
			out rh, speedfc + radius * 2f, layermask)) {
			transform.position = rh.point;
			Explode();
		}
		else {
			transform.position += transform.forward * speedfc;
		}
	}

	public void Explode() {
		Globals.Explosion(transform.position,
			damage, range, soldier, Soldier.hitType.EXPLOSION);
		GetComponent<MeshRenderer>().enabled = false;
		flying = false;
		blown = true;
		if (smoke) {
			smokeEm.enabled = false;
		}
	}
}
