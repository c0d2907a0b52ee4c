/*
 * Holds per-player gamepad bindings in static tables and runs an on-screen wizard that records
 * them. StartConfig opens phase 1, where each of the four axes is bound by holding any gamepad
 * axis past half deflection. Phase 2 then binds each button the same way, and Prev and Next move
 * between entries. Update commits a binding once the input has been held for focusDuration and
 * waits for release before the next entry. The object deactivates itself after the last button. If
 * a change was made while Globals.mode was not -1, disabling shows a splash and sets a timer
 * through DeferredApply.
 */
using UnityEngine;
using UnityEngine.UI;

public class JoypadConfig : MonoBehaviour {

	public static JoypadConfig me;
	public const int numPlayers = 4;
	public const int numGamepads = 4;
	public const int maxAxis = 28;
	public const int maxButton = 20;
	private bool haveFocused;
	public static string[] axisNames = {"Horizontal", "Vertical", "Aim Hor", "Aim Vert"};
	public static string[] buttonNames = {"Fire", "Jump", "Crouch", "Sprint", "Reload", "Previous Weapon", "Next Weapon", "Discard Weapon", "Pause", "Scoreboard"};
	public float focusDuration = 0.35f;
	/// <summary>
	/// 0 means idle, 1 waits for the bound axis to fall under 0.5, and 2 waits for the bound button
	/// to be released.
	/// </summary>
	private int waitForRelease;
	private string chosenAxis;
	private string chosenButton;
	private string focusedAxis;
	private string focusedButton;
	private float focus;
	public static string[][] axis;
	public static float[][] axisFlip;
	public static string[][] btn;
	[HideInInspector]
	public int currentPlayer;

	private int phase;
	public string[] prompt = {"Move axis for:", "Press Button for:"};
	private int phaseIndex;
	public float delay = 0.2f;

	public Text currentPrompt;
	public Text currentName;
	public Text currentTitle;
	public GameObject[] axisIndicator;
	public GameObject[] btnIndicator;
	public GameObject pressBarGo;
	public Transform pressBar;

	public GameObject splash;
	[HideInInspector]
	public float timer;
	private bool shouldSave;

	void Awake(){
		me = this;
	}

	/// <summary>
	/// Defaults: player 1 gets axes J1A1 to J1A4 and buttons joystick 1 button 1 through 10, with
	/// no inversion.
	/// </summary>
	public void Init(){
		axis = new string[numPlayers][];
		axisFlip = new float[numPlayers][];
		for(int i=0; i<numPlayers; i++){
			axis[i] = new string[axisNames.Length];
			axisFlip[i] = new float[axisNames.Length];
			for(int a=1; a<=axisNames.Length; a++){
				axis[i][a-1] = "J"+(i+1)+"A"+a;
				axisFlip[i][a-1] = 1;
			}
		}
		
		btn = new string[numPlayers][];
		for(int i=0; i<numPlayers; i++){
			btn[i] = new string[buttonNames.Length];
			for(int a=1; a<=buttonNames.Length; a++){
				btn[i][a-1] = "joystick "+(i+1)+" button "+a;
			}
		}
	}

	/// <summary>
	/// Deactivation, including the self-deactivation after the last button, is what triggers the
	/// deferred apply.
	/// </summary>
	void OnDisable(){
		if(shouldSave){
			shouldSave = false;
			DeferredApply();
		}
	}

	void Update(){
		// Returning here keeps a just-committed input from at once binding the next entry.
		if(waitForRelease>0){
			pressBarGo.SetActive(false);
			if(waitForRelease==1 && Mathf.Abs(Input.GetAxisRaw(focusedAxis))<0.5f){
				waitForRelease = 0;
			}
			if(waitForRelease==2 && !Input.GetKey(focusedButton)){
				waitForRelease = 0;
			}
			return;
		}
		if(phase==1){
			if(haveFocused){
				pressBarGo.SetActive(true);
				if(Mathf.Abs(Input.GetAxisRaw(focusedAxis))>0.5f){
					// Hold time is weighted by deflection, so with the defaults full tilt takes
					// 0.35 s and a 0.7 tilt takes 0.5 s.
					focus += Time.unscaledDeltaTime * Mathf.Abs(Input.GetAxisRaw(focusedAxis));
				}else{
					focus = 0;
					haveFocused = false;
				}
				var s = pressBar.localScale;
				s.x = focus / focusDuration;
				pressBar.localScale = s;
				if(focus >= focusDuration){
					if(Globals.mode != -1){
						shouldSave = true;
					}
					axis[currentPlayer][phaseIndex] = focusedAxis;
					// Stores the held direction as 1 or -1, so an axis bound by pushing it
					// negative reads inverted.
					axisFlip[currentPlayer][phaseIndex] = Mathf.Sign(Input.GetAxisRaw(focusedAxis));
					focus = 0;
					haveFocused = false;
					waitForRelease = 1;
					phaseIndex++;
					if(phaseIndex >= axisNames.Length){
						phaseIndex = 0;
						phase = 2;
					}
					UpdateDisplays();
				}
			}else{
				pressBarGo.SetActive(false);
				if(waitForRelease==0 && GetPressedAxis()){
					focusedAxis = chosenAxis;
					haveFocused = true;
				}
			}
		}
		if(phase==2){
			if(haveFocused){
				pressBarGo.SetActive(true);
				if(Input.GetKey(focusedButton)){
					focus += Time.unscaledDeltaTime;
				}else{
					focus = 0;
					haveFocused = false;
				}
				var s = pressBar.localScale;
				s.x = focus / focusDuration;
				pressBar.localScale = s;
				if(focus >= focusDuration){
					if(Globals.mode != -1){
						shouldSave = true;
					}
					btn[currentPlayer][phaseIndex] = focusedButton;
					focus = 0;
					haveFocused = false;
					waitForRelease = 2;
					phaseIndex++;
					if(phaseIndex >= buttonNames.Length){
						phaseIndex = 0;
						// UpdateDisplays is skipped here because phase 0 would index prompt at -1.
						phase = 0;
						waitForRelease = 0;
						gameObject.SetActive(false);
					}else{
						UpdateDisplays();
					}
				}
			}else{
				pressBarGo.SetActive(false);
				if(waitForRelease==0 && GetPressedButton()){
					focusedButton = chosenButton;
					haveFocused = true;
				}
			}
		}

	}

	public void DeferredApply(){
		splash.SetActive(true);
		timer = delay;
	}

	public bool GetPressedButton(){
		// Scans pads 1 to 4 and buttons 0 to 19 and returns the first newly pressed one, so lower
		// pads and numbers win ties.
		for(int i=1; i<=numGamepads; i++){
			for(int a=0; a<maxButton; a++){
				if(Input.GetKeyDown("joystick "+i+" button "+a)){
					chosenButton = "joystick "+i+" button "+a;
					return true;
				}
			}
		}
		return false;
	}

	public bool GetPressedAxis(){
		// Axes 1 to 28 on each pad are scanned in order, and the first past half deflection is
		// kept in chosenAxis.
		for(int i=1; i<=numGamepads; i++){
			for(int a=1; a<=maxAxis; a++){
				if(Mathf.Abs(Input.GetAxisRaw("J"+i+"A"+a))>0.5f){
					chosenAxis = "J"+i+"A"+a;
					return true;
				}
			}
		}
		return false;
	}

	public void StartConfig(int p){
		currentPlayer = p;
		phase = 1;
		phaseIndex = 0;
		currentTitle.text = "Gamepad config for Player "+(p+1);
		gameObject.SetActive(true);
		UpdateDisplays();
	}

	/// <summary>
	/// Prev stops at the first axis, but stepping back from the first button lands on the last
	/// axis.
	/// </summary>
	public void Prev(){
		if(phase==1){
			phaseIndex = Mathf.Max(0, phaseIndex-1);
		}else if(phase==2){
			phaseIndex--;
			if(phaseIndex<0){
				phase = 1;
				phaseIndex = axisNames.Length-1;
			}
		}
		UpdateDisplays();
	}

	public void Next(){
		if(phase==1){
			phaseIndex++;
			if(phaseIndex>=axisNames.Length){
				phase = 2;
				phaseIndex = 0;
			}
		}else if(phase==2){
			phaseIndex = Mathf.Min(buttonNames.Length-1, phaseIndex+1);
		}
		UpdateDisplays();
	}

	public void Close(){
		gameObject.SetActive(false);
	}

	private void UpdateDisplays(){
		for(int i=0; i<axisIndicator.Length; i++){
			axisIndicator[i].SetActive( phase==1 && phaseIndex==i );
		}
		for(int i=0; i<btnIndicator.Length; i++){
			btnIndicator[i].SetActive( phase==2 && phaseIndex==i );
		}
		// Requires phase 1 or 2.
		currentPrompt.text = prompt[phase-1];
		if(phase==1){
			currentName.text = axisNames[phaseIndex];
		}else{
			currentName.text = buttonNames[phaseIndex];
		}
	}

	/// <summary>
	/// Accepts only the exact names GetPressedAxis can produce; n must not be null.
	/// </summary>
	public static bool isValidAxis(string n){
		for(int i=1; i<=numGamepads; i++){
			for(int a=1; a<=maxAxis; a++){
				if(n.Equals("J"+i+"A"+a)){
					return true;
				}
			}
		}
		return false;
	}

	public static bool isValidButton(string n){
		for(int i=1; i<=numGamepads; i++){
			for(int a=0; a<maxButton; a++){
				if(n.Equals("joystick "+i+" button "+a)){
					return true;
				}
			}
		}
		return false;
	}

}
