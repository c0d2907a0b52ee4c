/*
 * Drives the in-game HUD, either one HUD for a single local player or one HUD per split-screen
 * slot. Awake finds the health bar, jet bar, gun-panel parents and overlays by fixed child names,
 * and Update refreshes them each frame from Soldier.mainPlayer or Soldier.localPlayer. Other code
 * reaches the single instance through the static `me`: InitMultiplayer lays out the cameras and
 * per-slot rects once, CreateGunPanel and DeletePanel keep the sorted gun-panel lists, and MarkHit
 * starts the hit flash. A negative `k` selects the single-player HUD and 0 to 3 select a
 * split-screen slot. MarkHit and the refresh methods use `me` without a check, so Awake must have
 * run before they are called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class PlayerUI : MonoBehaviour {

	public GameObject crosshair;
	public Image hitIndicator;
	/// <summary>
	/// Seconds the hit indicator takes to fade out; hitFade counts down from this value to zero.
	/// </summary>
	public float hitFadeDuration = 0.3f;
	private float hitFade;
	/// <summary>
	/// Authored indicator colour, captured in Awake. Each fade step scales a fresh copy of it, so
	/// the alpha is never compounded from one frame to the next.
	/// </summary>
	private Color hitColor;
	public GameObject uiParent;
	/// <summary>
	/// Last applied active state, so SetActive and DeleteAllPanels run only when the state changes.
	/// </summary>
	private bool uiParActive;
	public GameObject[] mpuiParent;
	/// <summary>
	/// Per-slot copy of uiParActive, seeded in Awake from each parent's activeSelf. The mp* arrays
	/// below are all indexed by slot and sized to mpuiParent.
	/// </summary>
	private bool[] mpuiParActive;
	[HideInInspector]
	public Transform gunsParent;
	private Transform healthbar;
	private Image healthbarIm;
	[HideInInspector]
	public Transform[] mpgunsParent;
	private Transform[] mphealthbar;
	private Image[] mphealthbarIm;
	public Color healthNormal;
	public Color healthBleed;
	private GameObject jetbarGo;
	private Transform jetbar;
	private GameObject[] mpjetbarGo;
	private Transform[] mpjetbar;

	public static PlayerUI me;

	[HideInInspector]
	public List<GunPanel> panels = new List<GunPanel>();
	[HideInInspector]
	public List<GunPanel>[] mppanels;
	public GameObject gunPanelPrefab;
	private Image decap;
	private Image dehelm;
	/// <summary>
	/// At a fade speed of 1.5 per second, the helmet-loss overlay takes one second to fall from 1.5
	/// to 0.
	/// </summary>
	public const float dehelmAlphaMax = 1.5f, dehelmAlphaFadeSpeed = 1.5f;
	private float dehelmAlpha;
	/// <summary>
	/// Starts true so that losing the helmet is caught as a true-to-false change.
	/// </summary>
	private bool hadHelm = true;

	public GameObject boardFFA;
	public GameObject boardTDM;
	private Image[] bgTDM = new Image[2];
	/// <summary>
	/// Authored team backgrounds, kept so that UpdateColorMode can switch back from the gray
	/// sprites.
	/// </summary>
	private Sprite[] normalSprite = new Sprite[2];
	public Sprite[] graySprite = new Sprite[2];

	/// <summary>
	/// Set by InitMultiplayer so that the split-screen layout is applied only once.
	/// </summary>
	private bool inMp;
	public GameObject[] mpCamera;
	public GameObject respawnDef;
	public GameObject[] respawnMp;
	public GameObject scoreDef;
	public GameObject[] scoreMp;
	public GameObject notifierDef;
	public GameObject[] notifierMp;
	public GameObject[] mpBlanks;

	void Awake() {
		me = this;
		// Each bar's fill is the first child of "health" or "jetbar", and Update sets its x scale.
		// A missing child name throws here.
		healthbar = uiParent.transform.Find ("health").GetChild (0);
		healthbarIm = healthbar.GetComponent<Image> ();
		jetbarGo = uiParent.transform.Find ("jetbar").gameObject;
		jetbar = jetbarGo.transform.GetChild (0);
		gunsParent = uiParent.transform.Find ("guns");
		mpuiParActive = new bool[mpuiParent.Length];
		mphealthbar = new Transform[mpuiParent.Length];
		mphealthbarIm = new Image[mpuiParent.Length];
		mpjetbarGo = new GameObject[mpuiParent.Length];
		mpjetbar = new Transform[mpuiParent.Length];
		for (int i = 0; i < mpuiParent.Length; i++) {
			mpuiParActive [i] = mpuiParent [i].activeSelf;
		}
		mppanels = new List<GunPanel>[mpuiParent.Length];
		mpgunsParent = new Transform[mpuiParent.Length];
		for (int i = 0; i < mpuiParent.Length; i++) {
			mphealthbar[i] = mpuiParent[i].transform.Find("health").GetChild(0);
			mphealthbarIm[i] = mphealthbar[i].GetComponent<Image>();
			mpjetbarGo[i] = mpuiParent[i].transform.Find("jetbar").gameObject;
			mpjetbar[i] = mpjetbarGo[i].transform.GetChild(0);
			mpgunsParent[i] = mpuiParent[i].transform.Find ("guns");
			mppanels [i] = new List<GunPanel> ();
		}

		decap = uiParent.transform.Find ("decap").GetComponent<Image> ();
		dehelm = uiParent.transform.Find ("dehelm").GetComponent<Image> ();
		dehelmAlpha = 0;

		hitColor = hitIndicator.color;

		Transform bg1 = boardTDM.transform.Find ("blue");
		Transform bg2 = boardTDM.transform.Find ("red");
		bgTDM [0] = bg1.GetComponent<Image> ();
		bgTDM [1] = bg2.GetComponent<Image> ();
		// The authored sprite is stored before it may be swapped, so both versions stay available.
		for (int i = 0; i < 2; i++) {
			normalSprite [i] = bgTDM [i].sprite;
			if (Options.colorblind) {
				bgTDM [i].sprite = graySprite [i];
			}
		}
	}

	/// <summary>
	/// Reapplies the sprite choice after the colorblind option changes, and does nothing before
	/// Awake has set `me`.
	/// </summary>
	public static void UpdateColorMode() {
		if (!me) {
			return;
		}
		for (int i = 0; i < 2; i++) {
			if (Options.colorblind) {
				me.bgTDM[i].sprite = me.graySprite[i];
			}
			else {
				me.bgTDM[i].sprite = me.normalSprite[i];
			}
		}
	}

	void Update() {
		// Mode -1 skips all HUD work, including the scoreboard.
		if (Globals.mode == -1) {
			return;
		}

		// The scoreboard shows while "Scoreboard" is held. In modes above 0, joypad button 9 of
		// any local player also shows it, except player 0's pad when MainMenu.playP1controls is
		// set.
		bool scoreOn = Input.GetButton("Scoreboard");
		if (!scoreOn && Globals.mode > 0) {
			for (int i = 0; i < Soldier.localPlayerNum; i++) {
				if (i > 0 || !MainMenu.playP1controls) {
					if (Input.GetKey(JoypadConfig.btn[i][9])) {
						scoreOn = true;
						break;
					}
				}
			}
		}
		// The board matching the current game mode is shown only while the game is not paused; the
		// other board is hidden.
		boardFFA.SetActive (!Globals.paused && Globals.curGameMode == (int)Batcher.GameMode.FFA && scoreOn);
		boardTDM.SetActive (!Globals.paused && Globals.curGameMode == (int)Batcher.GameMode.Teams && scoreOn);

		if (Globals.paused) {
			return;
		}

		// The alpha scales with the remaining time. For example, with a duration of 0.3 and
		// hitFade at 0.15, the alpha is half the authored alpha. When the time runs out, the
		// indicator is disabled.
		if (hitFade > 0) {
			hitFade -= Time.deltaTime;
			if (hitFade <= 0) {
				hitIndicator.enabled = false;
			} else {
				Color c = hitColor;
				c.a *= hitFade / hitFadeDuration;
				hitIndicator.enabled = true;
				hitIndicator.color = c;
			}
		}

		// The single HUD shows only with fewer than two local players and a living main player.
		// Hiding it destroys its gun panels.
		bool shouldShowUi = Soldier.localPlayerNum < 2 && Soldier.mainPlayer && !Soldier.mainPlayer.deadState;
		if (uiParActive != shouldShowUi) {
			uiParent.SetActive (shouldShowUi);
			uiParActive = shouldShowUi;
			if (!uiParActive) {
				DeleteAllPanels();
			}
		}

		for (int i = 0; i < Soldier.localPlayerNum; i++) {
			// Each slot shows its HUD while its player exists and is alive, and clears its panels
			// when hidden.
			shouldShowUi = Soldier.localPlayer[i] && !Soldier.localPlayer[i].deadState;
			if (mpuiParActive[i] != shouldShowUi) {
				mpuiParent[i].SetActive(shouldShowUi);
				mpuiParActive[i] = shouldShowUi;
				if (!mpuiParActive[i]) {
					mpDeleteAllPanels(i);
				}
			}
		}

		if (uiParActive) {
			Vector3 scale = Vector3.one;

			// Health is used directly as the x scale, so the bar is full at health 1.
			scale.x = Soldier.mainPlayer.health;
			healthbar.localScale = scale;

			if (Soldier.mainPlayer.hasHead) {
				healthbarIm.color = healthNormal;
			} else {
				healthbarIm.color = healthBleed;
			}

			if (Soldier.mainPlayer.con.jetpack) {
				jetbarGo.SetActive(true);
				scale = Vector3.one;
				// The bar shows the fuel ratio, so half of Jetpack.fuelMax draws a half bar.
				scale.x = Soldier.mainPlayer.con.jetpack.fuel / Jetpack.fuelMax;
				jetbar.localScale = scale;
			} else {
				jetbarGo.SetActive(false);
			}

			GunScope gs = null;
			if (Soldier.mainPlayer.gunholder.activeGun) {
				gs = Soldier.mainPlayer.gunholder.activeGun.GetComponent<GunScope>();
			}
			// The overlays show when zoomTrue is below 0.3 or when a scoped gun is zooming.
			bool shouldShowOverlays = Soldier.mainPlayer.mysc.zoomTrue < 0.3f || (gs && gs.zooming);
			// Losing the helmet resets the overlay alpha to the maximum. After that it drops by
			// deltaTime × 1.5 each frame, and the overlay is enabled only while the alpha is above
			// zero.
			if (!Soldier.mainPlayer.hasHelm && hadHelm) {
				dehelmAlpha = dehelmAlphaMax;
			}
			hadHelm = Soldier.mainPlayer.hasHelm;
			dehelm.enabled = shouldShowOverlays && dehelmAlpha > 0;
			if (dehelmAlpha > 0) {
				Color c = dehelm.color;
				c.a = dehelmAlpha;
				dehelm.color = c;
				dehelmAlpha -= Time.deltaTime * dehelmAlphaFadeSpeed;
			}
			decap.enabled = shouldShowOverlays && !Soldier.mainPlayer.hasHead;
			
			if (Globals.is2D) {
				crosshair.SetActive(false);
			} else {
				// The crosshair is hidden in 2D and while a scope is zoomed in.
				crosshair.SetActive(!gs || !gs.zooming);
			}
		}

		// Split-screen HUDs get the same health and jet bars, but no overlays or crosshair.
		for (int i = 0; i < Soldier.localPlayerNum; i++) {
			if (mpuiParActive[i]) {
				Vector3 scale = Vector3.one;
				
				scale.x = Soldier.localPlayer[i].health;
				mphealthbar[i].localScale = scale;
				
				if (Soldier.localPlayer[i].hasHead) {
					mphealthbarIm[i].color = healthNormal;
				}
				else {
					mphealthbarIm[i].color = healthBleed;
				}
				
				if (Soldier.localPlayer[i].con.jetpack) {
					mpjetbarGo[i].SetActive(true);
					scale = Vector3.one;
					scale.x = Soldier.localPlayer[i].con.jetpack.fuel / Jetpack.fuelMax;
					mpjetbar[i].localScale = scale;
				}
				else {
					mpjetbarGo[i].SetActive(false);
				}
			}
		}
	}

	public static void InitMultiplayer() {
		if (!me) {
			return;
		}
		if (me.inMp) {
			return;
		}
		me.inMp = true;

		// fit first cam
		Camera[] cams = me.mpCamera [0].GetComponentsInChildren<Camera> ();
		// With two or more players, camera 0 becomes half width, and with three or more also half
		// height. Its x and y stay as authored.
		foreach (Camera c in cams) {
			if (Soldier.localPlayerNum >= 2) {
				Rect rect = c.rect;
				rect.width = 0.5f;
				if (Soldier.localPlayerNum > 2) {
					rect.height = 0.5f;
				}
				c.rect = rect;
			}
		}

		// toggle blank cams
		for (int i = 0; i < me.mpBlanks.Length; i++) {
			if (i == 0) {
				me.mpBlanks [i].SetActive (Soldier.localPlayerNum > 2);
			}
			else if (i == 1) {
				me.mpBlanks [i].SetActive (Soldier.localPlayerNum == 3);
			}
			else if (i == 2) {
				me.mpBlanks [i].SetActive ((Soldier.localPlayerNum == 2) || (Soldier.localPlayerNum == 4));
			}
			else {
				me.mpBlanks [i].SetActive (Soldier.localPlayerNum == 3);
			}
		}

		// toggle available cams
		for (int i = 1; i < Soldier.localPlayerNum; i++) {
			// Slot 1 moves right (x 0.5), slot 2 moves up (y 0.5), and slot 3 moves both. With
			// fewer than four players, slot 2 is centred at x 0.25, so with three players it spans
			// 0.25 to 0.75 across the top.
			me.mpCamera[i].SetActive(true);
			
			cams = me.mpCamera[i].GetComponentsInChildren<Camera>();
			foreach (Camera c in cams) {
				Rect rect = c.rect;
				rect.width = 0.5f;
				if (Soldier.localPlayerNum > 2) {
					rect.height = 0.5f;
				}
				if (i == 1 || i == 3) {
					rect.x = 0.5f;
				}
				if (i == 2 || i == 3) {
					rect.y = 0.5f;
				}
				if (i == 2 && Soldier.localPlayerNum < 4) {
					rect.x = 0.25f;
				}
				c.rect = rect;
			}
		}

		// The shared HUD is turned off for good. Each slot's HUD, respawn text and notifier are
		// then anchored into that player's screen area.
		me.uiParent.SetActive (false);
		for (int i = 0; i < Soldier.localPlayerNum; i++) {
			RectTransform rtr = me.mpuiParent [i].GetComponent<RectTransform> ();
			FitRectForPlayer (rtr, i);
		}

		me.respawnDef.SetActive (false);
		for (int i = 0; i < Soldier.localPlayerNum; i++) {
			me.respawnMp [i].SetActive (true);
			FitRectForPlayer (me.respawnMp[i].GetComponent <RectTransform> (), i);
		}

		me.notifierDef.SetActive (false);
		for (int i = 0; i < Soldier.localPlayerNum; i++) {
			me.notifierMp [i].SetActive (true);
			FitRectForPlayer (me.notifierMp[i].GetComponent <RectTransform> (), i);
		}

		// Per-player score boxes replace the shared one only in free-for-all.
		if (Globals.curGameMode == (int)Batcher.GameMode.FFA) {
			me.scoreDef.SetActive (false);
			for (int i = 0; i < Soldier.localPlayerNum; i++) {
				me.scoreMp [i].SetActive (true);
				FitRectForPlayer (me.scoreMp[i].GetComponent <RectTransform> (), i);
			}
		}
	}

	/// <summary>
	/// Sets only the anchors, in 0–1 screen fractions matching the camera rects. Slot 0 keeps its
	/// authored anchorMin, and slot 2 with three players is centred (0.25 to 0.75). Any index from
	/// 3 upward gets the top-right quarter.
	/// </summary>
	public static void FitRectForPlayer(RectTransform rtr, int i) {
		if (i == 0) {
			if (Soldier.localPlayerNum > 2) {
				rtr.anchorMax = new Vector2 (0.5f, 0.5f);
			}
			else {
				rtr.anchorMax = new Vector2 (0.5f, 1);
			}
		}
		else if (i == 1) {
			rtr.anchorMin = new Vector2 (0.5f, 0);
			if (Soldier.localPlayerNum > 2) {
				rtr.anchorMax = new Vector2 (1, 0.5f);
			}
			else {
				rtr.anchorMax = new Vector2 (1, 1);
			}
		}
		else if (i == 2) {
			if (Soldier.localPlayerNum == 3) {
				rtr.anchorMin = new Vector2 (0.25f, 0.5f);
				rtr.anchorMax = new Vector2 (0.75f, 1);
			}
			else {
				rtr.anchorMin = new Vector2 (0, 0.5f);
				rtr.anchorMax = new Vector2 (0.5f, 1);
			}
		}
		else {
			rtr.anchorMin = new Vector2 (0.5f, 0.5f);
			rtr.anchorMax = new Vector2 (1, 1);
		}
	}

	public static void MarkHit() {
		if (Globals.is2D) {
			return;
		}
		// Restarting the countdown makes a new hit flash at full authored alpha. In 2D no flash is
		// shown.
		me.hitFade = me.hitFadeDuration;
	}

	/// <summary>
	/// Sorts by panelSort first, then by gun name with the culture-aware string.CompareTo. Two
	/// panels equal on both return 0.
	/// </summary>
	public class PanelReorder : IComparer<GunPanel> {
		public int Compare(GunPanel x, GunPanel y) {
			int i = x.gun.panelSort.CompareTo(y.gun.panelSort);
			if (i == 0) {
				return x.gun.name.CompareTo(y.gun.name);
			}
			return i;
		}
	}

	public static void RefreshOrder() {
		IComparer<GunPanel> reorder = new PanelReorder();
		// After sorting, each panel in turn is moved to the first sibling place, so the sibling
		// order ends up reversed. For example, a sorted list A, B, C becomes siblings C, B, A. The
		// panel whose gun is the main player's current gun is then marked chosen.
		me.panels.Sort(reorder);
		for (int i = 0; i < me.panels.Count; i++) {
			me.panels[i].SetOrder(i);
			me.panels[i].transform.SetAsFirstSibling();
		}
		for (int i = 0; i < me.panels.Count; i++) {
			me.panels[i].SetChosen(Soldier.mainPlayer.gunholder.gun == me.panels[i].gun);
		}
	}

	/// <summary>
	/// Same as RefreshOrder, but for slot k's list and slot k's player.
	/// </summary>
	public static void mpRefreshOrder(int k) {
		IComparer<GunPanel> reorder = new PanelReorder();
		me.mppanels[k].Sort(reorder);
		for (int i = 0; i < me.mppanels[k].Count; i++) {
			me.mppanels[k][i].SetOrder(i);
			me.mppanels[k][i].transform.SetAsFirstSibling();
		}
		for (int i = 0; i < me.mppanels[k].Count; i++) {
			me.mppanels[k][i].SetChosen(Soldier.localPlayer[k].gunholder.gun == me.mppanels[k][i].gun);
		}
	}

	public static GunPanel CreateGunPanel(Gun gun, int k = -1) {
		if (!me) {
			return null;
		}
		GameObject newGp = Instantiate(me.gunPanelPrefab);
		GunPanel gp = newGp.GetComponent<GunPanel>();
		gp.AssignGun(gun);

		// For the single HUD, the new panel joins `panels` under gunsParent. Otherwise it joins
		// slot k's list. Panels in slots 0 and 2 are flipped after sorting.
		if (k < 0) {
			gp.transform.SetParent(me.gunsParent, false);
			me.panels.Add(gp);

			RefreshOrder();
		} else {
			gp.transform.SetParent(me.mpgunsParent[k], false);
			me.mppanels[k].Add(gp);
			
			mpRefreshOrder(k);

			if (k == 0 || k == 2) {
				gp.Flip();
			}
		}
		return gp;
	}

	public static void DeletePanel(GunPanel gp, int k = -1) {
		if (!me) {
			return;
		}
		// The panel is only deactivated here, not destroyed. It is then dropped from its list and
		// the remaining panels are re-sorted.
		gp.gameObject.SetActive(false);

		if (k < 0) {
			me.panels.Remove(gp);
			RefreshOrder();
		} else {
			me.mppanels[k].Remove(gp);
			
			mpRefreshOrder(k);
		}
	}

	public static void DeleteAllPanels() {
		if (!me) {
			return;
		}
		foreach (GunPanel gp in me.panels) {
			// The check skips panels already destroyed elsewhere. The whole shared GunPanel.list
			// is cleared afterwards, not just these entries.
			if (gp) {
				Destroy(gp.gameObject);
			}
		}
		GunPanel.list.Clear();
		me.panels.Clear();
	}

	public static void mpDeleteAllPanels(int i) {
		if (!me) {
			return;
		}
		foreach (GunPanel gp in me.mppanels[i]) {
			if (gp) {
				// Only this slot's panels are removed from the shared GunPanel.list.
				GunPanel.list.Remove(gp);
				Destroy(gp.gameObject);
			}
		}
		me.mppanels[i].Clear();
	}
}
