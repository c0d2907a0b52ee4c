/*
 * Before this camera culls, asks every laser line and pickup to update its visibility for the
 * camera or pid.
 */
using UnityEngine;

public class CustomCuller : MonoBehaviour
{
	public int pid = 0;
	
	private Camera cam;
	
	void Awake()
	{
		cam = GetComponent<Camera>();
	}
	
	private void OnPreCull()
	{
		foreach (Laserline2 lsr in Laserline2.list)
			lsr.CheckVisibility(cam);
		
		foreach (Pickup pcup in Pickup.list)
			pcup.CheckVisibility(pid);
	}
}
