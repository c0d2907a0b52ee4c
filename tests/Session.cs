using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

// Starts the program as the host does, in a folder of its own with a copy of the shipped maps, and
// drives it with the host's typed commands.
public sealed class Session {
	public readonly string folder = Path.Combine(Path.GetTempPath(), "session-" + Guid.NewGuid().ToString("N"));

	public static Session Start(params string[] args) {
		var s = new Session();
		string maps = Path.Combine(s.folder, "maps");
		Directory.CreateDirectory(maps);
		foreach (string f in Directory.GetFiles(Path.Combine(RepoRoot(), "maps"))) File.Copy(f, Path.Combine(maps, Path.GetFileName(f)));
		EngineLoop.Reset();
		ResetStatics();
		UnityEngine.Random.InitState(1);
		Application.dataPath = s.folder;
		MapSaveLoad.SetPath(maps + "/");
		string[] all = new string[args.Length + 2];
		all[0] = "--data"; all[1] = Path.Combine(s.folder, "data");
		args.CopyTo(all, 2);
		Program.Start(all);
		return s;
	}

	// The game's static fields as a new process has them: kept at the first start, put back at each.
	static List<KeyValuePair<FieldInfo, object>> fresh;
	static void ResetStatics() {
		if (fresh == null) {
			fresh = new List<KeyValuePair<FieldInfo, object>>();
			foreach (Type t in typeof(Globals).Assembly.GetTypes())
				if (!t.IsGenericTypeDefinition && !t.IsDefined(typeof(CompilerGeneratedAttribute), false))
					foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
						if (!f.IsLiteral && !f.IsInitOnly) fresh.Add(new KeyValuePair<FieldInfo, object>(f, Copy(f.GetValue(null))));
		}
		foreach (var p in fresh) p.Key.SetValue(null, Copy(p.Value));
	}
	static object Copy(object v) {
		if (v is Array a) {
			var c = (Array)a.Clone();
			for (int i = 0; i < c.Length && a.Rank == 1; i++) c.SetValue(Copy(c.GetValue(i)), i);
			return c;
		}
		if (v is IList l && v.GetType().IsGenericType) { var c = (IList)Activator.CreateInstance(v.GetType()); foreach (object e in l) c.Add(e); return c; }
		if (v is IDictionary d) { var c = (IDictionary)Activator.CreateInstance(v.GetType()); foreach (DictionaryEntry e in d) c.Add(e.Key, e.Value); return c; }
		return v;
	}

	// The checkout: where this file was compiled, else above the test binaries.
	static string RepoRoot([CallerFilePath] string here = "") {
		string d = Path.GetDirectoryName(Path.GetDirectoryName(here));
		if (File.Exists(Path.Combine(d, "Game.slnx"))) return d;
		for (d = AppContext.BaseDirectory; !File.Exists(Path.Combine(d, "Game.slnx")); d = Path.GetDirectoryName(d)) { }
		return d;
	}

	// Runs the commands, one a line, and returns what they printed.
	public string Run(string commands) {
		var output = new StringWriter();
		foreach (string line in commands.Split('\n')) Program.Run(line.Trim(), output);
		return output.ToString();
	}

	public string Show() { return Run("show"); }
}
