/*
 * Draws a laser beam from a soldier's goggles to the first surface it hits, with a dot at the hit
 * point. Each Update, Refresh casts a ray and stretches the beam to the hit distance. It then
 * turns the flat beam toward the main camera and tiles its texture by length. Enabled instances
 * register in a static list.
 */
using UnityEngine;
using System.Collections.Generic;

public class Laserline2 : MonoBehaviour {

	private Vector3 initScale;
	private Transform line;
	public GameObject point;
	public float laserStart = 0.2f; // to allow line expand from the center of the laser goggles
	private Vector2[] uv = new Vector2[4];
	private Soldier soldier;

	public Camera exclusiveCamera; // laser must only show thru this camera
	public Camera exclusiveDecalCamera; // only laser decals must show through here
	private MeshRenderer[] mr = new MeshRenderer[2]; // 2 meshs for line and hit point

	public static List<Laserline2> list = new List<Laserline2>();

	void Awake(){
		line = transform.GetChild(0);
		mr[0] = line.GetComponent<MeshRenderer>();
		mr[1] = point.GetComponent<MeshRenderer>();
		initScale = transform.localScale;
		uv = line.GetComponent<MeshFilter>().mesh.uv;
		uv[0].x = -laserStart;
		uv[3].x = -laserStart;
		// Assumes the Soldier sits exactly four parents up.
		soldier = transform.parent.parent.parent.parent.GetComponent<Soldier>();
	}

	void OnEnable(){
		list.Add(this);
	}

	void OnDisable(){
		list.Remove(this);
	}

	void Update(){
		if(Globals.paused) return;
		Refresh();
	}

	public void Refresh(){
		// Hides dead soldiers, the owner and allies with a nonzero team from the raycast, while
		// team 0 stays hittable by everyone. The colliders keep these states after the method
		// returns.
		foreach(var a in Soldier.list){
			if(a.deadState){
				a.bodyCol.enabled = false;
			}else{
				a.bodyCol.enabled = a.team==0 || a.team!=soldier.team;
			}
		}
		soldier.bodyCol.enabled = false;

		var ps = initScale;
		RaycastHit hit;
		if(Physics.Raycast(transform.position, transform.forward, out hit, initScale.z, Globals.layermask)){
			ps.z = hit.distance;
			point.SetActive(hit.distance>1);
			point.transform.position = transform.position + transform.forward * ps.z;
		}else{
			point.SetActive(false);
		}
		transform.localScale = ps;
		var dif = Globals.me.mainCamTr.position - transform.position;
		dif = transform.InverseTransformDirection(dif);
		// Dropping the forward component rolls the beam about its own axis to face the camera.
		dif.z = 0;
		line.LookAt(line.position + transform.TransformDirection(dif), transform.forward);
		// One texture repeat per 10 units, so a 25-unit beam sets u to 2.5.
		uv[1].x = ps.z * 0.1f;
		uv[2].x = ps.z * 0.1f;
		line.GetComponent<MeshFilter>().mesh.uv = uv;
	}

	public void CheckVisibility(Camera cam){
		if(exclusiveCamera){
			mr[0].enabled = cam == exclusiveCamera;
			mr[1].enabled = cam == exclusiveDecalCamera;
		}
	}

}
