/*
 * Runs the game's map repository and publish dialog against a local map server from MapServer,
 * started on a free port with a fresh folder, and against an HttpListener that plays back fixed
 * replies. Tests seed the server through Upload and the session's maps folder with Map, then drive
 * the menus by script and read the show output under the Item prefix. The last tests call
 * MapRepo's sort and most-recently-used list code directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

// The map repository and publishing, against the map server stand-in on a free loopback
// port; then the rules they rest on: reading the server's list, the sort orders, the MRU limit.
public class MapRepoTests {
	/// <summary>
	/// Show-output prefixes: Repo for the repository window, Item for each map row in it.
	/// </summary>
	const string Repo = "MapRepo(Clone)/Window/";
	const string Item = "Canvas/" + Repo + "Viewport/content/MapRepoItem(Clone)/";

	static int FreePort() {
		// Port 0 lets the system pick a free port, which is read back and released for the server
		// to bind.
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	static WebApplication Server(out string url, out string folder) {
		int port = FreePort();
		// A new folder per call, so each server starts with no maps.
		folder = Path.Combine(Path.GetTempPath(), "mapserver-" + Guid.NewGuid().ToString("N"));
		url = "http://127.0.0.1:" + port + "/";
		return MapServer.Start(port, folder);
	}

	// A map of the session's own: the shipped title map with a tag appended, so each has its own hash.
	static byte[] Map(Session s, string tag) {
		// Worked: the title map with "arena" or "big" appended differs in bytes, so its MD5
		// differs.
		return File.ReadAllBytes(Path.Combine(s.folder, "maps", "title.title")).Concat(Encoding.ASCII.GetBytes(tag)).ToArray();
	}

	// A session whose maps folder holds only the title map, so that the test's own maps are the local ones.
	static Session Start(params string[] args) {
		Session s = Session.Start(args);
		// The *.ssm* pattern removes both .ssm and .ssm2d maps and keeps title.title.
		foreach (string f in Directory.GetFiles(Path.Combine(s.folder, "maps"), "*.ssm*")) File.Delete(f);
		return s;
	}

	// A server that answers each request with the next text.
	static HttpListener Answers(out string url, params string[] texts) {
		url = "http://127.0.0.1:" + FreePort() + "/";
		var l = new HttpListener();
		l.Prefixes.Add(url);
		l.Start();
		// Each request dequeues the next text; exceptions are ignored, so the loop runs until the
		// listener stops.
		var q = new Queue<string>(texts);
		Task.Run(async () => {
			while (l.IsListening) try {
				HttpListenerContext c = await l.GetContextAsync();
				byte[] b = Encoding.UTF8.GetBytes(q.Dequeue());
				c.Response.OutputStream.Write(b);
				c.Response.Close();
			} catch (Exception) { }
		});
		return l;
	}

	/// <summary>
	/// Lower-case hex MD5 of the file, the form passed to AddMapMeta and AddMRUByHash below.
	/// </summary>
	static string Hash(byte[] b) { return Convert.ToHexString(MD5.HashData(b)).ToLowerInvariant(); }

	static void Upload(string url, string name, byte[] map, string uploader) {
		// The map goes in the userfile part under its file name, the uploader as a text field; the
		// server's reply must start with "[SV] ".
		var form = new MultipartFormDataContent { { new ByteArrayContent(map), "userfile", name }, { new StringContent(uploader), "uploader" } };
		using var client = new HttpClient();
		Assert.StartsWith("[SV] ", client.PostAsync(url + "mapupload.php", form).Result.Content.ReadAsStringAsync().Result);
	}

	static string OpenRepo(Session s) {
		// Three seconds for the menu, then the 3D setup screen and its repository button.
		return s.Run("wait 3\nbutton MainMenu/Play3D\nwait 0.2\nbutton MainMenu/Setup3D/MapRepo\nwait 0.1\nshow");
	}

	[Fact]
	public void RepositoryListsDownloadsAndChoosesMaps() {
		using WebApplication server = Server(out string url, out string folder);
		Session s = Start("--maps-server", url);
		// One local map, then three uploads, the last a 2D map.
		File.WriteAllBytes(Path.Combine(s.folder, "maps", "local.ssm"), Map(s, "local"));
		byte[] arena = Map(s, "arena");
		Upload(url, "arena.ssm", arena, "bob");
		Upload(url, "big.ssm", Map(s, "big"), "carol");
		Upload(url, "flat.ssm2d", Map(s, "flat"), "dave");

		string shown = OpenRepo(s);	// local maps at once
		Assert.Contains(Item + "name: local.ssm", shown);
		Assert.Contains("maplabel: Available maps: 1, To be downloaded: 0", shown);
		Assert.Contains(Item + "size: Very Small, Square Base, Very Short Height (filesize: 3.8 KB)", shown);
		shown = s.Run("wait 2.5\nshow");	// then the server's 3D maps
		// Worked: the local map and the two 3D uploads make 3, of which the 2 uploads are still to
		// be fetched; the 2D upload is left out.
		Assert.Contains("maplabel: Available maps: 3, To be downloaded: 2", shown);
		Assert.Contains(Item + "name: arena.ssm", shown);
		Assert.Contains(Item + "creator: bob", shown);
		Assert.Contains(Item + "status2: NEW - to be downloaded", shown);
		Assert.DoesNotContain("flat.ssm2d", shown);
		// Creators from the server list are kept in mapmeta.xml.
		Assert.Contains("bob", File.ReadAllText(Path.Combine(s.folder, "data", "mapmeta.xml")));

		// Two clicks on a server map download it, byte for byte as uploaded.
		shown = s.Run("button " + Repo + "Viewport/content/arena.ssm\nbutton " + Repo + "Viewport/content/arena.ssm\nwait 0.5\nshow");
		Assert.Contains(Item + "status: Map downloaded.", shown);
		Assert.Equal(arena, File.ReadAllBytes(Path.Combine(s.folder, "maps", "arena.ssm")));
		// While downloading all, the button reads Stop, and it disappears once nothing is left.
		Assert.Contains("downloadall/Text: Stop", s.Run("button " + Repo + "downloadall\nshow"));
		Assert.DoesNotContain("downloadall", s.Run("wait 1\nshow"));
		Assert.True(File.Exists(Path.Combine(s.folder, "maps", "big.ssm")));

		// Two clicks on a local map choose it and close the repository.
		shown = s.Run("button " + Repo + "Viewport/content/local.ssm\nbutton " + Repo + "Viewport/content/local.ssm\nwait 0.1\nshow");
		Assert.Contains("Setup3D/MapChoice: local.ssm", shown);
		Assert.DoesNotContain("MapRepo(Clone)", shown);

		shown = s.Run("button MainMenu/Play2D\nwait 0.2\nbutton MainMenu/Setup2D/MapRepo\nwait 2.5\nshow\nbutton " + Repo + "Close\nwait 0.1");
		Assert.Contains(Item + "name: flat.ssm2d", shown);
		// Only the output from the repository window on is searched.
		Assert.DoesNotContain("arena.ssm", shown.Substring(shown.IndexOf("Canvas/MapRepo")));
		MainMenu.me.OpenMapRepo(0);	// both kinds of map
		shown = s.Run("wait 2.5\nshow\nbutton " + Repo + "Close\nwait 0.1");
		Assert.Contains(Item + "status2: NEW - to be downloaded", shown);
		Assert.Contains(Item + "name: flat.ssm2d", shown);
		server.StopAsync().Wait();	// server down: local maps, with the creators kept
		shown = s.Run("button MainMenu/Play3D\nwait 0.2\nbutton MainMenu/Setup3D/MapRepo\nwait 2.5\nshow");
		Assert.Contains("maplabel: Failed to retrieve map list.", shown);
		// The creator saved for a downloaded map still shows.
		Assert.Contains(Item + "creator: carol", shown);
	}

	[Fact]
	public void PublishUploadsTheMapForOthers() {
		using WebApplication server = Server(out string url, out string folder);
		Session s = Session.Start("--maps-server", url);
		string dlg = "Canvas/Editor/PublishDialog/";
		string shown = s.Run("wait 1\nbutton MainMenu/MapEditor\nwait 1\nbutton Canvas/Editor/FileMenu/Publish\nwait 0.2\n" +
			"type " + dlg + "filename/input \"my map\"\ntype " + dlg + "creator/input alice\ntype " + dlg + "email/input a@b.c\n" +
			"button " + dlg + "confirm\nshow\nwait 1\nshow");
		Assert.Contains(dlg + "notice: Uploading...", shown);
		// During the upload the confirm button offers Cancel.
		Assert.Contains(dlg + "confirm/Text: Cancel", shown);
		Assert.Contains(dlg + "notice: Map my map.ssm uploaded. Thank you!", shown);
		// The server stores the map under the typed name with .ssm added.
		Assert.True(File.Exists(Path.Combine(folder, "my map.ssm")));
		// The typed creator and email are kept in config.xml.
		string config = File.ReadAllText(Path.Combine(s.folder, "data", "config.xml"));
		Assert.Contains("alice", config);
		Assert.Contains("a@b.c", config);

		// Cancel while the server does not answer
		var silent = new TcpListener(IPAddress.Loopback, 0);
		// This listener accepts connections but never answers, so the upload stays pending until
		// the second confirm press cancels it.
		silent.Start();
		MapPublish.urlPublish = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/mapupload.php";
		shown = s.Run("button " + dlg + "confirm\nwait 0.2\nbutton " + dlg + "confirm\nwait 0.2\nshow");
		silent.Stop();
		Assert.Contains(dlg + "notice: Failed to upload map.", shown);
		Assert.Contains(dlg + "confirm/Text: Upload", shown);

		// another user sees it in the repository and downloads it
		Session other = Session.Start("--maps-server", url);
		// A second session on the same server lists the published map.
		shown = OpenRepo(other) + other.Run("wait 2.5\nshow");
		Assert.Contains(Item + "name: my map.ssm", shown);
		Assert.Contains(Item + "creator: alice", shown);
		// The quotes keep the space in the button path.
		other.Run("button \"" + Repo + "Viewport/content/my map.ssm\"\nbutton \"" + Repo + "Viewport/content/my map.ssm\"\nwait 0.5");
		Assert.True(File.Exists(Path.Combine(other.folder, "maps", "my map.ssm")));
	}

	[Fact]
	public void MalformedListsAreReportedAndOddFieldsTolerated() {
		using HttpListener l = Answers(out string url, "<html>busy</html>", "SVList\\x", "SVList\\2\\a.ssm\\bob\\1\\h1\\5",
			"SVList\\1\\odd.ssm\\bob\\soon\\h2\\big");
		Session s = Start("--maps-server", url);
		// Opening the repository consumes the first answer.
		Assert.Contains("maplabel: Error in reading map list.", OpenRepo(s) + s.Run("wait 2.5\nshow"));
		for (int i = 0; i < 2; i++) {
			// Each rebuild takes the next answer.
			MapRepo.me.StartCoroutine(MapRepo.me.BuildOnline());
			Assert.Contains("maplabel: Error in reading map list.", s.Run("wait 1\nshow"));
		}
		MapRepo.me.StartCoroutine(MapRepo.me.BuildOnline());
		string shown = s.Run("wait 1\nshow");
		Assert.Contains("maplabel: Available maps: 1, To be downloaded: 1", shown);
		Assert.Contains(Item + "name: odd.ssm", shown);
		// The non-numeric size gives Unknown filesize and the date reads as 0, yet the map is
		// listed.
		Assert.Contains(Item + "size: Unknown filesize", shown);
		Assert.Equal(0u, MapRepo.me.content.GetComponentInChildren<MapMetadata>().date);
	}

	static string Order(Session s, string button) {
		s.Run("button " + Repo + button);
		// Rows with MapMetadata, top to bottom: higher anchoredPosition.y first.
		return string.Join(" ", MapRepo.me.content.Cast<Transform>().Where(t => t.GetComponent<MapMetadata>())
			.OrderBy(t => -((RectTransform)t).anchoredPosition.y).Select(t => t.Find("name").GetComponent<UnityEngine.UI.Text>().text));
	}

	[Fact]
	public void SortsByNameRecentUseAndNewestDate() {
		// Nothing listens on this port, so only local maps are listed.
		Session s = Start("--maps-server", "http://127.0.0.1:" + FreePort() + "/");
		string[] names = { "b.ssm", "c.ssm", "a.ssm" };
		uint[] dates = { 300, 100, 200 };
		MapRepo.mru.Clear();
		for (int i = 0; i < 3; i++) {
			byte[] map = Map(s, names[i]);
			File.WriteAllBytes(Path.Combine(s.folder, "maps", names[i]), map);
			// Dates: b 300, c 100, a 200.
			MapRepo.AddMapMeta(Hash(map), "x", dates[i]);
			if (i < 2) MapRepo.AddMRUByHash(Hash(map));	// saved to mru.xml and read back on opening
		}
		// The order then comes only from mru.xml.
		MapRepo.mru.Clear();
		OpenRepo(s);
		Assert.Equal("a.ssm b.ssm c.ssm", Order(s, "SortName"));
		// c, used last, comes first; a, never used, comes last.
		Assert.Equal("c.ssm b.ssm a.ssm", Order(s, "SortRecent"));
		// Newest date first: 300, 200, 100.
		Assert.Equal("b.ssm a.ssm c.ssm", Order(s, "SortDate"));
	}

	[Fact]
	public void RecentListKeepsTheNewestFiftyOnceEach() {
		Session.Start();
		MapRepo.mru.Clear();
		// Worked: h0..h54 go in newest first, and the limit keeps h54 down to h5, fifty entries;
		// re-adding h20 moves it to the front with one copy.
		for (int i = 0; i < 55; i++) MapRepo.AddMRUByHash("h" + i);
		MapRepo.AddMRUByHash("h20");
		Assert.Equal(MapRepo.mruMaxSize, MapRepo.mru.Count);
		Assert.Equal(new[] { "h20", "h54" }, MapRepo.mru.Take(2));
		Assert.Single(MapRepo.mru, h => h == "h20");
		Assert.Equal("h5", MapRepo.mru.Last());
		List<string> saved = MapRepo.mru.ToList();
		MapRepo.mru.Clear();
		// ReadMRU restores the saved list in the same order.
		MapRepo.ReadMRU();
		Assert.Equal(saved, MapRepo.mru);
	}
}
