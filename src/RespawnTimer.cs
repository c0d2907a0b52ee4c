/*
 * Shows the respawn countdown for the main player or one split-screen slot. After the countdown, a
 * respawn prompt lingers for three seconds and fades out during its last second; slots get the
 * "Fire" wording.
 */
using UnityEngine;
using UnityEngine.UI;

public class RespawnTimer : MonoBehaviour {

	public const float lingerReady = 3;
	public static string ready = "<size=30>Click to respawn</size>";
	public static string ready2 = "<size=30>Fire to respawn</size>";
	public float showBelow = 3;
	public int playerInd = -1;

	private Text text;
	private float linger;
	private Color textCol;

	void Awake() {
		text = GetComponent<Text>();
		text.enabled = false;
		textCol = text.color;
	}

	void Update() {
		Soldier sold = Soldier.mainPlayer;
		if (playerInd != -1) {
			sold = Soldier.localPlayer[playerInd];
		}

		// The countdown shows only while the respawn time is between 0 and showBelow. The number
		// is rounded up, so 2.3 shows "3".
		bool showCountdown = sold && sold.deadState && sold.death.respawn > 0 &&
			sold.death.respawn < showBelow;
		text.enabled = showCountdown || (linger > 0);
		if (showCountdown) {
			text.text = Mathf.CeilToInt(sold.death.respawn).ToString();
			text.color = textCol;
			// Each countdown frame resets the linger time, so the prompt starts its three seconds
			// when the count ends.
			linger = lingerReady;
		}
		else if (linger > 0) {
			if (playerInd == -1) {
				text.text = ready;
			}
			else {
				text.text = ready2;
			}
			// In the last second, the alpha is scaled by the time left. For example, 0.5 s left
			// gives half the authored alpha.
			if (linger < 1) {
				Color c = textCol;
				c.a *= linger;
				text.color = c;
			}
			linger -= Time.deltaTime;
		}
	}
}
