/*
 * Grows the object's y scale while the mouse is over any hotspot rectangle and shrinks it
 * otherwise, taking animTime seconds either way. After the pointer leaves, it stays open for
 * lingerTime seconds; the countdown pauses while the left button is held. It starts collapsed and
 * is frozen during AIOutliner testing.
 */
using UnityEngine;
using UnityEngine.UI;

public class Dropdown : MonoBehaviour
{
	public RectTransform[] hotspots;
	public float animTime = 0.2f;
	public float lingerTime = 1.0f;
	
	private float linger;
	
	void Awake()
	{
		Vector3 ls = transform.localScale;
		ls.y = 0;
		transform.localScale = ls;
	}
	void Update()
	{
		if (AIOutliner.me && AIOutliner.me.testing)
			return;
		
		bool over = false;
		Vector2 pos = Input.mousePosition;
		Vector3[] pts = new Vector3[4];
		
		foreach (RectTransform hotspot in hotspots)
		{
			hotspot.GetWorldCorners(pts);
			if (pos.x >= pts[0].x && pos.x < pts[2].x && pos.y >= pts[0].y && pos.y < pts[2].y)
			{
				over = true;
				break;
			}
		}
		if (over)
			linger = lingerTime;
		
		Vector3 ls = transform.localScale;
		if (over || linger > 0)
			ls.y = Mathf.Clamp01(ls.y + Time.deltaTime / animTime);
		else
			ls.y = Mathf.Clamp01(ls.y - Time.deltaTime / animTime);
		transform.localScale = ls;
		
		if (!Input.GetMouseButton(0))
			linger -= Time.deltaTime;
	}
}
