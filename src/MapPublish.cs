/*
 * Uploads the current map through a publish form. RequestUpload saves the map to a fresh temporary
 * file, rejects it above the size limit, stores the creator name and email in Options, then starts
 * DoUpload as a coroutine. DoUpload posts the file bytes with the creator and email as a form,
 * deletes the temp file and polls each frame until the request finishes or the user cancels.
 * canCancel and cancelled link the two: while an upload runs, the submit button becomes a cancel
 * button, and pressing it again only sets cancelled for the polling loop to see.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;

public class MapPublish : MonoBehaviour {

    public static string urlPublish = "http://maps.example/mapupload.php";

    /// <summary>
    /// 1024 * 1024 bytes.
    /// </summary>
    public const double maxUploadSize = 1048576.0;
    public static string warnSizeExceeded = "File exceeds the max allowed filesize (1 MB). "+
        "Please contact us directly if you wish to upload it anyway.";

    InputField fname, creator, email;
    Text notice, submitText;
    string submitDef;
    Image submitImg;
    Color submitColor;
    public Color cancelColor;
    /// <summary>
    /// canCancel stays true from the start of an upload until DoUpload finishes; cancelled is read
    /// only by its wait loop.
    /// </summary>
    bool canCancel, cancelled;

    void Awake() {
        fname = transform.Find("filename").Find("input").GetComponent<InputField>();
        creator = transform.Find("creator").Find("input").GetComponent<InputField>();
        email = transform.Find("email").Find("input").GetComponent<InputField>();
        notice = transform.Find("notice").GetComponent<Text>();
        Transform submit = transform.Find("confirm");
        submitText = submit.GetChild(0).GetComponent<Text>();
        submitDef = submitText.text;
        submitImg = submit.GetComponent<Image>();
        submitColor = submitImg.color;
        creator.text = Options.mapeditName;
        email.text = Options.mapeditEmail;
    }

    void OnEnable() {
        fname.text = MapSaveLoad.me.prompt.text;
        // Finalizing appends the extension matching the editor mode if the name lacks it.
        ValidateFilename(1);
        notice.text = string.Empty;
    }

    public void RequestUpload() {
        if (canCancel) {
            // cancel the running upload
            cancelled = true;
            return;
        }
        // save the map
        string path = Application.persistentDataPath + "/temp";
        string fpath = path;
        int counter = 1;
        // Takes the first free name: temp, then temp2, temp3 and so on, since counter is raised
        // before use.
        while (File.Exists(fpath)) {
            counter++;
            fpath = path + counter;
        }
        int res = MapSaveLoad.SaveMap(fpath, true);
        if (res < 0) {
            notice.text = "Saving map data failed.";
            return;
        }
        // verify the file size
        double size = new FileInfo(fpath).Length; // single precision is not enough to store file size
        if (size > maxUploadSize) {
            // An oversized file is removed here; otherwise DoUpload deletes it after reading it.
            File.Delete(fpath);
            notice.text = warnSizeExceeded;
            return;
        }
        // save user info for later
        Options.mapeditName = creator.text;
        Options.mapeditEmail = email.text;
        Options.SaveConfig();
        // send the file to server

        canCancel = true;
        notice.text = "Uploading...";
        submitText.text = "Cancel";
        submitImg.color = cancelColor;
        StartCoroutine(DoUpload(fpath));
    }

    public void ValidateFilename(int finalize) {
        // With finalize other than 1 the name is only sanitized, without adding an extension.
        fname.text = MapSaveLoad.MakeValidFileName(fname.text);
        if (finalize == 1) {
            if (MapEditor.mode2d && !fname.text.EndsWith(MapSaveLoad.mapsExtension2d)) fname.text += MapSaveLoad.mapsExtension2d;
            if (!MapEditor.mode2d && !fname.text.EndsWith(MapSaveLoad.mapsExtension)) fname.text += MapSaveLoad.mapsExtension;
        }
    }

    IEnumerator DoUpload(string fn) {
        WWWForm form = new WWWForm();
        // The server sees the name from the filename field, not the temp path.
        form.AddBinaryData("userfile", File.ReadAllBytes(fn), MapSaveLoad.MakeValidFileName(fname.text), "text/plain");
        // The bytes are already in the form, so the temp file can go before the request starts.
        File.Delete(fn);
        form.AddField("uploader", creator.text);
        form.AddField("email", email.text);
        WWW www = new WWW(urlPublish, form);
        float timer = 0f;
        bool failed = false;
        while (!www.isDone) {
            if (cancelled) { failed = true; break; }
            timer += Time.unscaledDeltaTime;
            yield return null;
        }
        // The button and flags are reset on every outcome, including cancel.
        canCancel = false;
        cancelled = false;
        submitText.text = submitDef;
        submitImg.color = submitColor;
        if (failed || !string.IsNullOrEmpty(www.error)) {
            Debug.Log(www.error);
            notice.text = "Failed to upload map.";
        } else {
            string reply = www.text;
            if (!reply.StartsWith("[SV] ")) {
                Debug.Log(reply);
                notice.text = "Server error.";
            } else {
                // Strips the five-character prefix before showing the server's message.
                reply = reply.Remove(0, 5);
                notice.text = reply;
            }
        }
        www.Dispose();
    }
}
