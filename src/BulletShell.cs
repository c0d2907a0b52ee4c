/*
 * Pooled ejected shell. Place resets its motion and kicks it. Update adds extra gravity and
 * deactivates the shell after 4 seconds of unpaused time, or at once while the map editor is open.
 */
using UnityEngine;

public class BulletShell : MonoBehaviour
{
    public const float maxLifetime = 4f;
    public const float shellSpinRadius = 1f;

    public float extraGrav = 3f;
    float lifetime;
    Rigidbody rb;
    MeshRenderer smr;

    void Awake()
    {
        lifetime = maxLifetime;
        rb = GetComponent<Rigidbody>();
        smr = GetComponent<MeshRenderer>();
    }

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
        // Adds extraGrav times normal gravity on top of the rigidbody's own gravity, scaled by
        // frame time.
        rb.AddForce(Physics.gravity * extraGrav * Time.deltaTime);
        lifetime -= Time.deltaTime;
        if (lifetime < 0)
        {
            gameObject.SetActive(false);
        }
    }

    public void Place(Vector3 pos, Quaternion rot, Vector3 force)
    {
        transform.position = pos;
        transform.rotation = rot;
        lifetime = maxLifetime;
        gameObject.SetActive(true);
        // Velocities are cleared so a reused shell carries no motion over from its previous
        // flight.
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        // The impulse is applied at a random point one unit from the centre, so it also sets the
        // shell spinning.
        rb.AddForceAtPosition(force, transform.position + shellSpinRadius * Random.onUnitSphere, ForceMode.Impulse);

        if (Options.shells == 1)
            smr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
    }
}
