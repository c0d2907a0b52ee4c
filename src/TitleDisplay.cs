/*
 * Loads an embedded map, hides the editor UI the next frame, spawns bots once spawn points exist,
 * then orbits the main camera around focusPoint. Bots stay in dead until alive again, when they
 * lose their shield and get a random gun.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine.UI;

public class TitleDisplay : MonoBehaviour {
	public TextAsset loadOnStart;
	public int maxSoldiers = 8;
	public Vector3 focusPoint;
	public float distFromCenter = 100;
	Vector3 baseVec = new Vector3(0, 0.75f, -1);
	public float oscAmp = 30, oscFrq = 0.05f;
	public float ampOscAmp = 10, ampOscFrq = 0.01f;
	float baseTime;
	Transform camtr;
	bool canStart;
	bool canSpawn;
	List<Soldier> dead = new List<Soldier>();
	public GameObject[] guns;
	
	// Use this for initialization
	void Start () {
		Globals.mode = -1;
		camtr = Camera.main.transform;
		// Without a map asset no flags are set, so Update goes straight to the camera orbit.
		if (!loadOnStart) { return; }
		MapSaveLoad.LoadMapStream(new MemoryStream(loadOnStart.bytes), false);
		baseTime = Time.time;
		loadOnStart = null;
		canStart = true;
	}
	
	// Update is called once per frame
	void Update () {
		if (canStart) {
			MapEditor.me.mainCanvas.SetActive(false);
			canSpawn = true;
			canStart = false;
		} else if (canSpawn && SpawnPoint.list.Count > 0) {
			// Half the spawn points rounded up, capped at maxSoldiers: 5 points give 3 bots.
			int c = Mathf.Min( Mathf.CeilToInt( SpawnPoint.list.Count*0.5f ) , maxSoldiers );
			for (int i = 0; i < c; i++) {
				GameObject go = Instantiate(Globals.me.defaultSoldier);
				Soldier s = go.GetComponent<Soldier>();
				s.isPlayer = false;
				s.team = 0;
				dead.Add(s);
				s.death.beginAsGhost = false;
			}
			
			Globals.curGameMode = 0;
			canSpawn = false;
			baseTime = Time.time;
		} else {
			// 6.28 approximates two pi, so with defaults the camera swings up to 30 degrees of yaw
			// each way on a 20-second cycle.
			Vector3 pos = Quaternion.Euler(0, oscAmp*Mathf.Sin(6.28f*oscFrq*(Time.time-baseTime)), 0) * baseVec;
			float dist = distFromCenter -ampOscAmp*Mathf.Sin(6.28f*ampOscFrq*(Time.time-baseTime));
			// baseVec has length 1.25, so the camera sits 1.25 times dist from the focus: with
			// defaults dist spans 90 to 110, giving 112.5 to 137.5 units.
			camtr.position = focusPoint + pos*dist;
			camtr.LookAt(focusPoint);

			foreach (Soldier s in Soldier.list) {
				if (s.deadState) {
					if (!dead.Contains(s)) { dead.Add(s); }
				} else if (dead.Contains(s)) {
					s.death.shield.SetActive(false);
					s.death.invincible = 0;
					if (guns.Length > 0) {
						int g = UnityEngine.Random.Range(0, guns.Length);
						s.gunholder.Equip( guns[g] );
					}
					dead.Remove(s);
				}
			}
		}
	}
}
