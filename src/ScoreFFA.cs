/*
 * Shows a player's score and a rank such as "2nd / 5". It hands over to the team board when the
 * mode is Teams. The score text changes only when the score changes, and the rank is worked out
 * again on enable and every refreshInterval seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class ScoreFFA : MonoBehaviour {

	public int playerInd = -1;

	public GameObject otherBoard;

	private Text scoreT;
	public string rankSep = " / ";
	private Text rankT;
	private int prevScore = -1;

	public float refreshInterval = 0.4f;
	private float timer;

	void Awake() {
		scoreT = transform.Find("score").GetComponent<Text>();
		rankT = transform.Find("rank").GetComponent<Text>();
	}

	void OnEnable() {
		Refresh();
	}

	void Update() {
		if (Globals.curGameMode == (int)Batcher.GameMode.Teams) {
			otherBoard.SetActive(true);
			gameObject.SetActive(false);
		}

		Soldier main = Soldier.mainPlayer;
		if (playerInd != -1) {
			main = Soldier.localPlayer[playerInd];
		}

		if (!main || Globals.paused) {
			return;
		}

		if (main.score != prevScore) {
			prevScore = main.score;
			scoreT.text = main.score.ToString();
		}

		timer -= Time.deltaTime;
		if (timer < 0) {
			timer = refreshInterval;
			Refresh();
		}
	}

	public void Refresh() {

		Soldier main = Soldier.mainPlayer;
		if (playerInd != -1) {
			main = Soldier.localPlayer[playerInd];
		}

		int rank = 1;
		// The rank is 1 plus the number of soldiers ahead of this one by descending score.
		// OrderByDescending is stable, so ties keep Soldier.list order. If the player is not in
		// the list, the rank is the count plus 1.
		foreach (Soldier sold in Soldier.list.OrderByDescending(key => key.score)) {
			if (sold == main) {
				break;
			}
			rank++;
		}
		string rankEnding = "th";
		int lastDigit = rank % 10;
		int lastTwoDigits = rank % 100;
		// Ranks ending in 11, 12 or 13 keep "th". For example, 22 becomes "22nd" and 112 becomes
		// "112th".
		if (lastTwoDigits < 11 || lastTwoDigits > 13) {
			switch (lastDigit) {
			case 1:
				rankEnding = "st";
				break;
			case 2:
				rankEnding = "nd";
				break;
			case 3:
				rankEnding = "rd";
				break;
			}
		}
		rankT.text = rank + rankEnding + rankSep + Soldier.list.Count;
	}
}
