/*
 * Every half second, relabels its child text with how many active, non-ghost map objects outside
 * the clipboard have the label's original text as their name.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjCounter : MonoBehaviour
{
	public const float delay = 0.5f;
	Text text;
	string def;
	float timer;

	void Awake()
	{
		text = transform.GetChild(0).GetComponent<Text>();
		def = text.text;
		// The random initial timer staggers the refreshes of several counters.
		timer = Random.value * delay;
	}

	void Update()
	{
		timer -= Time.unscaledDeltaTime;
		if (timer < 0)
		{
			timer = delay;

			int total = 0;
			foreach (MapObject mo in MapObject.list)
			{
				if (mo.isGhost || !mo.gameObject.activeSelf)
					continue;
				if (mo.transform.parent == Clipboard.me.transform)
					continue;
				
				if (mo.name.Equals(def))
					total++;
			}

			text.text = def + " (" + total + ")";
		}
	}
}
