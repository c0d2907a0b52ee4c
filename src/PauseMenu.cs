/*
 * Drives a pause panel whose prompt depends on editor state and game mode, refreshing when either
 * changes. Its buttons resume, quit, test or leave to the title scene, or open options; in 2D a
 * controls panel is sized to the local player count.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PauseMenu : MonoBehaviour
{
	bool inEditor;
	Text txt;
	int mode = -100;
	public string[] prompts = new string[4];
	public GameObject options;
	public GameObject submenu;
	public Text specialPrompt;
	public GameObject controls2d;
	public GameObject[] pcontrol;
	float controlsDefHeight;
	public JoypadConfig joyconfig;

	void Awake()
	{
		if (!specialPrompt)
			txt = transform.Find("text").GetComponent<Text>();
		else
			txt = specialPrompt;
		if (controls2d)
			controlsDefHeight = controls2d.GetComponent<RectTransform>().sizeDelta.y;
		inEditor = MapEditor.editing;
		Refresh();
	}

	void OnEnable()
	{
		if (controls2d && Globals.is2D)
		{
			for (int i = 0; i < pcontrol.Length; i++)
			{
				pcontrol[i].gameObject.SetActive(i < Soldier.localPlayerNum);
			}
			if (MainMenu.playP1controls) {
				pcontrol[0].gameObject.SetActive(false);
			}
			RectTransform rt = controls2d.GetComponent<RectTransform>();
			Vector2 size = rt.sizeDelta;
			// Each hidden player row removes 40 units of height: with 4 rows and 2 local players
			// the panel shrinks by 80.
			size.y = controlsDefHeight - 40 * (pcontrol.Length - Soldier.localPlayerNum);
			rt.sizeDelta = size;
		}
	}

	void Start()
	{
		if (controls2d)
			controls2d.SetActive(Globals.is2D && Globals.mode != -1 && (Soldier.localPlayerNum > 1 || !MainMenu.playP1controls));
	}

	void Update()
	{
		if (inEditor != MapEditor.editing || mode != Globals.mode)
		{
			inEditor = MapEditor.editing;
			mode = Globals.mode;
			Refresh();
		}

		// Also runs the joypad config's save countdown, saving the config and hiding its splash
		// when the timer expires.
		if (joyconfig && joyconfig.timer > 0)
		{
			joyconfig.timer -= Time.unscaledDeltaTime;
			if (joyconfig.timer <= 0)
			{
				Options.SaveConfig();
				joyconfig.splash.SetActive(false);
			}
			return;
		}
	}

	void Refresh()
	{
		// prompts[0] in the editor or menu mode -1, [1] in edit mode, [2] in mode 1, and [3]
		// otherwise.
		if (inEditor || Globals.mode == -1)
			txt.text = prompts[0];
		else if (Globals.mode == GameMode.Edit)
			txt.text = prompts[1];
		else if (Globals.mode == 1)
			txt.text = prompts[2];
		else
			txt.text = prompts[3];
	}

	public void GotButton(int btn)
	{
		Globals.fakepause = false;

		if (btn == 0)
			Globals.paused = false;
		
		if (btn == 1)
		{
			Globals.paused = false;
			// Button 1 quits from mode -1, starts a test run from edit mode outside the editor,
			// and otherwise leaves the editor if needed and loads the title scene.
			if (Globals.mode == -1)
			{
				Debug.Log("Quit.");
				Application.Quit();
			} else if (Globals.mode == GameMode.Edit && !inEditor) {
				//quick test
				MapEditor.me.requestToggleMapedit(1);
			} else {
				if (Globals.mode == GameMode.Edit && inEditor)
					MapEditor.me.requestToggleMapedit(0);
				MapEditor.editing = false;	// also when the map has no spawn point to leave for

				Globals.mode = -1;
				SceneManager.LoadScene("title");
			}
		}

		if (btn == 2)
		{
			options.SetActive(true);
			submenu.SetActive(false);
		}
	}
}
