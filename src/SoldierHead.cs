/*
 * Keeps every head in a static registry and, once a head has no owner, destroys it with a blood
 * effect when the map editor opens, when it falls below the death height, or after lying loose for
 * lifetimeMax seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoldierHead : MonoBehaviour {
	public const float lifetimeMax = 30;
	public Soldier owner;
	float lived;
	public bool inPlace = true;
	public static List<SoldierHead> list = new List<SoldierHead>();
	void Start() {
		list.Add(this);
	}
	void OnDestroy() {
		list.Remove(this);
	}
	void Update () {
		// A head still attached to a soldier never ages or expires.
		if (Globals.paused || owner) {return;}
		if (MapEditor.editing) {
			Destroy(gameObject); return;
		}
		
		if (transform.position.y < MapEditor.yDeath) {
			Globals.Blood(transform.position, 0.5f);
			Destroy(gameObject);
			return;
		}
		if (!inPlace) {
			lived += Time.deltaTime;
			if (lived > lifetimeMax) {
				Globals.Blood(transform.position, 0.5f);
				Destroy(gameObject);
				return;
			}
		} else {
			// Putting a head back in place restarts its clock from zero.
			lived = 0;
		}
	}
	/// <summary>
	/// Spawns a loose copy at this head's pose and velocity, tinted for the owner's team; does
	/// nothing without a Rigidbody here.
	/// </summary>
	public void Duplicate() {
		Rigidbody rigid = gameObject.GetComponent<Rigidbody>();
		if (!rigid) {return;}
		
		GameObject newHead = Instantiate(Globals.me.defaultHead, transform.position, transform.rotation, transform.parent);
		newHead.GetComponent<SoldierHead>().inPlace = false;
		newHead.GetComponent<Collider>().enabled = true;
		
		var newRigid = newHead.gameObject.GetComponent<Rigidbody>();
		if (!newRigid) { newRigid = newHead.gameObject.AddComponent<Rigidbody>(); }
		newRigid.velocity = rigid.velocity;
		SoldierAnim.ApplyColor(newHead.transform.Find("Sphere").GetComponent<MeshFilter>(), owner.team, true);
	}
}
