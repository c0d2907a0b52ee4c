using System;
using System.IO;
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
		UnityEngine.Random.InitState(1);
		Application.dataPath = s.folder;
		MapSaveLoad.SetPath(maps + "/");
		string[] all = new string[args.Length + 2];
		all[0] = "--data"; all[1] = Path.Combine(s.folder, "data");
		args.CopyTo(all, 2);
		Program.Start(all);
		return s;
	}

	static string RepoRoot() {
		string d = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(d, "Game.slnx"))) d = Path.GetDirectoryName(d);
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
