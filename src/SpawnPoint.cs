/*
 * Registers real spawn points in a global list and a per-team list, skipping clipboard copies and
 * ghost map objects; the marker mesh shows only while map editing.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnPoint : MonoBehaviour {
	public int team;
	public static List<SpawnPoint> list = new List<SpawnPoint>();
	/// <summary>
	/// Indexed by team, so team must be 0, 1 or 2.
	/// </summary>
	public static List<SpawnPoint>[] group = {
		new List<SpawnPoint>(),
		new List<SpawnPoint>(),
		new List<SpawnPoint>(),
	};
	void Start() {
		Visibility();
		if (transform.parent == Clipboard.me.transform) { return; }
		MapObject mo = GetComponent<MapObject>();
		if (mo && mo.isGhost) { return; } // ignore ghosts

		list.Add(this);
		group[team].Add(this);
	}
	void OnDestroy() {
		list.Remove(this);
		group[team].Remove(this);
	}
	public void Visibility () {
		GetComponent<MeshRenderer>().enabled = MapEditor.editing;
	}
}
