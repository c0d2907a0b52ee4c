/*
 * Drives one gun's UI tile: icon, background colour, ammo and clip count. Each panel sits in the
 * static list from Start until OnDestroy. Update rewrites text only when values change, shows the
 * reload text while the active gun's soldier reloads, and hides the clip count for infinite clips
 * (-1). Position and scale come from the values captured in Awake, stacking panels by depthOffset
 * per order.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

// rules the look of a gun panel

public class GunPanel : MonoBehaviour{

	// list
	public static List<GunPanel> list = new List<GunPanel>();

	// frequently managed stuff
	public const float perspFactor = 0.85f;
	public const float scaleFactor = 0.9f;
	public const float spinFactor = 0.1f;
	public const float spinSpeed = 0.2f;
	public const float scaleDeselect = 0.75f;

	public static Vector3 depthOffset = new Vector3(0f,50f,0f);	// one order next
	public float targetDepth;	// how many next orders is this one at
	private float curDepth;	// set to targetDepth by SnapDepth()

	[HideInInspector]public Gun gun;

	private Image bg;
	private Image icon;
	private Text ammoT;
	public const string reloadText = "RELOADING";
	private Text clipsT;
	private int ammoPrev = -1;
	private int clipsPrev = -1;

	private Vector3 zeroPos;
	private Vector3 zeroScale;

	public const float xWhenFlipped = -150f;

	void Awake(){
		bg = transform.GetComponent<Image>();
		icon = transform.Find("icon").GetComponent<Image>();
		ammoT = transform.Find("ammo").GetComponent<Text>();
		clipsT = transform.Find("clips").GetComponent<Text>();

		// default values
		zeroPos = transform.localPosition;
		zeroScale = transform.localScale;
	}

	void Start(){
		list.Add(this);
	}

	void OnDestroy(){
		list.Remove(this);
	}

	public void Flip(){
		Vector3 surf = ammoT.rectTransform.anchoredPosition3D;
		surf.x = xWhenFlipped;
		ammoT.rectTransform.anchoredPosition3D = surf;
		surf = ammoT.rectTransform.localScale;
		surf.x = -1f;
		ammoT.rectTransform.localScale = surf;

		surf = clipsT.rectTransform.anchoredPosition3D;
		surf.x = xWhenFlipped;
		clipsT.rectTransform.anchoredPosition3D = surf;
		surf = clipsT.rectTransform.localScale;
		surf.x = -1f;
		clipsT.rectTransform.localScale = surf;
	}

	void FixedUpdate(){
		if(Globals.paused){ return; }
	}

	void Update(){
		if(Globals.paused || !gun){ return; }
		if(gun.gameObject.activeSelf && gun.soldier.anim.reloadDelta > 0f){
			ammoT.text = reloadText;
		} else if(gun.ammo != ammoPrev){
			ammoT.text = gun.ammo.ToString();
			ammoPrev = gun.ammo;
		}
		// Clips of -1 mean infinite, so no count is shown.
		clipsT.enabled = (gun.clips>=0);
		if(clipsT.enabled && gun.clips != clipsPrev){
			clipsT.text = "x"+gun.clips.ToString();
			clipsPrev = gun.clips;
		}
	}

	/// <summary>
	/// Each whole step adds shift and then shrinks it by perspFactor; a fraction adds the same part
	/// of the next step. Depth 2.5 gives y offset 50 + 42.5 + 0.5·36.125 ≈ 110.6 and scale 0.9^2.5
	/// ≈ 0.77.
	/// </summary>
	private void UpdateDepth(){
		Vector3 targetPos = zeroPos;
		Vector3 shift = depthOffset;
		float tDepth = curDepth;
		while(Mathf.Abs(tDepth) >= 1f){
			targetPos += shift;
			shift *= perspFactor;
			tDepth -= Mathf.Sign(tDepth);
		}
		if(tDepth != 0){
			targetPos += shift*tDepth;
		}
		transform.localPosition = targetPos;
		transform.localScale = zeroScale*Mathf.Pow(scaleFactor,curDepth);
	}

	public void SnapDepth(){
		curDepth = targetDepth;
		UpdateDepth();
	}

	/// <summary>
	/// Places the panel linearly, with no perspective shrink and no scale change.
	/// </summary>
	public void SetOrder(int order){
		transform.localPosition = zeroPos+depthOffset*order;
	}

	public void SetChosen(bool chosen){
		if(chosen){
			transform.localScale = zeroScale;
			transform.SetAsLastSibling();
		} else {
			transform.localScale = zeroScale*scaleDeselect;
		}
	}

	public void AssignGun(Gun g){
		gun = g;
		icon.sprite = gun.icon;
		bg.color = gun.iconColor;
		ammoT.text = gun.ammo.ToString();
		clipsT.text = "x"+gun.clips.ToString();
	}
}
