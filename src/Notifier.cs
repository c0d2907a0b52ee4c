/*
 * Shows a brief fading text message on a shared notifier, or on per-player ones registered by
 * playerInd when two or more local players exist.
 */
using UnityEngine;
using UnityEngine.UI;

public class Notifier : MonoBehaviour
{
	public static Notifier me;
	public static Notifier[] mpNotifier = new Notifier[Options.maxLocalPlayers];
	public int playerInd = -1;

	public float maxAlpha = 3;

	CanvasGroup group;
	float alpha;
	Text text;

	void Awake()
	{
		if (playerInd == -1)
			me = this;
		else
			mpNotifier[playerInd] = this;

		group = GetComponent<CanvasGroup>();
		group.alpha = alpha;
		text = GetComponentInChildren<Text>();
	}
	
	void Update()
	{
		if (alpha > 0)
		{
			// alpha starts at maxAlpha and drops by one per second; with the default 3 the text
			// stays fully opaque for about two seconds and then fades.
			alpha -= Time.deltaTime;
			group.alpha = Mathf.Clamp01(alpha);
		}
	}

	public static void Notify (string t, int player = -1)
	{
		if (player == -1 || Soldier.localPlayerNum < 2)
		{
			if (!me)
				return;
			
			me.text.text = t;
			me.alpha = me.maxAlpha;
		} else {
			if (!mpNotifier[player])
				return;
			
			mpNotifier[player].text.text = t;
			mpNotifier[player].alpha = mpNotifier[player].maxAlpha;
		}
	}
}
