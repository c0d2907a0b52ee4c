using UnityEngine;
using System.Collections.Generic;

public class MapObject : MonoBehaviour {

    /// <summary>
    /// List of active dynamic objects.
    /// </summary>
    public static List<MapObject> list = new List<MapObject>();

    [HideInInspector]
    public bool isGhost; // a ghost is only temporary and doesn't alter the game world

    void Start() {
        if (Globals.is2D) {
            transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        }
        if (isGhost) return;
        if (transform.parent == Clipboard.me.transform) return;
        list.Add(this);
    }

    void OnDestroy() {
        if (isGhost) return;
        list.Remove(this);
    }
}
