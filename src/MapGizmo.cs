// orientation gizmo for the map editor: it can snap camera to predefined angles

using UnityEngine;

public class MapGizmo : MonoBehaviour {
    public Camera cam;
    public RectTransform[] labels;
    public Vector2 offset = new Vector2(-64.0f, -64.0f);
    public float depth = 5.0f;
    public float labelOffset = 2.0f;
    public float labelThres = 0.25f;
    public float turnspeed = 400.0f;
    /// <summary>
    /// One entry per child, in child order; the index of the clicked child is the turn index handed
    /// to RequestTurn.
    /// </summary>
    MeshCollider[] col;
    bool wantTurn = false;
    float xturn, yturn;

    void Awake() {
        col = new MeshCollider[transform.childCount];
        for (int i = 0; i < transform.childCount; i++) {
            col[i] = transform.GetChild(i).GetComponent<MeshCollider>();
        }
    }
	
	void Update () {
        // Pins the gizmo at a fixed offset from the top-right screen corner, depth units in front
        // of the camera; with the default offset on a 1920x1080 screen the point is (1856, 1016).
        transform.position = cam.ScreenToWorldPoint(new Vector3(Screen.width + offset.x, Screen.height + offset.y, depth));
        for (int i = 0; i < labels.Length; i++) {
            Vector3 npos = transform.position;
            // Labels 0, 1 and 2 sit on the ends of the world x, y and z axes; any further label
            // stays at the gizmo centre.
            if (i == 0) npos += Vector3.right * labelOffset;
            if (i == 1) npos += Vector3.up * labelOffset;
            if (i == 2) npos += Vector3.forward * labelOffset;
            npos = cam.WorldToScreenPoint(npos);
            labels[i].anchoredPosition = npos;
            // Screen-space z is distance from the camera, so a label hides when its axis end
            // points away, e.g. with depth 5 and threshold 0.25 an end at z 5.3 is hidden.
            labels[i].gameObject.SetActive(npos.z < depth + labelThres);
        }
        if (wantTurn) {
            // Called every frame with a step of turnspeed times unscaled frame time (about 6.7 at
            // 60 fps), so turning works while time is paused; it stops once TurnView returns true.
            wantTurn = !MapEditor.me.TurnView(xturn, yturn, turnspeed * Time.unscaledDeltaTime);
        }
        if (!MapEditor.mode2d && Input.GetMouseButtonDown(0)) {
            int index = -1;
            float distance = Mathf.Infinity;
            RaycastHit rh;
            Ray r = cam.ScreenPointToRay(Input.mousePosition);
            for (int i = 0; i < col.Length; i++) {
                col[i].enabled = true;
                if (col[i].Raycast(r, out rh, Mathf.Infinity)) {
                    // Only the nearest hit along the ray counts, so a handle behind another is
                    // ignored.
                    if (rh.distance < distance) {
                        index = i;
                        distance = rh.distance;
                    }
                }
            }
            if (index != -1) {
                RequestTurn(index);
            }
        }
        if (Input.GetKeyDown(KeyCode.Keypad0)) {
            MapEditor.me.ToggleProjection();
        }
        if (Input.GetKeyDown(KeyCode.Keypad1)) {
            RequestTurn(0);
        }
        if (Input.GetKeyDown(KeyCode.Keypad2)) {
            RequestTurn(1);
        }
        if (Input.GetKeyDown(KeyCode.Keypad3)) {
            RequestTurn(2);
        }
        if (Input.GetKeyDown(KeyCode.Keypad4)) {
            RequestTurn(3);
        }
        if (Input.GetKeyDown(KeyCode.Keypad5)) {
            RequestTurn(4);
        }
        if (Input.GetKeyDown(KeyCode.Keypad6)) {
            RequestTurn(5);
        }
    }

    /// <summary>
    /// k 0 to 2 are positive directions and 3 to 5 mirror them with f = -1: k 4 gives xturn 0,
    /// yturn -90; k 2 gives xturn 180 and k 5 gives xturn 0.
    /// </summary>
    void RequestTurn(int k) {
        wantTurn = true;
        float f = 1.0f;
        if (k >= 3) { k -= 3; f = -1.0f; }
        if (k == 0) { xturn = -90f * f; yturn = 0f; }
        if (k == 1) { xturn = 0f; yturn = 90f * f; }
        if (k == 2) { xturn = 90f + 90f * f; yturn = 0f; }
    }
}
