/*
 * Holds game settings and remembered match setup in static fields, loads and saves them as option
 * elements in config.xml under the persistent data path, and drives the options menu. Enabling the
 * menu resets defaults, reads the file and flags the widgets for refresh on the next Update; the
 * very first Update after creation hides the menu again. Applying shows a splash, waits delay
 * seconds, then copies widget values into the statics, writes the file and closes. Widget
 * callbacks take effect live, and Cancel rebuilds everything from defaults plus the saved file.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Xml;

public class Options : MonoBehaviour
{
	public static Options me;
	public GameObject menu;
	public GameObject splash;
	/// <summary>
	/// Optional; when set, ResetToDefault calls its Init so joypad bindings return to their
	/// defaults.
	/// </summary>
	public JoypadConfig joyconfig;
	float timer;
	/// <summary>
	/// Seconds the splash stays up between DeferredApply and the actual apply and save.
	/// </summary>
	public float delay = 0.2f;

	//menu controls
	public MenuCheckbox o_shadows;
	public MenuCheckbox o_vsync;
	public MenuCheckbox o_aa;
	/// <summary>
	/// The dropdown index is used directly as shells, so its entries must stay in the order 0, 1,
	/// 2.
	/// </summary>
	public UnityEngine.UI.Dropdown o_shells;
	public MenuCheckbox o_colorblind;
	public Slider o_vol;
	public MenuCheckbox o_music;
	public MenuCheckbox o_voices;
	public MenuCheckbox o_filters;
	public MenuCheckbox o_wpnswitch;
	public Slider o_mouse;
	public Slider o_joy;

	//strings
	public const string b_true = "true";
	public const string b_false = "false";

	/// <summary>
	/// Sizes the per-player name, team and notifier arrays and bounds every player index read from
	/// the config.
	/// </summary>
	public const int maxLocalPlayers = 4;

	public static bool shadows = true;
	public static bool vsync = false;
	public static bool aa = true;
	public static int shells = 2; // 0 = off, 1 = ejector only, 2 = on
	public static bool colorblind = false;
	public static float vol = 0.75f;
	public static bool music = true;
	public static bool voices = true;
	public static bool filters = true;
	public static bool wpnswitch = true;

	//other stuff
	public static string lastMap = string.Empty;
	public static int lastMode = 0;
	public static int lastTimeLim = 0;
	public static int lastBotCount = 0;
	public static int lastBotDiff = 0;
	public static string lastMap2d = string.Empty;
	public static int lastMode2d = 0;
	public static int lastTimeLim2d = 0;
	public static int lastBotCount2d = 0;
	public static int lastBotDiff2d = 0;
	public static int lastPlayerCount = 1;
	public static bool lastP1controls = true;
	/// <summary>
	/// Filled with "Player 1" to "Player 4" by ResetToDefault, then overwritten per player by
	/// name2d options.
	/// </summary>
	public static string[] lastNames2d = new string[maxLocalPlayers];
	public static string lastName = "Player";
	/// <summary>
	/// Teams are always 1 or 2, both on reset and after clamping in ReadConfig.
	/// </summary>
	public static int[] lastTeams2d = new int[maxLocalPlayers];
	/// <summary>
	/// ReadConfig also hands a loaded path straight to MapSaveLoad.SetPath.
	/// </summary>
	public static string customMapsPath = "./maps/";
	/// <summary>
	/// ResetToDefault leaves these two untouched, so they keep their values until a config read
	/// replaces them.
	/// </summary>
	public static string mapeditName = string.Empty;
	public static string mapeditEmail = string.Empty;

	void Awake()
	{
		me = this;
	}

	/// <summary>
	/// Runs each time the menu opens: statics return to defaults, the saved file overrides them,
	/// and the widgets are updated in the next Update rather than here.
	/// </summary>
	void OnEnable()
	{
		me = this;
		ResetToDefault();
		ReadConfig();
		todoSetControls = true;
	}

	/// <summary>
	/// Cleared after the first Update, which restores unit scale and deactivates the object;
	/// OnEnable has already loaded the config by then.
	/// </summary>
	bool todoFirstLoad = true;
	bool todoSetControls;

	void Update()
	{
		// Widgets are refreshed before the first-load hide, so they already match the config when
		// the menu is first opened.
		if (todoSetControls)
		{
			SetControlsFromOptions();
			todoSetControls = false;
		}
		if (todoFirstLoad)
		{
			transform.localScale = Vector3.one;
			gameObject.SetActive(false);
			todoFirstLoad = false;
			return;
		}

		// While the apply countdown runs, Escape is ignored; reaching zero applies, saves and
		// closes in one step.
		if (timer > 0)
		{
			timer -= Time.unscaledDeltaTime;
			if (timer <= 0)
			{
				ApplyAndSave();
				splash.SetActive(false);
			}
			return;
		}

		// Escape discards unapplied edits through Cancel.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			Cancel();
		}
	}

	/// <summary>
	/// Each option element's name attribute selects one field; unknown names are ignored and a
	/// missing file leaves current values in place. Security, XML and invalid-operation errors are
	/// only logged, and any values read before the error are kept.
	/// </summary>
	public static void ReadConfig()
	{
		if (!File.Exists(Application.persistentDataPath + "/config.xml"))
			return;
		
		try
		{
			using (XmlReader reader = XmlReader.Create(Application.persistentDataPath + "/config.xml"))
			{
				// ti and pid are scratch integers shared by all cases; int.TryParse sets its
				// output to 0 when parsing fails, so an unreadable number is clamped from 0, e.g.
				// a bad volume becomes 0 and a bad mouse sensitivity becomes 0.01.
				int ti = 0;
				int pid = 0;

				while (reader.ReadToFollowing("option"))
				{
					switch (reader.GetAttribute("name"))
					{
						case "shadows":
							valueToBool(reader.GetAttribute("value"), ref shadows);
							break;
						case "vsync":
							valueToBool(reader.GetAttribute("value"), ref vsync);
							break;
						case "antialiasing":
							valueToBool(reader.GetAttribute("value"), ref aa);
							break;
						case "bulletshells":
							ti = shells;
							int.TryParse(reader.GetAttribute("value"), out ti);
							// Out-of-range values are pulled into 0 to 2, e.g. 5 becomes 2 and -1
							// becomes 0.
							shells = Mathf.Clamp(ti, 0, 2);
							break;
						case "colorblind":
							valueToBool(reader.GetAttribute("value"), ref colorblind);
							break;
						case "volume":
							// Volume is stored as a whole percentage: 75 becomes 0.75, and values
							// outside 0 to 100 are clamped first.
							ti = Mathf.RoundToInt(vol * 100);
							int.TryParse(reader.GetAttribute("value"), out ti);
							vol = Mathf.Clamp(ti, 0, 100) * 0.01f;
							break;
						case "music":
							valueToBool(reader.GetAttribute("value"), ref music);
							break;
						case "voices":
							valueToBool(reader.GetAttribute("value"), ref voices);
							break;
						case "filters":
							valueToBool(reader.GetAttribute("value"), ref filters);
							break;
						case "switchonpickup":
							valueToBool(reader.GetAttribute("value"), ref wpnswitch);
							break;
						case "mouseSensitivity":
							// Sensitivity is stored in hundredths: 200 becomes 2.0, and the clamp
							// keeps it between 0.01 and 100.
							ti = Mathf.RoundToInt(MouseLook.mouseSensitivity * 100);
							int.TryParse(reader.GetAttribute("value"), out ti);
							MouseLook.mouseSensitivity = Mathf.Clamp(ti, 1, 10000) * 0.01f;
							break;
						case "joySensitivity":
							// Joypad sensitivity uses the same hundredths but is limited to 0.01
							// to 1, e.g. 10 becomes 0.1.
							ti = Mathf.RoundToInt(MouseLook.joySensitivity * 100);
							int.TryParse(reader.GetAttribute("value"), out ti);
							MouseLook.joySensitivity = Mathf.Clamp(ti, 1, 100) * 0.01f;
							break;
						case "lastmap":
							lastMap = reader.GetAttribute("value");
							break;
						case "lastmode":
							ti = lastMode;
							int.TryParse(reader.GetAttribute("value"), out ti);
							lastMode = Mathf.Clamp(ti, 0, 1);
							break;
						case "lastplaytime":
							ti = lastTimeLim;
							int.TryParse(reader.GetAttribute("value"), out ti);
							// Time limits and bot counts are bounded by the limits MainMenu and
							// AITestDialog accept.
							lastTimeLim = Mathf.Clamp(ti, MainMenu.playTimeMin, MainMenu.playTimeMax);
							break;
						case "lastbotcount":
							ti = lastBotCount;
							int.TryParse(reader.GetAttribute("value"), out ti);
							lastBotCount = Mathf.Clamp(ti, AITestDialog.acceptMin, AITestDialog.acceptMax);
							break;
						case "lastbotlevel":
							ti = lastBotDiff;
							int.TryParse(reader.GetAttribute("value"), out ti);
							// Clamped to a valid index into AIAimer.diffDutyCycles, so difficulty
							// can never exceed the table.
							lastBotDiff = Mathf.Clamp(ti, 0, AIAimer.diffDutyCycles.Length - 1);
							break;
						case "lastmap2d":
							lastMap2d = reader.GetAttribute("value");
							break;
						case "lastmode2d":
							ti = lastMode2d;
							int.TryParse(reader.GetAttribute("value"), out ti);
							lastMode2d = Mathf.Clamp(ti, 0, 1);
							break;
						case "lastplaytime2d":
							ti = lastTimeLim2d;
							int.TryParse(reader.GetAttribute("value"), out ti);
							lastTimeLim2d = Mathf.Clamp(ti, MainMenu.playTimeMin, MainMenu.playTimeMax);
							break;
						case "lastbotcount2d":
							ti = lastBotCount2d;
							int.TryParse(reader.GetAttribute("value"), out ti);
							lastBotCount2d = Mathf.Clamp(ti, AITestDialog.acceptMin, AITestDialog.acceptMax);
							break;
						case "lastbotlevel2d":
							ti = lastBotDiff2d;
							int.TryParse(reader.GetAttribute("value"), out ti);
							lastBotDiff2d = Mathf.Clamp(ti, 0, AIAimer.diffDutyCycles.Length - 1);
							break;
						case "lastplayercount2d":
							ti = lastPlayerCount;
							int.TryParse(reader.GetAttribute("value"), out ti);
							lastPlayerCount = Mathf.Clamp(ti, 1, maxLocalPlayers);
							break;
						case "lastp1standardcontrols":
							valueToBool(reader.GetAttribute("value"), ref lastP1controls);
							break;
						case "axis":
							{
								// A binding is stored only if JoypadConfig accepts the value and
								// both the player and index attributes parse into range; otherwise
								// the element is skipped and the current binding stays.
								if (!JoypadConfig.isValidAxis(reader.GetAttribute("value")))
									break;
								ti = -1;
								int.TryParse(reader.GetAttribute("player"), out ti);
								pid = -1;
								int.TryParse(reader.GetAttribute("index"), out pid);
								if (ti >= 0 && ti < maxLocalPlayers && pid >= 0 && pid < JoypadConfig.axisNames.Length)
									JoypadConfig.axis[ti][pid] = reader.GetAttribute("value");
							}
							break;
						case "axisInvert":
							{
								ti = -1;
								int.TryParse(reader.GetAttribute("player"), out ti);
								pid = -1;
								int.TryParse(reader.GetAttribute("index"), out pid);
								if (ti >= 0 && ti < maxLocalPlayers && pid >= 0 && pid < JoypadConfig.axisNames.Length)
								{
									bool inv = false;
									valueToBool(reader.GetAttribute("value"), ref inv);
									// Inverted axes store -1 and normal ones +1; any value other
									// than true or false leaves inv false, so the axis becomes
									// normal.
									JoypadConfig.axisFlip[ti][pid] = (inv ? -1 : 1);
								}
							}
							break;
						case "button":
							{
								if (!JoypadConfig.isValidButton(reader.GetAttribute("value")))
									break;
								ti = -1;
								int.TryParse(reader.GetAttribute("player"), out ti);
								pid = -1;
								int.TryParse(reader.GetAttribute("index"), out pid);
								if (ti >= 0 && ti < maxLocalPlayers && pid >= 0 && pid < JoypadConfig.buttonNames.Length)
									JoypadConfig.btn[ti][pid] = reader.GetAttribute("value");
							}
							break;
						case "name2d":
							ti = -1;
							int.TryParse(reader.GetAttribute("player"), out ti);
							if (ti >= 0 && ti < maxLocalPlayers)
								lastNames2d[ti] = reader.GetAttribute("value");
							break;
						case "name3d":
							lastName = reader.GetAttribute("value");
							break;
						case "team2d":
							pid = -1;
							int.TryParse(reader.GetAttribute("player"), out pid);
							if (pid >= 0 && pid < maxLocalPlayers)
							{
								// Team parsing uses the same per-player range check, and the
								// result is clamped to team 1 or 2.
								ti = lastTeams2d[pid];
								int.TryParse(reader.GetAttribute("value"), out ti);
								lastTeams2d[pid] = Mathf.Clamp(ti, 1, 2);
							}
							break;
						case "mapsPath":
							customMapsPath = reader.GetAttribute("value");
							// The new maps path takes effect in MapSaveLoad immediately, not only
							// on apply.
							MapSaveLoad.SetPath(customMapsPath);
							break;
						case "mapeditName":
							mapeditName = reader.GetAttribute("value");
							break;
						case "mapeditEmail":
							mapeditEmail = reader.GetAttribute("value");
							break;
					}
				}
			}
		} catch (System.Security.SecurityException e) {
			Debug.Log(e);
		} catch (XmlException e) {
			Debug.Log(e);
		} catch (System.InvalidOperationException e) {
			Debug.Log(e);
		}
	}

	/// <summary>
	/// Shows the splash and starts the countdown that Update finishes by calling ApplyAndSave;
	/// calling it again restarts the full delay.
	/// </summary>
	public void DeferredApply()
	{
		splash.SetActive(true);
		timer = delay;
	}

	/// <summary>
	/// The order matters: statics must be copied from the widgets before SaveConfig writes them,
	/// and Close runs only after the file is written.
	/// </summary>
	void ApplyAndSave()
	{
		GetOptionsFromControls();
		SaveConfig();
		Close();
	}

	/// <summary>
	/// Pushes the statics into the menu widgets and does nothing without an instance; ChangeShells
	/// and ChangeVol are called directly so shells and AudioListener.volume follow the widgets.
	/// </summary>
	public static void SetControlsFromOptions()
	{
		if (!me)
			return;
		
		me.o_shadows.setChecked(shadows, true);
		me.o_vsync.setChecked(vsync, true);
		me.o_aa.setChecked(aa, true);
		me.o_shells.value = shells;
		me.ChangeShells();
		me.o_colorblind.setChecked(colorblind, true);
		me.o_vol.value = vol;
		me.ChangeVol();
		me.o_music.setChecked(music, true);
		me.o_voices.setChecked(voices, true);
		me.o_filters.setChecked(filters, true);
		me.o_wpnswitch.setChecked(wpnswitch, true);
		// Sensitivity sliders hold square roots, e.g. a mouse sensitivity of 2 shows as about
		// 1.414 and the joypad default of 0.1 as about 0.316.
		me.o_mouse.value = Mathf.Sqrt(MouseLook.mouseSensitivity);
		me.o_joy.value = Mathf.Sqrt(MouseLook.joySensitivity);
	}

	/// <summary>
	/// Reverse of SetControlsFromOptions: copies every widget into its static and squares the
	/// sensitivity sliders back.
	/// </summary>
	public static void GetOptionsFromControls()
	{
		if (!me)
			return;
		
		shadows = me.o_shadows.isChecked;
		vsync = me.o_vsync.isChecked;
		aa = me.o_aa.isChecked;
		shells = me.o_shells.value;
		colorblind = me.o_colorblind.isChecked;
		vol = me.o_vol.value;
		music = me.o_music.isChecked;
		voices = me.o_voices.isChecked;
		filters = me.o_filters.isChecked;
		wpnswitch = me.o_wpnswitch.isChecked;
		// Squaring gives finer steps at low sensitivity: a slider at 1.414 yields about 2.
		MouseLook.mouseSensitivity = Mathf.Pow(me.o_mouse.value, 2);
		MouseLook.joySensitivity = Mathf.Pow(me.o_joy.value, 2);
	}

	/// <summary>
	/// Rewrites config.xml from the statics as one options root of tab-indented option elements,
	/// one attribute per line. Only InvalidOperationException is caught and logged.
	/// </summary>
	public static void SaveConfig()
	{
		XmlWriterSettings settings = new XmlWriterSettings();
		settings.Indent = true;
		settings.IndentChars = "\t";
		settings.NewLineOnAttributes = true;
		try
		{
			using (XmlWriter writer = XmlWriter.Create(Application.persistentDataPath + "/config.xml", settings)) {
				writer.WriteStartElement("options");

				writeBool(writer, "shadows", shadows);
				writeBool(writer, "vsync", vsync);
				writeBool(writer, "antialiasing", aa);
				writeInt(writer, "bulletshells", shells);
				writeBool(writer, "colorblind", colorblind);
				// Floats are saved as rounded hundredths, so a volume of 0.756 is written as 76
				// and reads back as 0.76.
				writeInt(writer, "volume", Mathf.RoundToInt(vol * 100));
				writeBool(writer, "music", music);
				writeBool(writer, "voices", voices);
				writeBool(writer, "filters", filters);
				writeBool(writer, "switchonpickup", wpnswitch);
				writeInt(writer, "mouseSensitivity", Mathf.RoundToInt(MouseLook.mouseSensitivity * 100));
				writeInt(writer, "joySensitivity", Mathf.RoundToInt(MouseLook.joySensitivity * 100));

				writeString(writer, "lastmap", lastMap);
				writeInt(writer, "lastmode", lastMode);
				writeInt(writer, "lastplaytime", lastTimeLim);
				writeInt(writer, "lastbotcount", lastBotCount);
				writeInt(writer, "lastbotlevel", lastBotDiff);
				writeString(writer, "lastmap2d", lastMap2d);
				writeInt(writer, "lastmode2d", lastMode2d);
				writeInt(writer, "lastplaytime2d", lastTimeLim2d);
				writeInt(writer, "lastbotcount2d", lastBotCount2d);
				writeInt(writer, "lastbotlevel2d", lastBotDiff2d);
				writeInt(writer, "lastplayercount2d", lastPlayerCount);
				writeBool(writer, "lastp1standardcontrols", lastP1controls);
				// For each player it writes name and team, then every axis with its invert flag,
				// then every button, indexed by position in JoypadConfig's name arrays.
				for (int p = 0; p < maxLocalPlayers; p++)
				{
					writePlayerInfo(writer, "name2d", p, lastNames2d[p]);
					writePlayerInfo(writer, "team2d", p, lastTeams2d[p].ToString());

					for (int i = 0; i < JoypadConfig.axisNames.Length; i++)
					{
						writeControl(writer, "axis", p, i, JoypadConfig.axis[p][i]);
						writeControlBool(writer, "axisInvert", p, i, JoypadConfig.axisFlip[p][i] < 0);
					}
					for (int i = 0; i < JoypadConfig.buttonNames.Length; i++)
						writeControl(writer, "button", p, i, JoypadConfig.btn[p][i]);
				}
				writeString(writer, "name3d", lastName);
				writeString(writer, "mapsPath", customMapsPath);
				writeString(writer, "mapeditName", mapeditName);
				writeString(writer, "mapeditEmail", mapeditEmail);

				writer.WriteEndElement();
				writer.Flush();
			}
		} catch (System.InvalidOperationException e) {
			Debug.Log(e);
		}
	}

	/// <summary>
	/// Restores every default except mapeditName and mapeditEmail; it reads me, so an Options
	/// instance must already be registered.
	/// </summary>
	public static void ResetToDefault()
	{
		shadows = true;
		vsync = false;
		aa = true;
		shells = 2; // 0 = off, 1 = ejector only, 2 = on
		colorblind = false;
		vol = 0.75f;
		music = true;
		voices = true;
		filters = true;
		wpnswitch = true;
		MouseLook.mouseSensitivity = 2f;
		MouseLook.joySensitivity = 0.1f;
		lastMap = string.Empty;
		lastMode = 0;
		lastTimeLim = 10;
		lastBotCount = 5;
		lastBotDiff = 0;
		lastMap2d = string.Empty;
		lastMode2d = 0;
		lastTimeLim2d = 10;
		lastBotCount2d = 5;
		lastBotDiff2d = 0;
		lastPlayerCount = 1;
		lastP1controls = true;
		for (int i = 0; i < lastNames2d.Length; i++)
		{
			lastNames2d[i] = "Player " + (i + 1);
			// Teams alternate: players 1 and 3 on team 1, players 2 and 4 on team 2.
			lastTeams2d[i] = (i % 2) + 1;
		}
		lastName = "Player";
		customMapsPath = "./maps/";
		// The joypad bindings are reinitialised only when an instance has a JoypadConfig assigned.
		if (me.joyconfig)
			me.joyconfig.Init();
	}

	/// <summary>
	/// Discards unapplied edits by rebuilding state in order: defaults, then the saved file, then
	/// the widgets, then closing.
	/// </summary>
	public void Cancel()
	{
		ResetToDefault();
		ReadConfig();
		SetControlsFromOptions();
		Close();
	}

	/// <summary>
	/// Shows the menu object and hides this options object.
	/// </summary>
	public void Close()
	{
		menu.SetActive(true);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Every writer emits one option element with name and value attributes, the shape ReadConfig
	/// scans for; the control writers also add player and index.
	/// </summary>
	public static void writeBool (XmlWriter w, string name, bool value)
	{
		w.WriteStartElement("option");
		w.WriteAttributeString("name", name);
		if (value)
			w.WriteAttributeString("value", b_true);
		else
			w.WriteAttributeString("value", b_false);
		w.WriteEndElement();
	}
	public static void writeString (XmlWriter w, string name, string value)
	{
		w.WriteStartElement("option");
		w.WriteAttributeString("name", name);
		w.WriteAttributeString("value", value);
		w.WriteEndElement();
	}
	public static void writeInt (XmlWriter w, string name, int value)
	{
		w.WriteStartElement("option");
		w.WriteAttributeString("name", name);
		w.WriteAttributeString("value", value.ToString());
		w.WriteEndElement();
	}
	public static void writeControl (XmlWriter w, string name, int pid, int ind, string value)
	{
		w.WriteStartElement("option");
		w.WriteAttributeString("name", name);
		w.WriteAttributeString("player", pid.ToString());
		w.WriteAttributeString("index", ind.ToString());
		w.WriteAttributeString("value", value);
		w.WriteEndElement();
	}
	public static void writeControlBool (XmlWriter w, string name, int pid, int ind, bool value)
	{
		w.WriteStartElement("option");
		w.WriteAttributeString("name", name);
		w.WriteAttributeString("player", pid.ToString());
		w.WriteAttributeString("index", ind.ToString());
		if (value)
			w.WriteAttributeString("value", b_true);
		else
			w.WriteAttributeString("value", b_false);
		w.WriteEndElement();
	}
	public static void writePlayerInfo (XmlWriter w, string name, int pid, string value)
	{
		w.WriteStartElement("option");
		w.WriteAttributeString("name", name);
		w.WriteAttributeString("player", pid.ToString());
		w.WriteAttributeString("value", value);
		w.WriteEndElement();
	}

	/// <summary>
	/// Only the exact strings true and false change store and return true; any other string leaves
	/// store untouched and returns false.
	/// </summary>
	public static bool valueToBool (string val, ref bool store)
	{
		if (val.Equals(b_true))
		{
			store = true;
			return true;
		} else if (val.Equals(b_false)) {
			store = false;
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Acts on the inverse of the checkbox's current state: soft sun shadows when it reports
	/// unchecked, none when checked.
	/// </summary>
	public void ToggleSun()
	{
		if (!o_shadows.isChecked)
		{
			Globals.me.sun.shadows = LightShadows.Soft;
		} else {
			Globals.me.sun.shadows = LightShadows.None;
		}
	}

	/// <summary>
	/// Same inverse reading as ToggleSun: vSyncCount 1 when unchecked, 0 when checked.
	/// </summary>
	public void ToggleVsync()
	{
		if (!o_vsync.isChecked)
		{
			QualitySettings.vSyncCount = 1;
		} else {
			QualitySettings.vSyncCount = 0;
		}
	}

	/// <summary>
	/// Selects 2x multisampling when the box reports unchecked, and turns antialiasing off when it
	/// reports checked.
	/// </summary>
	public void ToggleAA()
	{
		if (!o_aa.isChecked)
		{
			QualitySettings.antiAliasing = 2;
		} else {
			QualitySettings.antiAliasing = 0;
		}
	}

	public void ChangeShells()
	{
		shells = o_shells.value;
	}

	public void ToggleColorBlind()
	{
		// After colorblind changes, every soldier is recoloured and both the player UI and the
		// team score display refresh their colour mode.
		colorblind = !o_colorblind.isChecked;
		foreach (Soldier s in Soldier.list)
			s.anim.Recolor();
		PlayerUI.UpdateColorMode();
		ScoreTDM.UpdateColorMode();
	}

	public void ChangeVol()
	{
		vol = o_vol.value;
		// Applied at once to the global listener, so the new level is audible before the settings
		// are saved.
		AudioListener.volume = vol;
	}
	public void ToggleMusic()
	{
		// Music.SetActivated ignores a state it already has, so repeated calls with the same value
		// do nothing.
		if (!o_music.isChecked)
		{
			Music.SetActivated(true);
		} else {
			Music.SetActivated(false);
		}
	}

	public void ToggleVoices()
	{
		voices = !o_voices.isChecked;
	}

	public void ToggleFilters()
	{
		filters = !o_filters.isChecked;
		// Index 0 of optionSoundSource is used with filters on and index 1 with them off.
		if (filters)
			Globals.me.defaultSoundSource = Globals.me.optionSoundSource[0];
		else
			Globals.me.defaultSoundSource = Globals.me.optionSoundSource[1];
	}

	public void ToggleSwitchOnPickup()
	{
		wpnswitch = !o_wpnswitch.isChecked;
	}

	/// <summary>
	/// For example, a slider value of 0.5 gives a sensitivity of 0.25.
	/// </summary>
	public void ChangeMouseSens()
	{
		//square the value again
		MouseLook.mouseSensitivity = Mathf.Pow(o_mouse.value, 2);
	}

	/// <summary>
	/// A slider value of about 0.316 gives 0.1, the joypad default.
	/// </summary>
	public void ChangeJoySens()
	{
		MouseLook.joySensitivity = Mathf.Pow(o_joy.value, 2);
	}
}
