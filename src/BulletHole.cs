/*
 * Pooled bullet-hole decal. Place positions it, restarts its 6-second lifetime and activates it.
 * Update counts down only while unpaused and deactivates the decal when time runs out, or at once
 * while the map editor is open.
 */
using UnityEngine;

public class BulletHole : MonoBehaviour
{

    public const float maxLifetime = 6f;
    float lifetime;

	void Update ()
    {
        if (MapEditor.editing)
        {
            gameObject.SetActive(false);
            return;
        }
        if (Globals.paused)
        {
            return;
        }
        lifetime -= Time.deltaTime;
        if (lifetime < 0)
        {
            gameObject.SetActive(false);
        }
	}

    public void Place(Vector3 pos, Quaternion rot)
    {
        transform.position = pos;
        transform.rotation = rot;
        lifetime = maxLifetime;
        gameObject.SetActive(true);
    }
}
