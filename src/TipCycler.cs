/*
 * Shows one gameplay tip at a time while the menu is active, fading it over its last second before
 * advancing and wrapping to the first. The << and >> markers become color tags whose alpha follows
 * the same timer, so highlighted words fade too.
 */
using UnityEngine;
using UnityEngine.UI;

public class TipCycler : MonoBehaviour {
	Text text;
	Color defcol;
	public GameObject menu;
	string[] subs = {"<<", ">>"};
	public string hicol = "00ffff";
	public float duration = 5f;
	float timer;
	/// <summary>
	/// Shared by all instances, so a new cycler continues from the last tip shown.
	/// </summary>
	public static int lastTip = 0;
	public static string[] tips = {
		"<<Free-For-All>> mode is each soldier on their own. <<Teams>> mode is two-team conflict.",
		"Fragging an enemy gives you <<+1 point>>. Fragging a teammate or yourself costs you <<-1 point>>.",
		"Your <<helmet>> can take some damage before falling off. After that, any headshots will pop your head off.",
		"Pick up your <<head>>, or someone else's head, to avoid bleeding to death after losing your head.",
		"Press <<View Mode>> key (default <<RIGHT MOUSE>>) to toggle first-person mode (and sniper zoom).",
		"Press <<View Side>> key (default <<MIDDLE MOUSE>>) to toggle left-handed view.",
		"Use <<mousewheel>> to change weapons, and zoom (when available). You can also use the <<Wheel Alt>> keys (default <<+ ->>).",
		"Press <<Reload>> key (default <<R>>) to manually reload. This discards remaining clip ammo and loads a new clip.",
		"Press <<Scoreboard>> key (default <<TAB>>) to view per-person scores.",
		"Hold down <<Crouch>> key (default <<LEFT CTRL>>) to crouch. This slightly improves aiming, and prevents you from falling off a ledge.",
		"Hold down <<Sprint>> key (default <<LEFT SHIFT>>) to run. This also auto-jumps when you hit a wall or run off a ledge.",
		"Collect a <<jetpack>> to fly by pressing <<Jump>> (default <<SPACE>>) again after jumping.",
	};
	void Start () {
		text = GetComponent<Text>();
		defcol = text.color;
		timer = duration;
		GetTip();
	}
	
	// Update is called once per frame
	void Update () {
		if (!menu.activeInHierarchy) {
			text.text = string.Empty;
			return;
		}
		

		timer -= Time.deltaTime;
		Color c = defcol;
		if (timer < 1) {
			// Half a second left gives half the default alpha.
			c.a *= timer;
		}
		text.color = c;
		
		// Rebuilt every frame so the highlight's alpha tag keeps pace with the fade.
		GetTip();
		
		// The switch comes at 0.1 s, when the text is already at a tenth of its alpha.
		if (timer <= 0.1f) {
			timer = duration;
			lastTip++;
			if (lastTip >= tips.Length) {
				lastTip = 0;
			}
			GetTip();
		}
	}
	void GetTip () {
		text.text = tips[lastTip].Replace(subs[0], "<color=#"+hicol+ToHexString(timer)+">").Replace(subs[1], "</color>");
	}
	public static string ToHexString (float x) {
		// Maps 0..1 to a two-digit hex byte, rounding up: 0.5 gives 128, "80"; any timer of 1 or
		// more gives "FF".
		return Mathf.CeilToInt( Mathf.Clamp01(x)*255f ).ToString("X2");
	}
}
