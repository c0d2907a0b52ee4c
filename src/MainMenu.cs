/*
 * Drives the title menu and collects match settings into static play fields that persist into the
 * play scene. Most handlers read either the 3D or the 2D copy of a control, depending on
 * open2dmode. ChoseStart re-reads every control, stores the choices with PlayDataStorage.Save,
 * shows a splash and sets toStart, so the next Update loads the play scene. ChoseMapedit, also
 * reachable with Ctrl or Command plus M, loads that scene directly in edit mode. Awake sets
 * Globals.mode to -1 while the menu is up.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Text.RegularExpressions;

public class MainMenu : MonoBehaviour {

	public static MainMenu me;
	/// <summary>
	/// Static, so the white fade-in image is enabled only on the first menu load per run.
	/// </summary>
	public static bool firstTime = true;
	public GameObject[] menu;
	public MenuCheckbox[] modeCheckbox = new MenuCheckbox[2];
	public MenuCheckbox[] modeCheckbox2d = new MenuCheckbox[2];
	public Text mapChoiceText;
	public Text mapChoiceText2d;
	public GameObject mapRepoPrefab;
	public Button[] playersButton2d;
	public MenuCheckbox p1controlsCheckbox;
	public InputField timeInput;
	public InputField timeInput2d;
	public InputField botInput;
	public InputField botInput2d;
	public AITestDialog aitest;
	public const int playTimeMin = 1;
	public const int playTimeMax = 60;
	public Slider botDiff;
	public Slider botDiff2d;
	public Text botDiffText;
	public Text botDiffText2d;
	public GameObject[] pconfigs;
	public InputField[] pname2d;
	public InputField pname3d;
	public Transform[] pteam2d = new Transform[Options.maxLocalPlayers];
	/// <summary>
	/// Index 0 is the blue checkbox and 1 the red one, found by child name.
	/// </summary>
	private MenuCheckbox[][] pteamCheckbox2d = new MenuCheckbox[Options.maxLocalPlayers][];
	public GameObject pteamsDialog;
	public GameObject pteamsButton;
	private float pteamsDefHeight;
	public Image whiteout;
	private float whiteAlpha = 1f;
	public GameObject splash;
	private bool toStart;
	[HideInInspector]
	public string mymap = string.Empty;
	[HideInInspector]
	public string mymap2d = string.Empty;
	public static bool open2dmode;

	// play props
	public static string playMap = string.Empty;
	public static int playMode = 0;
	public static int playTime = 10;
	public static int playBotCount = 0;
	public static int playBotDiff = 0;
	public static int playPlayerCount = 0;
	public static bool playP1controls = true;
	public static string[] playPlayerNames = new string[Options.maxLocalPlayers];
	public static string playPlayerName = "Player";
	/// <summary>
	/// 1 for blue and 2 for red, as set by ChosePlayerBlue and ChosePlayerRed.
	/// </summary>
	public static int[] playPlayerTeams = new int[Options.maxLocalPlayers];
	public static bool playReady = false;

	void Awake(){
		me = this;
		if(firstTime){
			whiteout.enabled = true;
			firstTime = false;
		}
		Globals.mode = -1;
		for(int i=0; i<pteam2d.Length; i++){
			pteamCheckbox2d[i] = new MenuCheckbox[2];
			pteamCheckbox2d[i][0] = pteam2d[i].Find("blue").GetComponent<MenuCheckbox>();
			pteamCheckbox2d[i][1] = pteam2d[i].Find("red").GetComponent<MenuCheckbox>();
		}
		pteamsDefHeight = pteamsDialog.GetComponent<RectTransform>().sizeDelta.y;
	}

	/// <summary>
	/// Resets the play fields on every menu load, with one player by default.
	/// </summary>
	void Start () {
		playMap = string.Empty;
		playMode = 0;
		playTime = 10;
		playBotCount = 0;
		playBotDiff = 0;
		playPlayerCount = 1;
		playP1controls = true;
		playReady = false;
		// A message left in error before the scene loads is shown once and then cleared.
		if(!error.Equals(string.Empty)){
			MapEditor.me.setMessage("<size=25>"+error+"</size>");
			error = string.Empty;
		}
		Music.targetVol = 1f;
	}
	
	void Update () {
		if(Input.GetMouseButtonDown(2)){
			Debug.Log(open2dmode);
		}
		if(toStart){
			SceneManager.LoadScene("play");
			return;
		}
		// Fades out over one second of frame time, then disables the image.
		if(whiteAlpha>0){
			whiteAlpha -= Time.deltaTime;
			var cc = whiteout.color;
			cc.a = whiteAlpha;
			whiteout.color = cc;
			if(whiteAlpha<=0){
				whiteout.enabled = false;
			}
		}
		if(Ctrl() && Input.GetKeyDown(KeyCode.M)){
			ChoseMapedit();
		}
	}

	public void OpenMenu(int m){
		for(int i=0; i<menu.Length; i++){
			menu[i].SetActive(i==m);
		}
		// An m of -1 hides every menu and sets fakepause, and opening menu 1 also deactivates this
		// object.
		Globals.fakepause = m==-1;
		if(m==1){
			gameObject.SetActive(false);
		}
	}

	public void ChoseMap(string mname){
		playMap = mname;
		if(!open2dmode){
			mymap = mname;
			if(mapChoiceText) mapChoiceText.text = mname;
		}else{
			mymap2d = mname;
			if(mapChoiceText2d) mapChoiceText2d.text = mname;
		}
	}

	public void ChoseMode(int mode){
		if(!open2dmode){
			for(int i=0; i<modeCheckbox.Length; i++){
				modeCheckbox[i].setChecked(i==mode, false);
			}
		}else{
			for(int i=0; i<modeCheckbox2d.Length; i++){
				modeCheckbox2d[i].setChecked(i==mode, false);
			}
			pteamsButton.SetActive(mode==(int)Batcher.GameMode.Teams);
		}
		playMode = mode;
	}

	public void CheckTimeInput(){
		if(!open2dmode){
			// A failed parse leaves 0, which the clamp raises to 1, while 90 becomes 60 and is
			// written back.
			int.TryParse(timeInput.text, out playTime);
			playTime = Mathf.Clamp(playTime, playTimeMin, playTimeMax);
			timeInput.text = playTime.ToString();
		}else{
			int.TryParse(timeInput2d.text, out playTime);
			playTime = Mathf.Clamp(playTime, playTimeMin, playTimeMax);
			timeInput2d.text = playTime.ToString();
		}
	}

	public void CheckBotInput(){
		if(!open2dmode){
			aitest.input = botInput;
		}else{
			aitest.input = botInput2d;
		}
		aitest.CheckInput();
	}

	public void CheckNameInput(int i){
		var pname = pname3d;
		// A negative i selects the 3D name field.
		if(i>=0) pname = pname2d[i];
		string n = pname.text;
		// Truncates first and then strips any character outside word characters, space and the
		// listed punctuation, so the result can end up shorter than the limit.
		if(n.Length>Soldier.maxUsernameLength) n = n.Substring(0, Soldier.maxUsernameLength);
		n = Regex.Replace(n, "[^\\w_ +\\-.,!@#$%^&*();|\"':/?=]", string.Empty);
		pname.text = n;
	}

	public void OpenTeamsDialog(){
		pteamsDialog.SetActive(true);
		for(int i=0; i<pteam2d.Length; i++){
			pteam2d[i].gameObject.SetActive(i<playPlayerCount);
		}
		var rt = pteamsDialog.GetComponent<RectTransform>();
		var size = rt.sizeDelta;
		// Each hidden row removes 30 units, so with four rows and two players the dialog is 60
		// shorter.
		size.y = pteamsDefHeight - 30 * (pteam2d.Length - playPlayerCount);
		rt.sizeDelta = size;
	}

	public void ChosePlayerBlue(int pid){
		pteamCheckbox2d[pid][0].setChecked(true, false);
		pteamCheckbox2d[pid][1].setChecked(false, false);
		playPlayerTeams[pid] = 1;
	}
	public void ChosePlayerRed(int pid){
		pteamCheckbox2d[pid][0].setChecked(false, false);
		pteamCheckbox2d[pid][1].setChecked(true, false);
		playPlayerTeams[pid] = 2;
	}

	public void ChoseDiff(){
		if(!open2dmode){
			var dif = (int)botDiff.value;
			playBotDiff = dif;
			// The shown difficulty is one above the slider value, so 0 displays as 1.
			botDiffText.text = (dif+1).ToString();
		}else{
			var dif = (int)botDiff2d.value;
			playBotDiff = dif;
			botDiffText2d.text = (dif+1).ToString();
		}
	}

	public void ChosePlayers(int num){
		for(int i=0; i<playersButton2d.Length; i++){
			playersButton2d[i].transform.Find("select").gameObject.SetActive(i==num-1);
		}
		playPlayerCount = num;
		for(int i=0; i<pconfigs.Length; i++){
			// Player 1's config panel appears only when player 1 is not using the main controls;
			// with three players and that box checked, the panels at index 1 and 2 show.
			pconfigs[i].SetActive(i<playPlayerCount && (i>0 || !playP1controls));
		}
		for(int i=0; i<pname2d.Length; i++){
			pname2d[i].gameObject.SetActive(i<playPlayerCount);
		}
	}

	public void ChoseP1controls(int yes){
		if(yes<0){
			// A negative argument toggles the checkbox instead of setting it.
			p1controlsCheckbox.setChecked(!p1controlsCheckbox.isChecked, false);
		}else{
			p1controlsCheckbox.setChecked(yes>0, false);
		}
		playP1controls = p1controlsCheckbox.isChecked;
		for(int i=0; i<pconfigs.Length; i++){
			pconfigs[i].SetActive(i<playPlayerCount && (i>0 || !playP1controls));
		}
	}

	public void ChoseStart(){
		if(!open2dmode){
			playMap = mymap;
		}else{
			playMap = mymap2d;
		}
		if(playMap.Equals(string.Empty)){
			MapEditor.me.setMessage("<size=25>Please choose a map.</size>");
			return;
		}
		if(!open2dmode){
			for(int i=0; i<modeCheckbox.Length; i++){
				// Keeps the last checked mode if several are checked.
				if(modeCheckbox[i].isChecked){
					playMode = i;
				}
			}
		}else{
			for(int i=0; i<modeCheckbox2d.Length; i++){
				if(modeCheckbox2d[i].isChecked){
					playMode = i;
				}
			}
		}
		if(!open2dmode){
			aitest.input = botInput;
		}else{
			aitest.input = botInput2d;
		}
		aitest.CheckInput();
		if(!open2dmode){
			// A failed parse leaves playBotCount at 0.
			int.TryParse(botInput.text, out playBotCount);
		}else{
			int.TryParse(botInput2d.text, out playBotCount);
		}
		CheckTimeInput();
		if(!open2dmode){
			playBotDiff = (int)botDiff.value;
		}else{
			playBotDiff = (int)botDiff2d.value;
		}
		playPlayerCount = 1;
		// The player count comes from which button shows its select marker, with the last active
		// one winning and 1 as the default.
		for(int i=0; i<playersButton2d.Length; i++){
			if(playersButton2d[i].transform.Find("select").gameObject.activeSelf){
				playPlayerCount = i+1;
			}
		}
		// 3D play always uses the main controls for player 1.
		playP1controls = p1controlsCheckbox.isChecked || !open2dmode;
		for(int i=0; i<pname2d.Length; i++){
			CheckNameInput(i);
			playPlayerNames[i] = pname2d[i].text;
		}
		CheckNameInput(-1);
		playPlayerName = pname3d.text;
		playReady = true;
		Globals.mode = 1;
		Music.targetVol = 0f;
		PlayDataStorage.Save(open2dmode);
		splash.SetActive(true);
		// Loading waits for the next Update, after the splash was activated.
		toStart = true;
	}

	public void ChoseMapedit(){
		Globals.mode = GameMode.Edit;
		Music.targetVol = 0f;
		// Clears AI waypoint data before entering the editor.
		AIOutliner.ClearWaypoints();
		AIOutliner.densityOfWaypoints = -1;
		AIOutliner.needsRebuild = false;
		SceneManager.LoadScene("play");
	}

	public void OpenMapRepo(int type){
		var go = Instantiate(mapRepoPrefab, transform.parent);
		var mr = go.GetComponent<MapRepo>();
		// A type of 0 shows both lists, 1 only 3D maps and 2 only 2D maps.
		mr.show2d = (type==0 || type==2);
		mr.show3d = (type==0 || type==1);
	}

	private bool Ctrl(){
		// Treats either Control key or either Command key as the modifier.
		return(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand));
	}

	public static string error = string.Empty;

}
