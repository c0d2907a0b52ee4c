/*
 * Pooled shot trail that shrinks linearly to zero width over 0.25 seconds and then deactivates.
 * Unlike holes and shells, it keeps running while the map editor is open.
 */
using UnityEngine;

public class BulletTrail : MonoBehaviour
{
    public const float maxLifetime = 0.25f;
    public const float startWidth = 0.4f;
    public const float startWidth2d = 0.8f;

    LineRenderer lr;
    float timer;

    void Awake()
    {
        lr = GetComponent<LineRenderer>();
    }

	void Update ()
    {
        if (Globals.paused)
        {
            return;
        }
        timer += Time.deltaTime;
        if (timer >= maxLifetime)
        {
            gameObject.SetActive(false);
            return;
        }
        // Width scales with the remaining time; e.g. at timer 0.125 a 3D trail is 0.4 * 0.125 /
        // 0.25 = 0.2 wide.
        float curWidth = ((Globals.is2D) ? startWidth2d : startWidth) * (maxLifetime - timer) / maxLifetime;
        lr.SetWidth(curWidth, curWidth);
    }

    public void Place(Vector3 p1, Vector3 p2)
    {
        lr.SetPosition(0, p1);
        lr.SetPosition(1, p2);
        timer = 0;
        gameObject.SetActive(true);
    }
}
