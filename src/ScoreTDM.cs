/*
 * Shows the two team scores. It switches to the free-for-all board when that mode is active, and
 * swaps the team background colours for gray ones in colorblind mode. The static `me` lets
 * UpdateColorMode reach the instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreTDM : MonoBehaviour {

	public static ScoreTDM me;

	public GameObject otherBoard;

	private Text[] scoreT = new Text[2];
	/// <summary>
	/// The -1 seeds force both score texts to be written on the first unpaused frame.
	/// </summary>
	private int[] prevScore = new int[2] { -1, -1 };
	private Image[] teamBg = new Image[2];
	private Color[] normalColor = new Color[2];
	public Color[] grayColor = new Color[2];

	void Awake() {
		me = this;
		Transform team0 = transform.Find ("blue");
		Transform team1 = transform.Find ("red");
		teamBg [0] = team0.GetComponent <Image> ();
		teamBg [1] = team1.GetComponent <Image> ();
		scoreT [0] = team0.GetComponentInChildren<Text> ();
		scoreT [1] = team1.GetComponentInChildren<Text> ();
		for (int i = 0; i < 2; i++) {
			// The authored colour is kept so that UpdateColorMode can restore it when colorblind
			// mode is turned off.
			normalColor [i] = teamBg [i].color;
			if (Options.colorblind) {
				teamBg [i].color = grayColor [i];
			}
		}
	}

	public static void UpdateColorMode() {
		if (!me) {
			return;
		}
		for (int i = 0; i < 2; i++) {
			if (Options.colorblind) {
				me.teamBg[i].color = me.grayColor[i];
			}
			else {
				me.teamBg[i].color = me.normalColor[i];
			}
		}
	}

	void Update() {
		if (Globals.curGameMode == (int)Batcher.GameMode.FFA) {
			otherBoard.SetActive(true);
			gameObject.SetActive(false);
		}
		if (Globals.paused) {
			return;
		}
		for (int i = 0; i < 2; i++) {
			if (Globals.teamScore[i] != prevScore[i]) {
				prevScore[i] = Globals.teamScore[i];
				scoreT[i].text = Globals.teamScore[i].ToString();
			}
		}
	}
}
