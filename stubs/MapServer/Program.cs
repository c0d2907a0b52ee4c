// Stand-in for the game's map server: serves one folder on 127.0.0.1 in the formats that MapRepo
// and MapPublish read. GET maplist.php lists the folder's maps, GET uploads/NAME sends one, and
// POST mapupload.php stores an uploaded map with its creator and date (kept in the folder's
// creators.txt). Usage: dotnet run --project stubs/MapServer -- PORT FOLDER
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class MapServer {
	const string Creators = "creators.txt";

	public static void Main(string[] args) { Start(int.Parse(args[0]), args[1]).WaitForShutdown(); }

	// Starts serving the folder at http://127.0.0.1:PORT/.
	public static WebApplication Start(int port, string folder) {
		Directory.CreateDirectory(folder);
		WebApplicationBuilder builder = WebApplication.CreateBuilder();
		builder.Logging.ClearProviders();
		WebApplication app = builder.Build();
		app.Urls.Add("http://127.0.0.1:" + port);
		app.MapGet("/maplist.php", () => List(folder));
		app.MapGet("/uploads/{name}", (string name) =>
			IsMapName(name) && File.Exists(Path.Combine(folder, name))
				? Results.File(Path.GetFullPath(Path.Combine(folder, name)), "application/octet-stream")
				: Results.NotFound());
		app.MapPost("/mapupload.php", (HttpRequest request) => Upload(request, folder));
		app.StartAsync().Wait();
		return app;
	}

	static bool IsMapName(string name) {
		return !string.IsNullOrEmpty(name) && name == Path.GetFileName(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
			&& name.IndexOf('\\') < 0 && (name.EndsWith(".ssm") || name.EndsWith(".ssm2d")) && !name.StartsWith(".");
	}

	// Each map's creator and Unix date, as uploaded: lines of name, creator, date, tab-separated.
	static Dictionary<string, string[]> ReadCreators(string folder) {
		string path = Path.Combine(folder, Creators);
		var d = new Dictionary<string, string[]>();
		if (File.Exists(path))
			foreach (string line in File.ReadAllLines(path)) { string[] p = line.Split('\t'); if (p.Length == 3) d[p[0]] = p; }
		return d;
	}

	// SVList\COUNT, then per map: file name\creator\date\MD5\size.
	static string List(string folder) {
		Dictionary<string, string[]> creators = ReadCreators(folder);
		var fields = new List<string> { "SVList" };
		string[] maps = Directory.GetFiles(folder).Select(Path.GetFileName).Where(IsMapName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
		fields.Add(maps.Length.ToString());
		foreach (string name in maps) {
			string path = Path.Combine(folder, name);
			byte[] bytes = File.ReadAllBytes(path);
			string creator = creators.TryGetValue(name, out string[] c) ? c[1] : "<unknown>";
			string date = c != null ? c[2] : new DateTimeOffset(File.GetLastWriteTimeUtc(path)).ToUnixTimeSeconds().ToString();
			fields.AddRange(new[] { name, creator.Replace("\\", "/"), date, Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant(), bytes.Length.ToString() });
		}
		return string.Join("\\", fields);
	}

	static async Task<string> Upload(HttpRequest request, string folder) {
		if (!request.HasFormContentType) return "No map file was sent.";
		IFormCollection form = await request.ReadFormAsync();
		IFormFile file = form.Files["userfile"];
		if (file == null || file.Length == 0) return "No map file was sent.";
		if (!IsMapName(file.FileName)) return "Not a map file name: " + file.FileName;
		using (FileStream f = File.Create(Path.Combine(folder, file.FileName))) await file.CopyToAsync(f);
		string creator = ((string)form["uploader"] ?? "").Replace("\t", " ").Replace("\n", " ");
		if (creator.Length == 0) creator = "<unknown>";
		Dictionary<string, string[]> creators = ReadCreators(folder);
		creators[file.FileName] = new[] { file.FileName, creator, DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() };
		File.WriteAllLines(Path.Combine(folder, Creators), creators.Values.Select(p => string.Join("\t", p)));
		return "[SV] Map " + file.FileName + " uploaded. Thank you!";
	}
}
