/*
 * Tracks which of the four map-editor tools is active and, for the object tool, which entry of
 * availableObjects is placed. Static helpers reach the instance through me. Awake caches each
 * button's "selected" child and reapplies the static mode. Update maps the number keys and bracket
 * keys onto SetMode and SetObject. Cleanup separately tidies Block.list by deleting empty or
 * enclosed blocks and merging flush neighbours, logging each change through EditHistory.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class EditMode : MonoBehaviour {
	public static EditMode me;

	/// <summary>
	/// Static, so the last tool survives into a new instance; 3 is the object tool, the only one
	/// that shows the chosen panel.
	/// </summary>
	public static int mode;
	public Transform[] modeButton;
	private GameObject[] modeSelectedIndicator;
	public static bool simpleMode = true;

	public GameObject objectPrefab;
	public List<GameObject> availableObjects = new List<GameObject>();
	private int objectInd = -1;
	public GameObject chosen;
	Text chosenText;

	// Use this for initialization
	void Awake () {
		me = this;
		modeSelectedIndicator = new GameObject[modeButton.Length];
		for (int j=0; j<modeButton.Length; j++) {
			modeSelectedIndicator [j] = modeButton [j].Find ("selected").gameObject;
		}
		chosenText = chosen.transform.GetChild(0).GetComponent<Text>();
		SetMode (mode);
	}

	public void SetMode(int new_mode) {
		mode = new_mode;
		for (int j=0; j<modeButton.Length; j++) {
			modeSelectedIndicator [j].SetActive (new_mode == j);
		}
		chosen.SetActive(new_mode == 3);
		chosenText.text = objectPrefab.name;
	}

	public void SetObject(GameObject obj) {
		// SetMode shows the old prefab's name, so the label is rewritten after objectPrefab
		// changes; an obj not in the list leaves objectInd unchanged.
		SetMode(3);
		objectPrefab = obj;
		chosenText.text = objectPrefab.name;
		for (int j=0;j<availableObjects.Count;j++) {
			if (availableObjects[j] == obj) {
				objectInd = j;
				break;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Shortcuts are ignored outside editing, during AI testing, or while the pause menu or a
		// dialog is open.
		if (!MapEditor.editing || AIOutliner.me.testing || Globals.AreDialogsOpen()) return;
		if (Input.GetKeyDown("1")) SetMode(0);
		if (Input.GetKeyDown("2")) SetMode(1);
		if (Input.GetKeyDown("3")) SetMode(2);
		if (Input.GetKeyDown("4")) SetMode(3);
		if (mode==3) {
			int ind=objectInd;
			if (Input.GetKeyDown(KeyCode.LeftBracket)) ind--; //[
			else if (Input.GetKeyDown(KeyCode.RightBracket)) ind++; //]
			// Wraps at both ends: from index 0, [ gives -1 and picks the last entry; from the
			// initial -1, ] picks entry 0.
			if (ind != objectInd) {
				if (ind >= availableObjects.Count) ind = 0;
				if (ind < 0) ind = availableObjects.Count-1;
				SetObject(availableObjects[ind]);
			}
		}
	}

	/// <summary>
	/// Returns the first entry with that name, else -1; needs Awake to have set me.
	/// </summary>
	public static int getObjectInd(string name) {
		for (int j=0;j<me.availableObjects.Count;j++) {
			if (me.availableObjects[j].name.Equals(name)) return j;
		}
		return -1;
	}

	public static void Cleanup() {
		bool done = false;
		Vector3 p1, p2, p1b, p2b;
		Transform t1, t2;
		int iterations = 0;
		// Repeats passes until one makes no change, up to 200. Each deletion or merge alters
		// Block.list inside foreach, so both loops break and the next pass enumerates the list
		// afresh.
		while (!done) {
			done = true;
			iterations ++;
			if (iterations > 200) {
				MapEditor.me.setMessage("<size=25>Operation took too many iterations, aborted.</size>");
				return;
			}
			foreach (Block a in Block.list) {
				t1 = a.transform;
				p1 = t1.position - t1.localScale * 0.5f;
				p2 = t1.position + t1.localScale * 0.5f;
				if (t1.localScale.x <= 0 || t1.localScale.y <= 0 || t1.localScale.z <= 0) {
					EditHistory.StepAddAction(EditHistory.EditAction.ActionType.DelCube, p1, p2);
					Destroy(t1.gameObject);
					Block.list.Remove(a);
					done = false;
					break;
				}
				foreach (Block b in Block.list) {
					if (b == a) continue;
					t2 = b.transform;
					p1b = t2.position - t2.localScale * 0.5f;
					p2b = t2.position + t2.localScale * 0.5f;
					// a lies wholly inside b, faces included, so of two identical blocks a is the
					// one dropped.
					if (p1.x >= p1b.x && p2.x <= p2b.x && p1.y >= p1b.y && p2.y <= p2b.y && p1.z >= p1b.z && p2.z <= p2b.z) {
						EditHistory.StepAddAction(EditHistory.EditAction.ActionType.DelCube, p1, p2);
						Destroy(t1.gameObject);
						Block.list.Remove(a);
						done = false;
						break;
					}
					//Set up for merge comparison
					int x=0, y=0, z=0;
					// An axis count reaches 2 only when both the min and max faces match after
					// rounding, meaning both blocks span the same extent there. A merge needs that
					// on two axes, with centres on the third no farther apart than half the summed
					// sizes, so the blocks touch or overlap.
					if (Mathf.RoundToInt(p1.x) == Mathf.RoundToInt(p1b.x)) x ++;
					if (Mathf.RoundToInt(p1.y) == Mathf.RoundToInt(p1b.y)) y ++;
					if (Mathf.RoundToInt(p1.z) == Mathf.RoundToInt(p1b.z)) z ++;
					if (Mathf.RoundToInt(p2.x) == Mathf.RoundToInt(p2b.x)) x ++;
					if (Mathf.RoundToInt(p2.y) == Mathf.RoundToInt(p2b.y)) y ++;
					if (Mathf.RoundToInt(p2.z) == Mathf.RoundToInt(p2b.z)) z ++;
					//Check merge comparison
					if (x>1 && y>1 && Mathf.Abs(t1.position.z - t2.position.z) <= 0.5f * (t1.localScale.z + t2.localScale.z)) {
						// Example: both span x 0..2 and y 0..1, a covers z 0..1 and b covers z
						// 1..3; the centres differ by 1.5, equal to 0.5*(1+2), so a grows to z
						// 0..3 and b is deleted, logged as choose, modify, delete.
						Vector3 o1 = Vector3.Min(p1, p1b);
						Vector3 o2 = Vector3.Max(p2, p2b);
						EditHistory.StepAddAction(EditHistory.EditAction.ActionType.ChooseCube, p1, p2);
						EditHistory.StepAddAction(EditHistory.EditAction.ActionType.ModCube, o1, o2);
						t1.position = (o1 + o2) * 0.5f;
						a.resize(o2 - o1);
						EditHistory.StepAddAction(EditHistory.EditAction.ActionType.DelCube, p1b, p2b);
						Destroy(t2.gameObject);
						Block.list.Remove(b);
						done = false;
						break;
					}
					// Same merge, joining along x.
					if (y>1 && z>1 && Mathf.Abs(t1.position.x - t2.position.x) <= 0.5f * (t1.localScale.x + t2.localScale.x)) {
						Vector3 o1 = Vector3.Min(p1, p1b);
						Vector3 o2 = Vector3.Max(p2, p2b);
						EditHistory.StepAddAction(EditHistory.EditAction.ActionType.ChooseCube, p1, p2);
						EditHistory.StepAddAction(EditHistory.EditAction.ActionType.ModCube, o1, o2);
						t1.position = (o1 + o2) * 0.5f;
						a.resize(o2 - o1);
						EditHistory.StepAddAction(EditHistory.EditAction.ActionType.DelCube, p1b, p2b);
						Destroy(t2.gameObject);
						Block.list.Remove(b);
						done = false;
						break;
					}
					// Same merge, joining along y.
					if (x>1 && z>1 && Mathf.Abs(t1.position.y - t2.position.y) <= 0.5f * (t1.localScale.y + t2.localScale.y)) {
						Vector3 o1 = Vector3.Min(p1, p1b);
						Vector3 o2 = Vector3.Max(p2, p2b);
						EditHistory.StepAddAction(EditHistory.EditAction.ActionType.ChooseCube, p1, p2);
						EditHistory.StepAddAction(EditHistory.EditAction.ActionType.ModCube, o1, o2);
						t1.position = (o1 + o2) * 0.5f;
						a.resize(o2 - o1);
						EditHistory.StepAddAction(EditHistory.EditAction.ActionType.DelCube, p1b, p2b);
						Destroy(t2.gameObject);
						Block.list.Remove(b);
						done = false;
						break;
					}
				}
				// Passes the inner break outward so the outer foreach never continues over the
				// changed list.
				if (!done) break;
			}
		}
	}
}
