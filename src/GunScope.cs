/*
 * Toggles a scope on a Gun each time its secondary trigger is newly pressed, and while zoomed lets
 * the scroll wheel or the alt wheel buttons step the magnification. Update picks the target zoom,
 * FixedUpdate eases a smoothed copy toward it, and Update passes that copy to the owner's
 * SoldierCamera.SetScope, sending 1 whenever the scope is off. While zoomed, the gun mesh is
 * hidden and its particles are suppressed.
 */
using UnityEngine;

public class GunScope : MonoBehaviour {

	private Gun gun;
	private SoldierCamera cam;

	[HideInInspector]
	public bool zooming;
	
	private float zoomTrue;
	public float zoomStep = 2f;	
	private float zoomSmooth;
	public float zoomSmoothFactor = 0.1f;
	public float zoomMin = 2f;
	public float zoomMax = 32f;
	private MeshRenderer rndr;

	private bool ptrigger;

	void Start () {
		rndr = GetComponent<MeshRenderer>();
		gun = GetComponent<Gun>();
		cam = gun.soldier.GetComponent<SoldierCamera>();
		zooming = false;
		zoomTrue = zoomMin;
		zoomSmooth = zoomTrue;
	}
	
	void FixedUpdate () {
		if(Mathf.Abs(zoomSmooth-zoomTrue) < 0.1f){
			zoomSmooth = zoomTrue;
		}else{
			zoomSmooth = Mathf.Lerp(zoomSmooth, zoomTrue, zoomSmoothFactor);
		}
	}
	
	void Update () {
		if(Globals.paused) return;
		if(Globals.is2D) return;
		if(!cam) return;
		// Rising edge only, so holding the trigger toggles once.
		if(gun.triggerSec && !ptrigger){
			zooming = !zooming;
		}
		ptrigger = gun.triggerSec;
		gun.noParticles = zooming;
		rndr.enabled = !zooming;
		if(!zooming)
		{
			rndr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
		}else{
			rndr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
		}
		if(!zooming){
			cam.SetScope(1);
			return;
		}
		if(Input.GetAxis("Mouse ScrollWheel")>0 || Input.GetButtonDown("Wheel Alt Up")){
			// Each notch multiplies or divides by zoomStep, so with the defaults 2 steps to 4, 8,
			// 16, 32 and then stays there.
			zoomTrue = Mathf.Min(zoomMax, zoomTrue * zoomStep);
		}else if(Input.GetAxis("Mouse ScrollWheel")<0 || Input.GetButtonDown("Wheel Alt Down")){
			zoomTrue = Mathf.Max(zoomMin, zoomTrue / zoomStep);
		}
		cam.SetScope(zoomSmooth);
	}
	
	public void Unzoom(){
		if(!cam) return;
		zooming = false;
		gun.noParticles = zooming;
		rndr.enabled = !zooming;
		if(!zooming)
		{
			rndr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
		}else{
			rndr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
		}
		cam.SetScope(1);
	}
}
