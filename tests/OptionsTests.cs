/*
 * Drives the options screen and the gamepad config dialog through scripted sessions, then checks
 * both the live static state (Options, JoypadConfig, AudioListener, Music) and what landed in the
 * session's config.xml. Saved is the shared reader of that file. Order matters in each test: a
 * change takes effect at once while the dialog is open, but it reaches the file only after OK's
 * splash delay or on Start. A later Session.Start with the same data folder reads the file back.
 * The last two tests call ReadConfig and the validity checks directly, with no menus.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

// Options and gamepad configuration, and the rules their config.xml rests on.
public class OptionsTests {
	// The value of an option in the session's config.xml (player and index for bindings), or null.
	static string Saved(Session s, string name, int player = -1, int index = -1) {
		// A missing file gives null, which the tests use to show that nothing has been written
		// yet.
		string path = Path.Combine(s.folder, "data", "config.xml");
		if (!File.Exists(path)) return null;
		// A negative player or index means that attribute is not compared; otherwise it must match
		// as text, so player 1 matches player='1'. The first match's value comes back, or null
		// when there is no match.
		return XDocument.Load(path).Root.Elements("option").Where(o => (string)o.Attribute("name") == name
			&& (player < 0 || (string)o.Attribute("player") == player.ToString()) && (index < 0 || (string)o.Attribute("index") == index.ToString()))
			.Select(o => (string)o.Attribute("value")).FirstOrDefault();
	}

	/// <summary>
	/// Toggles and the slider act immediately; OK saves after a splash, Escape and Cancel put back
	/// what was last saved.
	/// </summary>
	[Fact]
	public void OptionsTakeEffectApplyOnOkAndRestoreOnEscapeOrCancel() {
		Session s = Session.Start();
		s.Run("wait 5\nbutton Canvas/MainMenu/Options\nwait 0.2");
		Assert.Contains("Canvas/Options/Shells/Label: On", s.Show());
		s.Run("button Canvas/Options/ColorBlind\nbutton Canvas/Options/Music\nbutton Canvas/Options/Filters\nslide Canvas/Options/Volume 0.3\nbutton Canvas/Options/Shells/Ejector");
		// ColorBlind swaps the blue team board's sprite for the first gray one.
		Assert.Same(PlayerUI.me.graySprite[0], PlayerUI.me.boardTDM.transform.Find("blue").GetComponent<UnityEngine.UI.Image>().sprite);	// team board recoloured
		Assert.False(Music.me.gameObject.activeSelf);
		// Toggling Filters moves the default sound source to the second option source.
		Assert.Same(Globals.me.optionSoundSource[1], Globals.me.defaultSoundSource);
		Assert.Equal(0.3f, AudioListener.volume, 3);
		Assert.Contains("Canvas/Options/Splash/Text: Applying...", s.Run("button Canvas/Options/OK\nwait 0.05\nshow"));
		Assert.Null(Saved(s, "volume"));	// only after the splash delay
		string shown = s.Run("wait 0.3\nshow");
		Assert.DoesNotContain("Canvas/Options/", shown);
		Assert.Contains("Canvas/MainMenu/Play3D/Text: Play", shown);
		// The volume slider's 0.3 is stored as 30, and pressing Shells/Ejector stores bulletshells
		// as 1, shown later as "Ejector only".
		Assert.Equal(("true", "30", "false", "false", "1"), (Saved(s, "colorblind"), Saved(s, "volume"), Saved(s, "music"), Saved(s, "filters"), Saved(s, "bulletshells")));

		// Escape throws away changes: the saved options come back.
		s.Run("button Canvas/MainMenu/Options\nwait 0.2\nbutton Canvas/Options/Voices\nbutton Canvas/Options/Music\nbutton Canvas/Options/Shells/Off\nkey Escape\nwait 0.1");
		// Voices and Shells/Off were changed before Escape, yet the saved values (voices on,
		// shells 1, music off) come back.
		Assert.True(Options.voices);
		Assert.False(Music.me.gameObject.activeSelf);
		Assert.Equal(1, Options.shells);
		Assert.Contains("Canvas/MainMenu/Play3D/Text: Play", s.Show());

		// From the pause menu (in the editor), Cancel comes back to the pause menu with the saved options.
		s.Run("button Canvas/MainMenu/MapEditor\nwait 1\nkey Escape\nwait 0.2\nbutton Canvas/PauseMenu/menu/Options\nwait 0.2");
		Assert.Contains("Canvas/Options/Shells/Label: Ejector only", s.Show());
		s.Run("slide Canvas/Options/Volume 1\nbutton Canvas/Options/ColorBlind\nbutton Canvas/Options/Cancel\nwait 0.1");
		// The slider was moved to 1 and ColorBlind toggled, but Cancel restores the saved 0.3 and
		// colorblind true.
		Assert.Equal(0.3f, AudioListener.volume, 3);
		Assert.True(Options.colorblind);
		Assert.Contains("Canvas/PauseMenu/menu/Options/Text: Options", s.Show());

		// The next start of the program applies the saved options.
		Session.Start("--data", Path.Combine(s.folder, "data")).Run("wait 5");
		// The new session reads the same data folder, so music starts off as saved.
		Assert.False(Music.me.gameObject.activeSelf);
	}

	[Fact]
	public void GamepadBindingsAreLearnedSavedAndDriveThePlayer() {
		Session s = Session.Start();
		// A 2D map: a floor and two spawn points.
		using (var w = new BinaryWriter(File.Create(Path.Combine(s.folder, "maps", "pad.ssm2d")))) {
			w.Write("SSV103");
			foreach (int v in new[] { 0, 0, 1, -20, -2, -3, 20, 0, 3, 2, -6, 1, 0, 0, 6, 1, 0, 0 }) w.Write(v);
			w.Write((byte)0);
		}
		// Choosing Gamepad2 opens the config dialog for player 2, starting at the first axis
		// entry.
		s.Run("wait 5\nbutton Canvas/MainMenu/Play2D\nwait 0.2\ntype Canvas/MainMenu/Setup2D/Bots 0\nbutton Canvas/MainMenu/Setup2D/Maps/pad.ssm2d\n" +
			"button Canvas/MainMenu/Setup2D/Players2\nbutton Canvas/MainMenu/Setup2D/Gamepad2\nwait 0.1");
		string shown = s.Show();
		Assert.Contains("Canvas/JoypadConfig/Title: Gamepad config for Player 2", shown);
		Assert.Contains("Canvas/JoypadConfig/Name: Horizontal", shown);
		// Holding an axis fills the press bar; after about half a second it is learned and the
		// dialog moves to Vertical. A negative direction records axisFlip -1, later saved as
		// axisInvert true.
		s.Run("axis J2A3 -1\nwait 0.1");
		Assert.True(GameObject.Find("Canvas/JoypadConfig/PressBar/Fill").transform.localScale.x > 0.1f);
		shown = s.Run("wait 0.4\naxis J2A3 0\nwait 0.1\nshow");
		Assert.Contains("Canvas/JoypadConfig/Name: Vertical", shown);
		// Three Next presses step past the remaining axis entries to the first button entry, Fire.
		shown = s.Run("button Canvas/JoypadConfig/Next\nbutton Canvas/JoypadConfig/Next\nbutton Canvas/JoypadConfig/Next\nshow");
		Assert.Contains("Canvas/JoypadConfig/Prompt: Press Button for:", shown);
		Assert.Contains("Canvas/JoypadConfig/Name: Fire", shown);
		shown = s.Run("hold \"joystick 2 button 5\"\nwait 0.5\nrelease \"joystick 2 button 5\"\nwait 0.1\nshow");
		Assert.Contains("Canvas/JoypadConfig/Name: Jump", shown);
		Assert.Contains("Canvas/JoypadConfig/Name: Fire", s.Run("button Canvas/JoypadConfig/Prev\nshow"));
		Assert.DoesNotContain("Canvas/PauseMenu/", s.Run("key Escape\nwait 0.1\nshow"));	// Escape closes only the dialog
		// Player 2 is index 1 and its first axis is index 0.
		Assert.Null(Saved(s, "axis", 1, 0));	// not saved on the title screen
		Assert.Equal((-1f, "joystick 2 button 5"), (JoypadConfig.axisFlip[1][0], JoypadConfig.btn[1][0]));

		// Start saves them with the menu's choices; in the match the learned Fire button respawns player 2.
		s.Run("button Canvas/MainMenu/Setup2D/Start\nwait 5");
		// Start writes the learned J2A3 (inverted) and button 5 for player 2 into the file.
		Assert.Equal(("J2A3", "true", "joystick 2 button 5"), (Saved(s, "axis", 1, 0), Saved(s, "axisInvert", 1, 0), Saved(s, "button", 1, 0)));
		Assert.Contains("Canvas/Match/Respawn2: <size=30>Fire to respawn</size>", s.Show());
		s.Run("hold \"joystick 2 button 5\"\nwait 0.1\nrelease \"joystick 2 button 5\"");
		Assert.False(Soldier.localPlayer[1].deadState);

		// From the pause menu in a match: Escape closes the dialog, the pause menu stays and saves.
		s.Run("key Escape\nwait 0.1\nbutton Canvas/PauseMenu/controls2d/P2/Configure\nwait 0.1\naxis J3A2 1\nwait 0.5\naxis J3A2 0\nwait 0.1\nkey Escape");
		// This time Escape shows a Saving splash and closes only the dialog, leaving the match
		// paused. J3A2 was held positive, so it is saved uninverted.
		shown = s.Show();
		Assert.Contains("Canvas/JoypadSaving/Text: Saving...", shown);
		Assert.Contains("Canvas/PauseMenu/text: Match paused", shown);
		Assert.DoesNotContain("Canvas/JoypadConfig/", shown);
		Assert.DoesNotContain("Saving...", s.Run("wait 0.3\nshow"));
		Assert.Equal(("J3A2", "false"), (Saved(s, "axis", 1, 0), Saved(s, "axisInvert", 1, 0)));
	}

	[Fact]
	public void ReadConfigClampsValuesAndSkipsUnknownControls() {
		Session s = Session.Start();
		// Unity calls no Awake or Start on a component added to an inactive object, so Init is
		// called by hand before ReadConfig.
		GameObject go = new GameObject("jc");
		go.SetActive(false);
		go.AddComponent<JoypadConfig>().Init();
		// Every entry is out of range, malformed, or aimed at a player or index slot that doesn't
		// exist.
		string[] opts = {
			"name='bulletshells' value='7'", "name='volume' value='250'", "name='mouseSensitivity' value='0'",
			"name='joySensitivity' value='500'", "name='lastplaytime' value='abc'", "name='lastplayercount2d' value='9'",
			"name='lastbotlevel' value='-3'", "name='music' value='yes'", "name='team2d' player='1' value='5'",
			"name='axis' player='0' index='0' value='J5A1'", "name='axis' player='0' index='1' value='J1A29'",
			"name='axis' player='3' index='2' value='J2A28'", "name='axis' player='0' index='9' value='J1A2'",
			"name='axisInvert' player='2' index='3' value='true'",
			"name='button' player='0' index='0' value='joystick 1 button 20'", "name='button' player='1' index='3' value='joystick 2 button 0'",
			"name='button' player='9' index='1' value='joystick 1 button 3'",
		};
		// ReadConfig reads from Application.persistentDataPath, so the file is written there
		// directly.
		File.WriteAllText(Path.Combine(Application.persistentDataPath, "config.xml"), "<options>" + string.Concat(opts.Select(o => "<option " + o + "/>")) + "</options>");
		Options.music = true;
		Options.ReadConfig();
		// Clamped values: shells 7 becomes 2, volume 250 becomes 1, mouse sensitivity 0 is raised
		// to 0.01, and gamepad sensitivity 500 is lowered to 1.
		Assert.Equal((2, 1f, 0.01f, 1f), (Options.shells, Options.vol, MouseLook.mouseSensitivity, MouseLook.joySensitivity));
		// 'abc' is not a number and leaves the time limit at 1. The player count 9 drops to 4, the
		// bot level -3 rises to 0, and team 5 drops to 2.
		Assert.Equal((1, 4, 0, 2), (Options.lastTimeLim, Options.lastPlayerCount, Options.lastBotDiff, Options.lastTeams2d[1]));
		Assert.True(Options.music);	// not a boolean: unchanged
		// J5A1 (a fifth pad), J1A29 (axis past 28) and index 9 are all rejected, so player 1 keeps
		// its default axes.
		Assert.Equal(new[] { "J1A1", "J1A2", "J1A3", "J1A4" }, JoypadConfig.axis[0]);
		// An axis of another pad is accepted, since only its form is checked.
		Assert.Equal("J2A28", JoypadConfig.axis[3][2]);
		Assert.Equal(-1f, JoypadConfig.axisFlip[2][3]);
		// Button 20 is past 19 and is rejected; player index 9 is ignored, so player 1's second
		// button keeps its default too.
		Assert.Equal("joystick 1 button 1", JoypadConfig.btn[0][0]);
		Assert.Equal("joystick 2 button 0", JoypadConfig.btn[1][3]);
		Assert.Equal("joystick 1 button 2", JoypadConfig.btn[0][1]);
	}

	[Fact]
	public void ValidAxesAndButtonsAreThoseOfFourGamepads() {
		// Valid axes run from J1 to J4 and from A1 to A28.
		Assert.True(JoypadConfig.isValidAxis("J1A1") && JoypadConfig.isValidAxis("J4A28"));
		Assert.False(JoypadConfig.isValidAxis("J1A0") || JoypadConfig.isValidAxis("J1A29") || JoypadConfig.isValidAxis("J5A1") || JoypadConfig.isValidAxis("Horizontal"));
		// Buttons as Unity numbers them and GetPressedButton learns them: 0 to 19.
		Assert.True(JoypadConfig.isValidButton("joystick 1 button 0") && JoypadConfig.isValidButton("joystick 4 button 19"));
		Assert.False(JoypadConfig.isValidButton("joystick 1 button 20") || JoypadConfig.isValidButton("joystick 5 button 1") || JoypadConfig.isValidButton("space"));
	}
}
