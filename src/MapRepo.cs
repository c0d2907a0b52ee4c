/*
 * Builds and runs a menu list of map files that merges maps found on disk with maps listed by an
 * online service, lets the player choose a map by double-click and downloads maps that are not yet
 * stored. A few frames after start, Update fills the list from local files and then starts a
 * coroutine that adds the online entries; both go through addMap, which drops rows whose content
 * hash is already listed and makes display names unique. choseMap passes a chosen map to MainMenu
 * or stores the URL, hash and target name that DownloadMap then reads. Creator and date metadata
 * and a most-recently-used list are kept in static collections keyed by MD5 hex hashes and saved
 * as XML files in persistentDataPath.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Text;

public class MapRepo : MonoBehaviour {
	/// <summary>
	/// Number of backslash-separated fields per map in the online list: name, creator, date, hash
	/// and byte size, in that order.
	/// </summary>
	public const int mapAttrCount = 5;
	public const int mruMaxSize = 50;
	/// <summary>
	/// Two clicks on the same or another row within this many unscaled seconds count as a
	/// double-click in choseMap.
	/// </summary>
	public const float doubleClickInterval = 0.4f;
	public static MapRepo me;
	public static int sortMode = 0;
	public static string urlList = "http://maps.example/maplist.php";
	public static string urlMapDir = "http://maps.example/uploads/";
	/// <summary>
	/// Creator and date per map, keyed by the lowercase MD5 hex of the file contents. It is filled
	/// from the saved XML and from the online list.
	/// </summary>
	public static Dictionary<string, MapMeta> metaData = new Dictionary<string, MapMeta>();
	/// <summary>
	/// Map hashes, most recent first, capped at mruMaxSize; SortBy mode 1 orders rows by position
	/// in this list.
	/// </summary>
	public static List<string> mru = new List<string>();
	public static string[] mapStatus = new string[] {"Ready to play", "NEW - to be downloaded"};
	public static string[] mapStatusFocus = new string[] {"Double-click to select", "Double-click to download"};
	
	public Transform content;
	public GameObject listItemPrefab;
	
	float height;
	float defHeight;
	RectTransform recttr;
	/// <summary>
	/// Counts down after a click. A second click while it is above zero is treated as a
	/// double-click.
	/// </summary>
	float choiceTimer = 0f;
	GameObject loading;
	/// <summary>
	/// Frame counter that staggers start-up work: offline build on frame 2, a status message on
	/// frame 118, the online request on frame 120. It stops counting at 120.
	/// </summary>
	int hold;
	Text label;
	/// <summary>
	/// Seconds left before an error message in the label is replaced by the map counts again.
	/// </summary>
	float notice;
	
	public bool show3d = true;
	public bool show2d = true;
	
	GameObject downloadall;
	Button downloadallbtn;
	Image downloadallimg;
	Color downloadallcol;
	public Color stopcol;
	Text downloadalltext;
	string downloadallstr;
	bool downloadingAll = false;
	
	/// <summary>
	/// hashDownload, urlMap and saveAs are written by choseMap just before it starts DownloadMap,
	/// which reads them once at its start, so each download gets the values of the click that
	/// started it.
	/// </summary>
	string hashDownload;
	string urlMap;
	string saveAs;
	/// <summary>
	/// The request currently being downloaded. Update's download-all loop waits while it is
	/// non-null, and DownloadAll disposes it when stopping.
	/// </summary>
	WWW indownload = null;
	
	public MenuCheckbox[] sortBtn;
	
	public class MapMeta {
		public string creator;
		public uint date;
		public MapMeta(string creator, uint date) {
			this.creator = creator;
			this.date = date;
		}
	}
	
	/// <summary>
	/// Looks up the child UI objects by name and keeps the download-all button's original colour
	/// and caption, so DownloadAll can restore them after "Stop".
	/// </summary>
	void Awake() {
		me = this;
		loading = content.GetChild(0).gameObject;
		label = transform.GetChild(0).Find("maplabel").GetComponent<Text>();
		label.text = string.Empty;
		downloadall = transform.GetChild(0).Find("downloadall").gameObject;
		downloadall.SetActive(false);
		downloadallimg = downloadall.GetComponent<Image>();
		downloadallcol = downloadallimg.color;
		downloadalltext = downloadall.transform.GetChild(0).GetComponent<Text>();
		downloadallstr = downloadalltext.text;
	}
	
	void Start() {
		RectTransform p = GetComponent<RectTransform>();
		// Zero offsets stretch this panel to fill its parent rect.
		p.offsetMax = Vector2.zero;
		p.offsetMin = Vector2.zero;
		
		recttr = content.GetComponent<RectTransform>();
		// The content's initial height is the minimum; addMap never shrinks the scroll area below
		// it.
		defHeight = recttr.sizeDelta.y;
	}
	
	/// <summary>
	/// Stops a running download-all, which also disposes the active request, because Update will
	/// not advance the queue while disabled.
	/// </summary>
	void OnDisable() {
		//cancel download all
		if(downloadingAll)
			DownloadAll();
	}
	
	void Update() {
		choiceTimer = Mathf.Max(choiceTimer - Time.unscaledDeltaTime, 0f);
		if(hold < 120) {
			hold++;
			if(hold == 2) {
				ReadMRU();
				ReadMeta();
				BuildOffline();
			}
			if(hold == 118) {
				label.text = "Checking for maps online...";
			}
			if(hold == 120)
				StartCoroutine(BuildOnline());
		}
		
		if(notice > 0f) {
			notice -= Time.unscaledDeltaTime;
			if(notice <= 0f) {
				refreshMapLabel();
			}
		}
		
		// Download-all queue: each time no request is active, the first row whose "status" object
		// is hidden (not on disk) is clicked through its button. choseMap needs two clicks within
		// doubleClickInterval, so the first frame's Invoke only starts the timer and the next
		// frame's Invoke starts DownloadMap. That second step requires Time.timeScale above zero.
		// When no row is pending, DownloadAll is called to switch the mode off.
		if(downloadingAll && indownload == null) {
			bool anyPending = false;
			foreach(Transform t in content) {
				if(t.gameObject != loading) {
					Text st1 = t.Find("status").GetComponent<Text>();
					if(!st1.gameObject.activeSelf) {
						anyPending = true;
						t.GetComponent<Button>().onClick.Invoke();
						break;
					}
				}
			}
			if(!anyPending) {
				DownloadAll();
			}
		}
	}
	
	/// <summary>
	/// Fetches the online map list and adds a row for each entry, giving up after 10 unscaled
	/// seconds. A successful fetch also records each entry's creator and date in metaData and saves
	/// it to disk.
	/// </summary>
	public IEnumerator BuildOnline() {
		WWW www = new WWW(urlList);
		float timer = 0f;
		bool failed = false;
		while(!www.isDone) {
			if(timer > 10f) {
				failed = true;
				break;
			}
			timer += Time.unscaledDeltaTime;
			yield return null;
		}
		if(failed || !string.IsNullOrEmpty(www.error)) {
			Debug.Log(www.error);
			if(failed)
				www.Dispose();
			label.text = "Failed to retrieve map list.";
			notice = 3f;
			yield break;
		}
		string[] data = www.text.Split('\\');
		// Expected text is "SVList\count\" followed by count groups of mapAttrCount fields. For
		// example, a count of 2 must yield exactly 2*5+2 = 12 parts, or the list is rejected.
		if(data.Length < 2 || !data[0].Equals("SVList")) {
			label.text = "Error in reading map list.";
			notice = 3f;
			yield break;
		}
		int ndat = 0;
		if(!int.TryParse(data[1], out ndat) || ndat*mapAttrCount+2 != data.Length) {
			label.text = "Error in reading map list.";
			notice = 3f;
			yield break;
		}
		for(int i=0; i<ndat; i++) {
			// Entries are filtered by file extension so that only the map kinds enabled by show2d
			// and show3d are listed.
			if(!show2d && !data[i*mapAttrCount+2].EndsWith(MapSaveLoad.mapsExtension)) continue;
			if(!show3d && !data[i*mapAttrCount+2].EndsWith(MapSaveLoad.mapsExtension2d)) continue;
			
			int size = 0;
			string sizetext = "Unknown filesize";
			// A missing or non-positive size leaves "Unknown filesize" as the row's size text.
			if(int.TryParse(data[i*mapAttrCount+6], out size) && size > 0) {
				sizetext = GetFilesizeFromNumber(size);
			}
			
			uint date = 0;
			uint.TryParse(data[i*mapAttrCount+4], out date);
			
			AddMapMeta(data[i*mapAttrCount+5], data[i*mapAttrCount+3], date);
			// If the hash is already listed, for example because the file is on disk, addMap
			// returns that existing row and the size is written onto it instead of onto a new row.
			Transform nt = addMap(data[i*mapAttrCount+2], data[i*mapAttrCount+3], false, sizetext, data[i*mapAttrCount+5], date);
			nt.GetComponent<MapMetadata>().downloadsize = (uint)size;
		}
		refreshMapLabel();
		SaveMeta();
	}
	
	/// <summary>
	/// Lists maps from MapSaveLoad.mapsPath as ready rows. Each file is hashed with MD5 so that
	/// creator and date can be looked up in metaData and duplicates of online entries can be
	/// recognised.
	/// </summary>
	public void BuildOffline() {
		List<string> mapFiles = new List<string>();
		if(loading) loading.SetActive(false);
		if(show3d) {
			foreach(string f in Directory.GetFiles(MapSaveLoad.mapsPath, "*"+MapSaveLoad.mapsExtension)) {
				// Directory.GetFiles can also match longer extensions when the pattern's extension
				// has three letters, so an exact extension check keeps only files whose extension
				// is exactly mapsExtension.
				if(!Path.GetExtension(f).Equals(MapSaveLoad.mapsExtension)) continue;
				mapFiles.Add(f);
			}
		}
		if(show2d) {
			foreach(string f in Directory.GetFiles(MapSaveLoad.mapsPath, "*"+MapSaveLoad.mapsExtension2d)) {
				mapFiles.Add(f);
			}
		}
		foreach(string f in mapFiles) {
			string creator = "<unknown>";
			string hash = string.Empty;
			uint date = 0;
			using (MD5 md5 = MD5.Create())
			{
				using (FileStream stream = File.OpenRead(f))
				{
					// Lowercase hex of the 16-byte digest, giving a 32-character key in the same
					// form as the hashes used by metaData, mru and the online list.
					byte[] hashbytes = md5.ComputeHash(stream);
					StringBuilder sb = new StringBuilder();
					for (int i = 0; i < hashbytes.Length; i++)
					{
						sb.Append(hashbytes[i].ToString("x2"));
					}
					hash = sb.ToString();
				}
			}
			if(!hash.Equals(string.Empty)) {
				MapMeta meta = null;
				if(metaData.TryGetValue(hash, out meta)) {
					creator = meta.creator;
					date = meta.date;
				}
			}
			addMap(Path.GetFileName(f), creator, true, GetSizeText(f), hash, date);
		}
		
		refreshMapLabel();
	}
	
	/// <summary>
	/// Counts all rows except the loading placeholder. A row with its "status" object hidden is
	/// counted as not yet downloaded. The download-all button is shown only while such rows exist.
	/// </summary>
	void refreshMapLabel() {
		int mapcount = 0;
		int nonready = 0;
		foreach(Transform t in content) {
			if(t.gameObject != loading) {
				mapcount += 1;
				if(!t.Find("status").gameObject.activeSelf) {
					nonready += 1;
				}
			}
		}
		label.text = "Available maps: " + mapcount + ", To be downloaded: " + nonready;
		downloadall.SetActive(nonready > 0);
		if(nonready > 0) {
			downloadalltext.text = "Download All";
		}
	}
	
	/// <summary>
	/// Creates a list row, or returns an existing row with the same non-empty hash without changing
	/// it. Rows are stacked downward by accumulating their heights in height.
	/// </summary>
	Transform addMap(string mname, string creator, bool ready, string sizetext, string hash, uint date) {
		if(!hash.Equals(string.Empty)) {
			foreach(Transform t in content) {
				if(t.gameObject != loading) {
					MapMetadata mt = t.GetComponent<MapMetadata>();
					if(!mt) continue;
					if(mt.hash.Equals(hash)) {
						return t;
					}
				}
			}
		}
		
		bool wasUnique = false;
		string originalname = mname;
		string origNoExt = mname;
		string addExt = string.Empty;
		// Duplicate display names get a counter before the extension: if "forest.ssm" is taken,
		// the next tries are "forest (2).ssm", then "forest (3).ssm", until no row has that name.
		if(origNoExt.EndsWith(".ssm")) {
			addExt = ".ssm";
			origNoExt = origNoExt.Substring(0, origNoExt.Length - 4);
		} else if(origNoExt.EndsWith(".ssm2d")) {
			addExt = ".ssm2d";
			origNoExt = origNoExt.Substring(0, origNoExt.Length - 6);
		}
		int sameno = 1;
		while(!wasUnique) {
			wasUnique = true;
			foreach(Transform t in content) {
				if(t.gameObject != loading) {
					Text mt = t.Find("name").GetComponent<Text>();
					if(!mt) continue;
					if(mt.text.Equals(mname)) {
						wasUnique = false;
						break;
					}
				}
			}
			if(!wasUnique) {
				sameno += 1;
				mname = origNoExt+" ("+sameno+")"+addExt;
			}
		}
		
		GameObject nobj = Instantiate(listItemPrefab, content.position, Quaternion.identity);
		nobj.transform.SetParent(content, false);
		
		RectTransform rttr = nobj.GetComponent<RectTransform>();
		rttr.anchoredPosition = new Vector2(0, -height);
		height += Mathf.Abs(rttr.sizeDelta.y);
		
		Text text = nobj.transform.Find("name").GetComponent<Text>();
		text.text = mname;
		
		if(mname.Equals(MainMenu.me.mymap) || mname.Equals(MainMenu.me.mymap2d)) {
			text.fontStyle = FontStyle.Bold;
			text.color = Color.cyan;
		}
		
		text = nobj.transform.Find("creator").GetComponent<Text>();
		text.text = creator;
		
		nobj.transform.Find("status").gameObject.SetActive(ready);
		nobj.transform.Find("status2").gameObject.SetActive(!ready);
		
		text = nobj.transform.Find("size").GetComponent<Text>();
		text.text = sizetext;
		
		MapMetadata mmdata = nobj.AddComponent<MapMetadata>();
		mmdata.hash = hash;
		mmdata.date = date;
		// The server-side name is kept separately, because the displayed name, which may have a
		// counter, is the one used for saving.
		mmdata.downloadname = originalname;
		
		Image img = nobj.GetComponent<Image>();
		if(!ready) img.color = Color.cyan;
		
		Button mebtn = nobj.GetComponent<Button>();
		// The lambda captures mname after the uniqueness loop, so clicks pass the name shown on
		// the row.
		mebtn.onClick.AddListener(() => {
			choseMap(mname);
		});
		
		// The content height grows with the rows so the scroll view covers them all.
		recttr.sizeDelta = new Vector2(recttr.sizeDelta.x, Mathf.Max(height, defHeight));
		return nobj.transform;
	}
	
	/// <summary>
	/// Handles a click on a row. Every row resets its status texts, and the matching row shows the
	/// double-click hint. On a second click within the interval, a downloaded map is passed to
	/// MainMenu and the panel closes, while a map not yet stored starts DownloadMap.
	/// </summary>
	public void choseMap(string mname) {
		if(!MainMenu.me) return;
		
		bool chk = false;
		bool alreadyDown = false;
		string urlhash = string.Empty;
		string downloadfile = string.Empty;
		foreach(Transform t in content) {
			if(t.gameObject != loading) {
				Text mt = t.Find("name").GetComponent<Text>();
				Text st1 = t.Find("status").GetComponent<Text>();
				Text st2 = t.Find("status2").GetComponent<Text>();
				if(mt.text.Equals(mname)) {
					chk = true;
					st1.text = mapStatusFocus[0];
					// The text "Downloading..." is kept on a row that is still in progress instead
					// of being overwritten by the hint.
					if(!st2.text.Equals("Downloading...")) st2.text = mapStatusFocus[1];
					if(st1.gameObject.activeSelf) {
						alreadyDown = true;
					} else {
						MapMetadata mmdata = t.GetComponent<MapMetadata>();
						urlhash = mmdata.hash;
						downloadfile = mmdata.downloadname;
					}
				} else {
					st1.text = mapStatus[0];
					st2.text = mapStatus[1];
				}
			}
		}
		
		if(show2d && !show3d) {
			MainMenu.open2dmode = true;
		}
		if(!show2d && show3d) {
			MainMenu.open2dmode = false;
		}
		
		if(choiceTimer > 0f && Time.timeScale > 0f) {
			if(alreadyDown) {
				if(chk) {
					MainMenu.me.ChoseMap(mname);
				} else {
					MainMenu.me.ChoseMap(string.Empty);
				}
				Close();
			} else {
				// EscapeURL turns spaces into '+'. These are changed to %20 because the name is
				// used as a path segment.
				urlMap = urlMapDir+WWW.EscapeURL(downloadfile).Replace("+", "%20");
				hashDownload = urlhash;
				saveAs = mname;
				StartCoroutine(DownloadMap());
			}
			// Resetting the timer makes a third quick click start a new double-click instead of
			// acting again.
			choiceTimer = 0f;
		} else {
			choiceTimer = doubleClickInterval;
		}
	}
	
	/// <summary>
	/// Loads metaData from the XML file written by SaveMeta. Entries that are read are merged into
	/// the dictionary and overwrite earlier ones. Listed read and parse errors are logged, and the
	/// entries read before the error are kept.
	/// </summary>
	public static void ReadMeta() {
		string metaPath = Application.persistentDataPath+"/mapmeta.xml";
		if(!File.Exists(metaPath)) return;
		try {
		using(XmlReader reader = XmlReader.Create(metaPath)) {
			while (reader.ReadToFollowing("map")) {
				string hash = reader.GetAttribute("hash");
				string creator = reader.GetAttribute("creator");
				string datestr = reader.GetAttribute("date");
				uint date = 0;
				uint.TryParse(datestr, out date);
				AddMapMeta(hash, creator, date);
			}
		}
		} catch (System.Security.SecurityException ex) {
			Debug.Log(ex);
		} catch (XmlException ex) {
			Debug.Log(ex);
		} catch (System.InvalidOperationException ex) {
			Debug.Log(ex);
		}
	}
	
	/// <summary>
	/// Overwrites the metadata file with one map element per dictionary entry, carrying the hash,
	/// creator and date attributes.
	/// </summary>
	public static void SaveMeta() {
		XmlWriterSettings settings = new XmlWriterSettings();
		settings.Indent = true;
		settings.IndentChars = "\t";
		settings.NewLineOnAttributes = true;
		string metaPath = Application.persistentDataPath+"/mapmeta.xml";
		try {
		using(XmlWriter writer = XmlWriter.Create(metaPath, settings)) {
			writer.WriteStartElement("metadata");

			foreach (var kv in metaData) {
				writer.WriteStartElement("map");
				writer.WriteAttributeString("hash", kv.Key);
				writer.WriteAttributeString("creator", kv.Value.creator);
				writer.WriteAttributeString("date", kv.Value.date.ToString());
				writer.WriteEndElement();
			}
			
			writer.WriteEndElement();
			writer.Flush();
		}
		} catch (System.InvalidOperationException ex) {
			Debug.Log(ex);
		}
	}
	
	/// <summary>
	/// An empty hash is ignored. For a repeated hash, the newer creator and date replace the older
	/// ones.
	/// </summary>
	public static void AddMapMeta(string hash, string creator, uint date) {
		if(!hash.Equals(string.Empty)) {
			metaData[hash] = new MapMeta(creator, date);
		}
	}
	
	/// <summary>
	/// Downloads the map recorded by the last choseMap into mapsPath under the row's display name.
	/// When done, it turns the row into a ready one, with the status shown, the tint removed and
	/// the size text taken from the saved file.
	/// </summary>
	public IEnumerator DownloadMap() {
		Transform myt = null;
		Text st1 = null;
		Text st2 = null;
		foreach(Transform t in content) {
			if(t.gameObject != loading) {
				MapMetadata mt = t.GetComponent<MapMetadata>();
				if(mt && mt.hash.Equals(hashDownload)) {
					myt = t;
					st1 = t.Find("status").GetComponent<Text>();
					st2 = t.Find("status2").GetComponent<Text>();
					break;
				}
			}
		}
		
		if(!myt) yield break;
		
		// Only a bare file name is accepted, so the write in this method stays inside mapsPath.
		if(!IsPlainFileName(saveAs)) {
			Debug.Log("Fail "+saveAs);
			st2.text = "Failed to save map file.";
			if(downloadingAll) DownloadAll();
			yield break;
		}
		
		st2.text = "Downloading...";
		
		WWW www = new WWW(urlMap);
		indownload = www;
		float timer = 0f;
		bool failed = false;
		while(!www.isDone) {
			timer += Time.unscaledDeltaTime;
			yield return null;
		}
		// DownloadAll may already have disposed and cleared this request; the reference is cleared
		// only if it still points here.
		if(indownload == www) indownload = null;
		if(failed || !string.IsNullOrEmpty(www.error)) {
			Debug.Log(www.error);
			if(downloadingAll) DownloadAll();
			if(failed)
				www.Dispose();
			st2.text = "Failed to download map.";
			yield break;
		}
		try {
			File.WriteAllBytes(MapSaveLoad.mapsPath+saveAs, www.bytes);
		} catch {
			Debug.Log("Fail "+saveAs);
			st2.text = "Failed to save map file.";
			if(downloadingAll) DownloadAll();
			yield break;
		}
		
		st1.text = "Map downloaded.";
		st1.gameObject.SetActive(true);
		st2.gameObject.SetActive(false);
		
		myt.Find("size").GetComponent<Text>().text = GetSizeText(MapSaveLoad.mapsPath+saveAs);
		
		Image img = myt.GetComponent<Image>();
		img.color = Color.white;
	}
	
	/// <summary>
	/// Rejects empty names, "." and "..", names with invalid file-name characters, and any value
	/// that Path.GetFileName would shorten, such as one containing a directory separator.
	/// </summary>
	private static bool IsPlainFileName(string name) {
		if(string.IsNullOrEmpty(name) || name == "." || name == "..") return false;
		if(name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return false;
		return name == Path.GetFileName(name);
	}
	
	/// <summary>
	/// Toggles download-all mode. Starting it only flips the flag and the button's look, and Update
	/// then does the queueing. Stopping it restores the colour and caption and disposes the active
	/// request. In either case, the button is hidden if nothing is left to download.
	/// </summary>
	public void DownloadAll() {
		if(!MainMenu.me) return;
		if(!downloadingAll) {
			downloadingAll = true;
			downloadallimg.color = stopcol;
			downloadalltext.text = "Stop";
		} else {
			downloadingAll = false;
			downloadallimg.color = downloadallcol;
			downloadalltext.text = downloadallstr;
			if(indownload != null) {
				indownload.Dispose();
				indownload = null;
			}
		}
		bool anyPending = false;
		foreach(Transform t in content) {
			if(t.gameObject != loading) {
				Text st1 = t.Find("status").GetComponent<Text>();
				if(!st1.gameObject.activeSelf) {
					anyPending = true;
					break;
				}
			}
		}
		if(!anyPending) {
			downloadall.SetActive(false);
		}
	}
	
	/// <summary>
	/// Moves a map to the front of the MRU list using the MD5 hex of the file at path mname. The
	/// oldest entry is dropped beyond 50, and the list is saved to disk unless andSave is false.
	/// </summary>
	public static void AddMRUByName(string mname, bool andSave = true) {
		string hash = string.Empty;
		using (MD5 md5 = MD5.Create())
		{
			using (FileStream stream = File.OpenRead(mname))
			{
				byte[] hashbytes = md5.ComputeHash(stream);
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < hashbytes.Length; i++)
				{
					sb.Append(hashbytes[i].ToString("x2"));
				}
				hash = sb.ToString();
			}
		}
		// Removing the hash before inserting it keeps each hash in the list once.
		mru.Remove(hash);
		mru.Insert(0, hash);
		if(mru.Count > mruMaxSize)
			mru.RemoveAt(mru.Count-1);
		if(andSave) {
			SaveMRU();
		}
	}
	
	public static void AddMRUByHash(string hash, bool andSave = true) {
		mru.Remove(hash);
		mru.Insert(0, hash);
		if(mru.Count > mruMaxSize)
			mru.RemoveAt(mru.Count-1);
		if(andSave) {
			SaveMRU();
		}
	}
	
	/// <summary>
	/// Replaces mru with the hashes in the saved file, in file order. The list is cleared only
	/// after the file has opened.
	/// </summary>
	public static void ReadMRU() {
		string mruPath = Application.persistentDataPath+"/mru.xml";
		if(!File.Exists(mruPath)) return;
		try {
		using(XmlReader reader = XmlReader.Create(mruPath)) {
			mru.Clear();
			while (reader.ReadToFollowing("map")) {
				mru.Add(reader.GetAttribute("hash"));
			}
		}
		} catch (System.Security.SecurityException ex) {
			Debug.Log(ex);
		} catch (XmlException ex) {
			Debug.Log(ex);
		} catch (System.InvalidOperationException ex) {
			Debug.Log(ex);
		}
	}
	
	public static void SaveMRU() {
		XmlWriterSettings settings = new XmlWriterSettings();
		settings.Indent = true;
		settings.IndentChars = "\t";
		settings.NewLineOnAttributes = true;
		string mruPath = Application.persistentDataPath+"/mru.xml";
		try {
		using(XmlWriter writer = XmlWriter.Create(mruPath, settings)) {
			writer.WriteStartElement("mru");
			
			foreach (var m in mru) {
				writer.WriteStartElement("map");
				writer.WriteAttributeString("hash", m);
				writer.WriteEndElement();
			}
			
			writer.WriteEndElement();
			writer.Flush();
		}
		} catch (System.InvalidOperationException ex) {
			Debug.Log(ex);
		}
	}
	
	public void Close() {
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Re-positions existing rows without rebuilding them. Mode 0 sorts by display name, mode 1 by
	/// MRU rank and mode 2 by date with the newest first. The matching sort checkbox is checked,
	/// and rows with equal keys have no guaranteed order.
	/// </summary>
	public void SortBy(int type) {
		
		for(int i=0; i<sortBtn.Length; i++) {
			sortBtn[i].setChecked(i == type, false);
		}
		
		float height2 = 0f;
		if(type == 0) {
			List<KeyValuePair<RectTransform, string>> stuff = new List<KeyValuePair<RectTransform, string>>();
			foreach(Transform t in content) {
				if(t.gameObject != loading) {
					string n = t.Find("name").GetComponent<Text>().text;
					stuff.Add(new KeyValuePair<RectTransform, string>(t.GetComponent<RectTransform>(), n));
				}
			}
			
			stuff.Sort(delegate(KeyValuePair<RectTransform, string> pair1, KeyValuePair<RectTransform, string> pair2)
			{
				return pair1.Value.CompareTo(pair2.Value);
			});
			
			foreach(var s in stuff) {
				s.Key.anchoredPosition = new Vector2(0, -height2);
				height2 += Mathf.Abs(s.Key.sizeDelta.y);
			}
			stuff.Clear();
		} else if(type == 1) {
			List<KeyValuePair<RectTransform, uint>> stuff = new List<KeyValuePair<RectTransform, uint>>();
			
			foreach(Transform t in content) {
				if(t.gameObject != loading) {
					string h = t.GetComponent<MapMetadata>().hash;
					int i = mru.IndexOf(h);
					// Hashes that are not in the MRU list get rank 50, the cap, so they sort after
					// every listed map.
					if(i == -1) i = mruMaxSize;
					stuff.Add(new KeyValuePair<RectTransform, uint>(t.GetComponent<RectTransform>(), (uint)i));
				}
			}
			
			stuff.Sort(delegate(KeyValuePair<RectTransform, uint> pair1, KeyValuePair<RectTransform, uint> pair2)
			{
				return pair1.Value.CompareTo(pair2.Value);
			});
			
			foreach(var s in stuff) {
				s.Key.anchoredPosition = new Vector2(0, -height2);
				height2 += Mathf.Abs(s.Key.sizeDelta.y);
			}
			stuff.Clear();
		} else if(type == 2) {
			List<KeyValuePair<RectTransform, uint>> stuff = new List<KeyValuePair<RectTransform, uint>>();
			
			foreach(Transform t in content) {
				if(t.gameObject != loading) {
					uint d = t.GetComponent<MapMetadata>().date;
					stuff.Add(new KeyValuePair<RectTransform, uint>(t.GetComponent<RectTransform>(), d));
				}
			}
			
			stuff.Sort(delegate(KeyValuePair<RectTransform, uint> pair1, KeyValuePair<RectTransform, uint> pair2)
			{
				return pair2.Value.CompareTo(pair1.Value);
			});
			
			foreach(var s in stuff) {
				s.Key.anchoredPosition = new Vector2(0, -height2);
				height2 += Mathf.Abs(s.Key.sizeDelta.y);
			}
			stuff.Clear();
		}
	}
	
	/// <summary>
	/// Builds a description from the map's dimensions and file size. For example, dimensions
	/// 250×60×250 give "Medium", a base ratio of 1 gives "Square Base" and a height of 60/250 =
	/// 0.24 gives "Very Short Height", followed by "(filesize: …)". If any dimension is zero, the
	/// description is only "Empty".
	/// </summary>
	public static string GetSizeText(string filename) {
		string size = string.Empty;
		List<string> sizeTxts = new List<string>();
		
		Vector3 dims = MapSaveLoad.GetMapDimensions(filename, true);
		if(dims.x == 0f || dims.y == 0f || dims.z == 0f) {
			sizeTxts.Add("Empty");
		} else {
			float maxsize = Mathf.Max(dims.x, dims.y, dims.z);
			if(maxsize < 100f) {
				sizeTxts.Add("Very Small");
			} else if(maxsize < 150f) {
				sizeTxts.Add("Small");
			} else if(maxsize < 200f) {
				sizeTxts.Add("Small-Medium");
			} else if(maxsize < 300f) {
				sizeTxts.Add("Medium");
			} else if(maxsize < 400f) {
				sizeTxts.Add("Medium-Large");
			} else if(maxsize < 500f) {
				sizeTxts.Add("Large");
			} else if(maxsize < 650f) {
				sizeTxts.Add("Very Large");
			} else if(maxsize < 800f) {
				sizeTxts.Add("Huge");
			} else if(maxsize < 1000f) {
				sizeTxts.Add("Gigantic");
			} else {
				sizeTxts.Add("Hypergigantic");
			}
			
			// For 3D maps the x/z ratio is folded to at most 1, so 200 by 100 and 100 by 200 both
			// give 0.5 ("Stretched Base"). For .ssm2d files y/x is used unfolded, so a ratio above
			// 1 matches none of the base labels.
			float baseshp = dims.x / dims.z;
			if(filename.EndsWith(".ssm2d")) {
				baseshp = dims.y / dims.x;
			} else if(baseshp > 1f) baseshp = 1f / baseshp;
			if(baseshp > 0.9f && baseshp <= 1f) {
				sizeTxts.Add("Square Base");
			} else if(baseshp < 0.6f) {
				if(baseshp > 0.3f) {
					sizeTxts.Add("Stretched Base");
				} else {
					sizeTxts.Add("Very Stretched Base");
				}
			}
			
			// Height is compared with the mean base side. Ratios from 0.6 to 1.5 add no height
			// label.
			float height = dims.y / ((dims.x + dims.z) * 0.5f);
			if(filename.EndsWith(".ssm2d"))
				height = dims.y / dims.x;
			if(height < 1f) {
				if(height < 0.3f) {
					sizeTxts.Add("Very Short Height");
				} else if(height < 0.6f) {
					sizeTxts.Add("Short Height");
				}
			} else if(height > 2.5f) {
				sizeTxts.Add("Very Tall Height");
			} else if(height > 1.5f) {
				sizeTxts.Add("Tall Height");
			}
		}
		size = string.Join(", ", sizeTxts.ToArray());
		
		size = size+" (filesize: "+GetFilesize(filename)+")";
		return size;
	}
	
	public static string GetFilesize(string filename) {
		return GetFilesizeFromNumber(new FileInfo(filename).Length);
	}
	
	/// <summary>
	/// Divides by 1024 until below 1024 or reaching GB, then prints at most one decimal: 1536 gives
	/// "1.5 KB" and 0 gives "0 B".
	/// </summary>
	public static string GetFilesizeFromNumber(long len) {
		string[] sizes = {"B", "KB", "MB", "GB"};
		double size = len;
		int order = 0;
		while(size >= 1024 && order < sizes.Length - 1) {
			order++;
			size /= 1024;
		}
		return string.Format("{0:0.#} {1}", size, sizes[order]);
	}
}
