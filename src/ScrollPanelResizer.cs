/*
 * Each frame, sets the panel height to child count × childHeight and keeps its width. For example,
 * 4 children at 30 gives a height of 120.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollPanelResizer : MonoBehaviour {

	public float childHeight = 30;

	private RectTransform rtr;

	void Awake() {
		rtr = GetComponent <RectTransform>();
	}

	void Update() {
		rtr.sizeDelta = new Vector2(rtr.sizeDelta.x, transform.childCount * childHeight);
	}
}
