// The host example: plays the Unity engine's part for the game. It passes the command-line settings
// on, runs frames of the engine stand-in when told to, feeds typed input to it and prints what the
// screen shows. Commands, one a line, from standard input ('#' starts a comment):
//   wait S | key K | hold K | release K | mouse X Y | point X Y Z | click N | down N | up N
//   axis NAME V | button PATH | type PATH TEXT | slide PATH V | show | tree [PATH] | quit
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Program {
	static readonly CultureInfo inv = CultureInfo.InvariantCulture;

	public static int Main(string[] args) {
		Start(args);
		string line;
		while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null) {
			try {
				if (!Run(line, Console.Out)) break;
			} catch (Exception e) { Console.WriteLine("error: " + e.Message); }
		}
		return 0;
	}

	// Applies the command-line settings: --data DIR, --maps-server URL, --seed N, MAP.
	public static void Start(string[] args) {
		string data = "data";
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--data") data = args[++i];
			else if (args[i] == "--maps-server") {
				string url = args[++i].TrimEnd('/') + "/";
				MapRepo.urlList = url + "maplist.php";
				MapRepo.urlMapDir = url + "uploads/";
				MapPublish.urlPublish = url + "mapupload.php";
			} else if (args[i] == "--seed") UnityEngine.Random.InitState(int.Parse(args[++i], inv));
			else Scenes.commandLineMap = args[i];
		}
		Application.persistentDataPath = Path.GetFullPath(data);
		Directory.CreateDirectory(Application.persistentDataPath);
		Scenes.Start();
	}

	// Runs one command; false when it asks to quit.
	public static bool Run(string line, TextWriter output) {
		int hash = line.IndexOf('#');
		if (hash >= 0 && !line.TrimStart().StartsWith("type ")) line = line.Substring(0, hash);
		string[] w = Split(line);
		if (w.Length == 0) return true;
		switch (w[0]) {
			case "wait": Frames(Num(w[1])); break;
			case "key": Input.Press(w[1]); Frames(EngineLoop.FrameTime); Input.Release(w[1]); break;
			case "hold": Input.Press(w[1]); break;
			case "release": Input.Release(w[1]); break;
			case "mouse": Input.mousePosition = new Vector3(Num(w[1]), Num(w[2]), 0); break;
			case "point": {
					Camera cam = Camera.main ?? Camera.allCameras.FirstOrDefault();
					Vector3 s = cam.WorldToScreenPoint(new Vector3(Num(w[1]), Num(w[2]), Num(w[3])));
					Input.mousePosition = new Vector3(s.x, s.y, 0);
					break;
				}
			case "click": Input.Press("mouse " + w[1]); Frames(EngineLoop.FrameTime); Input.Release("mouse " + w[1]); break;
			case "down": Input.Press("mouse " + w[1]); break;
			case "up": Input.Release("mouse " + w[1]); break;
			case "axis": Input.SetAxis(w[1], Num(w[2])); break;
			case "button": { Button b = Get<Button>(w[1]); EngineLoop.Frame(() => b.Press()); break; }
			case "type": { InputField f = Get<InputField>(w[1]); EngineLoop.Frame(() => f.Type(w.Length > 2 ? w[2] : "")); break; }
			case "slide": { Slider s = Get<Slider>(w[1]); EngineLoop.Frame(() => s.value = Num(w[2])); break; }
			case "show": Show(output); break;
			case "tree": Tree(output, w.Length > 1 ? Find(w[1]).transform : null); break;
			case "quit": return false;
			default: output.WriteLine("unknown command: " + w[0]); break;
		}
		return !EngineLoop.QuitRequested;
	}

	// Runs frames of 1/60 s for the given number of seconds.
	public static void Frames(float seconds) {
		int n = Math.Max(1, (int)Math.Round(seconds / EngineLoop.FrameTime));
		for (int i = 0; i < n && !EngineLoop.QuitRequested; i++) EngineLoop.Frame();
	}

	static float Num(string s) { return float.Parse(s, inv); }

	// Words split on spaces; a "quoted text" is one word.
	static string[] Split(string line) {
		var words = new System.Collections.Generic.List<string>();
		var cur = new StringBuilder();
		bool quoted = false, any = false;
		foreach (char c in line) {
			if (c == '"') { quoted = !quoted; any = true; }
			else if (c == ' ' && !quoted) { if (any) words.Add(cur.ToString()); cur.Clear(); any = false; }
			else { cur.Append(c); any = true; }
		}
		if (any) words.Add(cur.ToString());
		return words.ToArray();
	}

	// As GameObject.Find; a name that no child has may also be the text a child shows (a list item).
	static GameObject Find(string path) {
		GameObject go = GameObject.Find(path);
		string[] parts = path.Split('/');
		for (int i = parts.Length - 1; go == null && i > 0; i--) {
			GameObject parent = GameObject.Find(string.Join("/", parts, 0, i));
			Transform t = parent == null ? null : parent.transform;
			for (int j = i; t != null && j < parts.Length; j++) t = Child(t, parts[j]);
			if (t != null) go = t.gameObject;
		}
		if (go == null) throw new ArgumentException("no active object at " + path);
		return go;
	}
	static Transform Child(Transform parent, string name) {
		foreach (Transform c in parent) if (c.gameObject.activeInHierarchy && c.name == name) return c;
		foreach (Transform c in parent) {
			Text t = c.GetComponentInChildren<Text>();
			if (t != null && t.text == name) return c;
		}
		return null;
	}
	static T Get<T>(string path) {
		T c = Find(path).GetComponent<T>();
		if (c == null) throw new ArgumentException("no " + typeof(T).Name + " at " + path);
		return c;
	}

	public static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

	// Every text on screen: its path, then the text.
	public static void Show(TextWriter output) {
		foreach (GameObject root in Roots())
			foreach (Text t in root.GetComponentsInChildren<Text>())
				if (t.enabled && !string.IsNullOrEmpty(t.text)) output.WriteLine(PathOf(t.transform) + ": " + t.text.Replace("\n", " | "));
		foreach (GameObject root in Roots())
			foreach (InputField f in root.GetComponentsInChildren<InputField>())
				output.WriteLine(PathOf(f.transform) + " [field]: " + f.text);
	}

	// The active objects (under the given one) with world position and scale.
	public static void Tree(TextWriter output, Transform under) {
		if (under != null) Tree(output, under, 0);
		else foreach (GameObject root in Roots()) Tree(output, root.transform, 0);
	}
	static void Tree(TextWriter output, Transform t, int depth) {
		if (!t.gameObject.activeInHierarchy) return;
		output.WriteLine(new string(' ', depth * 2) + t.name + " " + t.position + " " + t.lossyScale);
		foreach (Transform ch in t) Tree(output, ch, depth + 1);
	}

	static GameObject[] Roots() { return EngineLoop.Roots().ToArray(); }
}
