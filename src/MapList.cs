// list of maps in maps folder, for both save/load menu and the game!

using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;

public class MapList : MonoBehaviour {

    /// <summary>
    /// Seconds, in unscaled time, within which a second click counts as a double click.
    /// </summary>
    public const float doubleClickInterval = 0.4f;
    public float refreshInterval = 3.0f;
    public GameObject listItemPrefab; // prefab for list entries
    public List<string> names;
    public List<string> fnames;
    public bool show3d = true, show2d = true;

    /// <summary>
    /// height is the running bottom offset of stacked items; defHeight is the original rect height,
    /// kept as a minimum.
    /// </summary>
    float refreshTimer, height, defHeight;
    RectTransform recttr;
    /// <summary>
    /// Child 0 is the loading indicator and is skipped whenever list items are walked.
    /// </summary>
    GameObject loading;
    public MapSaveLoad owner;
    public MainMenu forMenu;
    float choiceTimer;

    void Awake() {
        loading = transform.GetChild(0).gameObject;
    }

    void Start() {
        recttr = GetComponent<RectTransform>();
        defHeight = recttr.sizeDelta.y;
        refreshTimer = refreshInterval;
    }

    void OnEnable() {
        if (loading) loading.SetActive(true);
        // defHeight is still 0 on the first enable, since that runs before Start; on later enables
        // the timer is set to the interval so the next Update refreshes at once.
        if (defHeight != 0) refreshTimer = refreshInterval;
    }

    void Update () {
        choiceTimer = Mathf.Max(choiceTimer - Time.unscaledDeltaTime, 0f);
        if (refreshInterval <= 0f) return;
        // Refresh timing uses scaled time, so it halts while timeScale is 0, unlike choiceTimer.
        refreshTimer += Time.deltaTime;
        if (refreshTimer > refreshInterval) {
            refreshTimer = 0f;
            Refresh();
            if (loading) loading.SetActive(false);
        }
    }

    /// <summary>
    /// Incremental mode keeps existing items and only appends new ones; any stale item triggers a
    /// full rebuild.
    /// </summary>
    public void Refresh(bool fullRebuild = false) {
        if (fullRebuild) {
            foreach (Transform item in transform) {
                // Destroy only takes effect at frame end, so items are deactivated first and the
                // activeSelf check in the scan below treats them as gone.
                if (item.gameObject != loading) { item.gameObject.SetActive(false); Destroy(item.gameObject); }
            }
            height = 0f;
        } else {
            // names still holds the previous scan here, so an item whose file vanished in that
            // scan is caught on the following refresh.
            foreach (Transform item in transform) {
                if (item.gameObject == loading) continue;
                bool found = false;
                Text text = item.GetChild(0).GetComponent<Text>();
                if (!text) continue;
                foreach (string fname in names) {
                    if (text.text.Equals(fname)) {
                        found = true;
                        break;
                    }
                }
                if (!found) {
                    Refresh(true);
                    return;
                }
            }
        }
        names.Clear();
        fnames.Clear();
        if (show3d) {
            // A wildcard extension pattern can also match files whose extension only begins with
            // it, which is why the exact comparison follows.
            string[] files = Directory.GetFiles(MapSaveLoad.mapsPath, '*' + MapSaveLoad.mapsExtension);
            foreach (string file in files) {
                if (!Path.GetExtension(file).Equals(MapSaveLoad.mapsExtension)) continue;
                names.Add(Path.GetFileName(file));
                // names holds the bare file names shown in the list and fnames the full paths, at
                // matching indices.
                fnames.Add(file);
            }
        }
        if (show2d) {
            string[] files = Directory.GetFiles(MapSaveLoad.mapsPath, '*' + MapSaveLoad.mapsExtension2d);
            foreach (string file in files) {
                names.Add(Path.GetFileName(file));
                fnames.Add(file);
            }
        }
        foreach (string fname in names) {
            bool found = false;
            foreach (Transform item in transform) {
                if (item.gameObject == loading || !item.gameObject.activeSelf) continue;
                Text text = item.GetChild(0).GetComponent<Text>();
                if (!text) continue;
                if (text.text.Equals(fname)) {
                    found = true;
                    break;
                }
            }
            if (!found) {
                GameObject go = Instantiate(listItemPrefab, transform.position, Quaternion.identity);
                go.transform.SetParent(transform, false);
                RectTransform rt = go.GetComponent<RectTransform>();
                // Each new item goes below the last: items 30 high land at 0, -30, -60.
                rt.anchoredPosition = new Vector2(0f, -height);
                height += Mathf.Abs(rt.sizeDelta.y);
                Text txt = go.transform.GetChild(0).GetComponent<Text>();
                txt.text = fname;
                // The listener reads txt.text at click time, not the name captured now.
                go.GetComponent<Button>().onClick.AddListener(delegate { choseMap(txt.text); });
            }
        }
        // Content grows with the items but never shrinks below its original height.
        recttr.sizeDelta = new Vector2(recttr.sizeDelta.x, Mathf.Max(height, defHeight));
    }

    public void choseMap(string mname) {
        if (owner) {
            owner.prompt.text = mname;
            // A second click within the interval confirms the map, but not while timeScale is 0;
            // the timer is then restarted, so a third quick click confirms again.
            if (choiceTimer > 0.0f && Time.timeScale > 0f) {
                // was a double click
                choiceTimer = 0.0f;
                owner.gotConfirm();
            }
            choiceTimer = doubleClickInterval;
        }
        if (forMenu) {
            bool found = false;
            // The chosen name is shown bold cyan and every other item normal white.
            foreach (Transform item in transform) {
                if (item.gameObject == loading) continue;
                Text text = item.GetChild(0).GetComponent<Text>();
                if (!text) continue;
                if (text.text.Equals(mname)) {
                    found = true;
                    text.fontStyle = FontStyle.Bold;
                    text.color = Color.cyan;
                } else {
                    text.fontStyle = FontStyle.Normal;
                    text.color = Color.white;
                }
            }
            // The menu's 2D flag changes only when the list shows exactly one kind of map.
            if (show2d && !show3d) {
                MainMenu.open2dmode = true;
            } else if (!show2d && show3d) {
                MainMenu.open2dmode = false;
            }
            // A name with no matching item is passed on as an empty string.
            if (found)
                forMenu.ChoseMap(mname);
            else forMenu.ChoseMap(string.Empty);
        }
    }
}
