/*
 * Scene building, part of Scenes.cs: the Options dialog and the gamepad configuration (JoypadConfig), in both scenes.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes {
	static readonly Sprite optCheckedSprite = new Sprite { name = "checked" };

	// Options starts active but scaled to nothing: its OnEnable loads config.xml (and JoypadConfig's
	// bindings) when the scene starts, its first Update sets the controls, restores the scale and
	// hides it (todoFirstLoad). The button that opens it (title menu, pause menu) sets Options.menu.
	static void BuildOptions() {
		JoypadConfig jc = joypadConfig = BuildJoypadConfig();

		GameObject go = Panel("Options", null, 0, 0, 640, 600);
		Transform t = go.transform;
		Options o = options = go.AddComponent<Options>();
		o.joyconfig = jc;
		Label("Title", t, "Options", 0, 270, 300);

		// Each box starts as the option it mirrors starts (Options.shadows, ...); the Toggle reads the box.
		o.o_shadows = OptCheck("Shadows", t, "Shadows", o.ToggleSun, true, -150, 220);
		o.o_vsync = OptCheck("Vsync", t, "V-Sync", o.ToggleVsync, false, -150, 180);
		o.o_aa = OptCheck("AA", t, "Anti-aliasing", o.ToggleAA, true, -150, 140);
		o.o_colorblind = OptCheck("ColorBlind", t, "Colour-blind mode", o.ToggleColorBlind, false, -150, 100);
		o.o_wpnswitch = OptCheck("SwitchOnPickup", t, "Switch weapon on pickup", o.ToggleSwitchOnPickup, true, -150, 60, 220);
		o.o_music = OptCheck("Music", t, "Music", o.ToggleMusic, true, 150, 220);
		o.o_voices = OptCheck("Voices", t, "Voices", o.ToggleVoices, true, 150, 180);
		o.o_filters = OptCheck("Filters", t, "Sound filters", o.ToggleFilters, true, 150, 140);

		// Bullet shells (Options.shells): a dropdown whose items set its value, its caption showing the choice.
		string[] shells = { "Off", "Ejector only", "On" }, items = { "Off", "Ejector", "On" };
		Label("ShellsLabel", t, "Bullet shells", 40, 100, 120);
		GameObject sh = Panel("Shells", t, 200, 100, 160, 30);
		UnityEngine.UI.Dropdown dd = o.o_shells = sh.AddComponent<UnityEngine.UI.Dropdown>();
		Text caption = Label("Label", sh.transform, shells[0], 0, 0, 160);
		dd.onValueChanged.AddListener(i => o.ChangeShells());
		dd.onValueChanged.AddListener(i => caption.text = shells[i]);
		for (int i = 0; i < shells.Length; i++) {
			int v = i;
			Btn(items[i], sh.transform, shells[i], () => dd.value = v, 0, -30 * (i + 1), 160);
		}

		// Sliders: volume 0..1; sensitivities as square roots (MouseLook's value is the square), over
		// the ranges ReadConfig accepts (mouse 0.01..100, gamepad 0.01..1).
		Label("VolumeLabel", t, "Volume", -150, -20, 200);
		o.o_vol = Slide("Volume", t, 0, 1, Options.vol, v => o.ChangeVol(), 100, -20);
		Label("MouseLabel", t, "Mouse sensitivity", -150, -60, 200);
		o.o_mouse = Slide("MouseSens", t, 0.1f, 10, Mathf.Sqrt(MouseLook.mouseSensitivity), v => o.ChangeMouseSens(), 100, -60);
		Label("JoyLabel", t, "Gamepad sensitivity", -150, -100, 200);
		o.o_joy = Slide("JoySens", t, 0.1f, 1, Mathf.Sqrt(MouseLook.joySensitivity), v => o.ChangeJoySens(), 100, -100);

		Btn("OK", t, "OK", o.DeferredApply, -90, -260, 140);
		Btn("Cancel", t, "Cancel", o.Cancel, 90, -260, 140);

		GameObject splash = Panel("Splash", t, 0, 0, 300, 80);
		Label("Text", splash.transform, "Applying...");
		splash.SetActive(false);
		o.splash = splash;

		go.transform.localScale = Vector3.zero;
		dialogs.Add(go);
	}

	// The gamepad configuration: opened by StartConfig(player) from the 2D menu or the pause menu.
	static JoypadConfig BuildJoypadConfig() {
		GameObject go = Panel("JoypadConfig", null, 0, 0, 560, 360);
		Transform t = go.transform;
		JoypadConfig jc = go.AddComponent<JoypadConfig>();
		jc.currentTitle = Label("Title", t, "", 0, 150, 500);
		jc.currentPrompt = Label("Prompt", t, "", 0, 90, 400);
		jc.currentName = Label("Name", t, "", 0, 55, 400);

		// Indicators: the highlight of the axis or button being learned.
		jc.axisIndicator = new GameObject[JoypadConfig.axisNames.Length];
		for (int i = 0; i < jc.axisIndicator.Length; i++) jc.axisIndicator[i] = Panel("Axis" + i, t, -225 + 50 * i, 10, 40, 20);
		jc.btnIndicator = new GameObject[JoypadConfig.buttonNames.Length];
		for (int i = 0; i < jc.btnIndicator.Length; i++) jc.btnIndicator[i] = Panel("Button" + i, t, -225 + 50 * i, -20, 40, 20);

		// The press bar: its child "Fill" grows in x from the left while the input is held.
		jc.pressBarGo = Panel("PressBar", t, 0, -70, 400, 20);
		GameObject fill = Panel("Fill", jc.pressBarGo.transform, -200, 0, 400, 20);
		((RectTransform)fill.transform).pivot = new Vector2(0, 0.5f);
		fill.transform.localScale = new Vector3(0, 1, 1);
		jc.pressBar = fill.transform;
		jc.pressBarGo.SetActive(false);

		Btn("Prev", t, "Prev", jc.Prev, -180, -140, 120);
		Btn("Next", t, "Next", jc.Next, 0, -140, 120);
		Btn("Close", t, "Close", jc.Close, 180, -140, 120);

		// Shown while the pause menu saves the bindings after the dialog closes, so outside it.
		GameObject splash = Panel("JoypadSaving", null, 0, 0, 300, 80);
		Label("Text", splash.transform, "Saving...");
		splash.SetActive(false);
		jc.splash = splash;

		go.SetActive(false);
		dialogs.Add(go);
		return jc;
	}

	/// <summary>An options checkbox: the listener runs before the box flips (MenuCheckbox adds its own at Awake).</summary>
	static MenuCheckbox OptCheck(string name, Transform parent, string label, UnityAction onClick, bool on, float x, float y, float w = 200) {
		MenuCheckbox c = Btn(name, parent, label, onClick, x, y, w).gameObject.AddComponent<MenuCheckbox>();
		c.checkedSprite = optCheckedSprite;
		c.startChecked = on;
		return c;
	}
}
