/*
 * When selected in the editor, draws green lines to each waypoint index in dest.
 */
using UnityEngine;

public class TestWaypoint : MonoBehaviour {
	public int[] dest;
	void OnDrawGizmosSelected () {
		Gizmos.color = Color.green;
		for (int i = 0; i < dest.Length; i++) {
			Gizmos.DrawLine( transform.position, AIOutliner.waypoint[ dest[i] ] );
		}
	}
}
