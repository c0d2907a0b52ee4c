/*
 * Each unpaused frame, turns the object to share the main camera's forward and up directions.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    private Transform m_Camera;
    private void Start()
    {
        m_Camera = Globals.me.mainCamTr;
    }

    private void Update()
    {
        if (Globals.paused)
        {
            return;
        }
        transform.LookAt(transform.position + m_Camera.rotation * Vector3.forward, m_Camera.rotation * Vector3.up);
    }
}
