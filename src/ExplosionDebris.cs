/*
 * Flings a debris emitter in a random direction on its forward side, pulls it with gravity under a
 * speed cap, and freezes it once lifetime runs out. At that point emission stops, and the object
 * is destroyed after linger more seconds.
 */
using UnityEngine;

public class ExplosionDebris : MonoBehaviour {
	public float startSpeedMin;
	public float startSpeedMax;
	Vector3 speed;
	public float speedMax;
	public float lifetime;
	public Vector3 gravity;
	public float linger;

	// Use this for initialization
	void Start () {
		speed = Random.insideUnitSphere * Random.Range(startSpeedMin, startSpeedMax);
		// Flipping z keeps the launch in the local forward half before it is turned into world
		// space.
		if (speed.z < 0) speed.z = -speed.z;
		speed = transform.TransformDirection(speed);
	}
	
	// Update is called once per frame
	void FixedUpdate () {
		if (Globals.paused || lifetime < 0) return;
		transform.position += speed * Time.deltaTime;
		speed += gravity * Time.deltaTime;
		float mag = speed.magnitude;
		if (mag > speedMax) speed *= speedMax / mag;
	}

	void Update() {
		if (Globals.paused) return;
		if (lifetime >= 0) {
			lifetime -= Time.deltaTime;
			if (lifetime < 0) {
				ParticleSystem.EmissionModule emission = gameObject.GetComponent<ParticleSystem>().emission;
				emission.enabled = false;
			}
		} else {
			linger -= Time.deltaTime;
			if (linger < 0) Destroy(gameObject);
		}
	}
}
