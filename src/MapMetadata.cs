using UnityEngine;

// provides some metadata about the map

public class MapMetadata : MonoBehaviour {

    public string hash;
    public uint date;
    public string downloadname;
    public uint downloadsize;
}
