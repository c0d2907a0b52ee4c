/*
 * In 2D mode, replaces Unity's 3D attenuation with a volume taken from the nearest local player
 * camera, measuring only x and y distance.
 */
using UnityEngine;

public class SoundControl : MonoBehaviour {
	AudioSource au;
	public bool deleteOnSilence = true;
	void Awake() {
		au = gameObject.GetComponent<AudioSource>();
	}
	void Update () {
		if (deleteOnSilence && !au.isPlaying) {
			Destroy(gameObject);
		}
	}
	public static void ListenAs2d (AudioSource src, float maxVol = 1f) {
		if (!Globals.is2D) {return;}

		src.spatialBlend = 0;
		
		Vector3 d = PlayerUI.me.mpCamera[0].transform.position - src.transform.position;
		d.z = 0;
		// Squared distances are compared, and only the winner is square-rooted.
		float bestDist = d.sqrMagnitude;
		for (int i = 1; i < Soldier.localPlayerNum; i++) {
			d = PlayerUI.me.mpCamera[i].transform.position - src.transform.position;
			d.z = 0;
			float curDist = d.sqrMagnitude;
			if (curDist < bestDist) {
				bestDist = curDist;
			}
		}
		bestDist = Mathf.Sqrt(bestDist);
		// With maxDistance 50, a camera 25 units away reads the rolloff curve at 0.5.
		src.volume = maxVol * src.GetCustomCurve(AudioSourceCurveType.CustomRolloff).Evaluate(bestDist / src.maxDistance);
	}
}
