/*
 * Keeps a UI list of one team's soldiers. Each frame it adds an entry for every unlisted soldier
 * whose team matches, sets each entry's target y by descending score, and resizes its rect to fit.
 * Entries slide themselves toward that target and remove themselves from listed when their soldier
 * leaves.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PlayerList : MonoBehaviour {
	public const float doubleClickInterval = 0.4f;
	public GameObject listItemPrefab;
	public float listItemHeight = 30;
	[HideInInspector]
	public Dictionary<Soldier, PlayerListEntry> listed = new Dictionary<Soldier, PlayerListEntry>();
	float defHeight;
	RectTransform recttr;
	RectTransform rectparent;
	public int team;

	// Use this for initialization
	void Start () {
		recttr = GetComponent<RectTransform>();
		defHeight = recttr.sizeDelta.y;
		rectparent = transform.parent.GetComponent<RectTransform>();
		Refresh();
	}
	void OnEnable() {
		// defHeight is still zero before Start has run, so this skips the refresh while recttr and
		// rectparent are not yet cached.
		if (defHeight != 0) Refresh();
	}

	// Update is called once per frame
	void Update () {
		Refresh();
	}

	public void Refresh(bool fullRebuild=false) {		// fullRebuild: destroy and recreate all items
		if (fullRebuild) {
			foreach (Transform t in transform) Destroy(t.gameObject);
			listed.Clear();
		}
		foreach (Soldier s in Soldier.list) {
			if (s.team == team && !listed.ContainsKey(s)) {
				GameObject newItem = Instantiate(listItemPrefab, transform.position, Quaternion.identity);
				newItem.transform.SetParent(transform, false);
				// The starting slot comes from the count before adding: with two listed and a
				// height of 30, the new item starts at y -60, and the sort below then assigns its
				// real target.
				newItem.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -listItemHeight * listed.Count);
				PlayerListEntry ple = newItem.GetComponent<PlayerListEntry>();
				ple.soldier = s; ple.team = team; ple.plist = this;
				listed.Add(s, ple);
			}
		}
		float plistYpos = 0;
		// Highest score gets y 0, the next gets -listItemHeight, and so on down.
		foreach (KeyValuePair<Soldier, PlayerListEntry> it in listed.OrderByDescending(key => key.Key.score)) {
			it.Value.ytarget = plistYpos;
			plistYpos -= listItemHeight;
		}
		// The content is never shorter than defHeight, less the parent's height. For example, 10
		// entries of 30 with defHeight 200 and a parent of 250 give 300 - 250 = 50.
		recttr.sizeDelta = new Vector2(recttr.sizeDelta.x, Mathf.Max(listItemHeight * listed.Count, defHeight) - rectparent.rect.height);
	}
}
