/*
 * Shows one soldier's name and score in a PlayerList row, wrapping both in bold tags when the
 * soldier is a player, and slides the row toward ytarget at a fixed speed. Start fills the texts.
 * Update rewrites them only when the name or score differs from the cached value, and destroys the
 * row once its soldier is gone or has changed team.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerListEntry : MonoBehaviour {
	[HideInInspector]
	public PlayerList plist;
	[HideInInspector]
	public Soldier soldier;
	public int team;
	RectTransform rtr;
	Text nameText;
	Text scoreText;
	public const float moveSpeed = 600;
	[HideInInspector]
	public float ytarget = 0;
	public const string playerTagBefore = "<b>";
	public const string playerTagAfter = "</b>";
	string prevName;
	int prevScore;

	void Awake() {
		rtr = GetComponent<RectTransform>();
		// The row needs children named exactly name and score, each holding a Text component.
		nameText = transform.Find("name").GetComponent<Text>();
		scoreText = transform.Find("score").GetComponent<Text>();
	}

	// Use this for initialization
	void OnEnable () {
		// Snaps to the target on enable, so a re-shown row appears in place instead of sliding in.
		rtr.anchoredPosition = new Vector2(0, ytarget);
	}
	void Start() {
		if (!soldier.isPlayer) {
			nameText.text = soldier.username;
		}
		else {
			nameText.text = playerTagBefore + soldier.username + playerTagAfter;
		}
		if (!soldier.isPlayer) {
			scoreText.text = soldier.score.ToString();
		}
		else {
			scoreText.text = playerTagBefore + soldier.score.ToString() + playerTagAfter;
		}
		prevName = soldier.username;
		prevScore = soldier.score;
	}

	// Update is called once per frame
	void Update () {
		// Removing the key lets the next PlayerList.Refresh create a new row if this soldier
		// returns to the team.
		if (soldier == null || soldier.team != team) {
			plist.listed.Remove (soldier);	// shouldn't be needed, but still...
			Destroy (gameObject);
			return;
		}
		if (prevName != soldier.username) {
			if (!soldier.isPlayer) {
				nameText.text = soldier.username;
			} else {
				nameText.text = playerTagBefore + soldier.username + playerTagAfter;
			}
			prevName = soldier.username;
		}
		if (prevScore != soldier.score) {
			if (!soldier.isPlayer) {
				scoreText.text = soldier.score.ToString ();
			} else {
				scoreText.text = playerTagBefore + soldier.score.ToString () + playerTagAfter;
			}
			prevScore = soldier.score;
		}
		float y = rtr.anchoredPosition.y;
		if (y != ytarget) {
			// Moves at most 600 units per second. At 60 fps that is 10 per frame, so a row 30
			// units away arrives in 3 frames.
			y = Mathf.MoveTowards(y, ytarget, moveSpeed * Time.deltaTime);
			rtr.anchoredPosition = new Vector2 (0, y);
		}
	}
}
