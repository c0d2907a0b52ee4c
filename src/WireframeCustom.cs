/*
 * Draws a grid of lines one unit apart on the object's local XZ plane, from -extent to extent,
 * only into the camera named "Mapedit Camera". Lines at multiples of steps use the first color and
 * all others the second, each set drawn in two passes of immediate-mode GL lines.
 */
using UnityEngine;

public class WireframeCustom : MonoBehaviour {
	public Material lineMaterial;
	public Color[] lineColor = new Color[2];
	public float extent = 25;
	public int steps = 4;
	void Start () {
	}
	
	void Update () {
	
	}
	void OnRenderObject () {
		if (!Camera.current.name.Equals("Mapedit Camera")) { return; }
		lineMaterial.SetPass(0);
		GL.Begin(GL.LINES);

		GL.Color(lineColor[0]);
		Vector3 v;
		for (float i = -extent; i <= extent; i++) {
			// With extent 25 and steps 4, major lines fall at -24, -20 and so on up to 24.
			if (i % steps == 0) {
				v = transform.TransformPoint(new Vector3(i, 0, -extent));
				GL.Vertex(v);
				v = transform.TransformPoint(new Vector3(i, 0, extent));
				GL.Vertex(v);
			}
		}
		for (float i = -extent; i <= extent; i++) {
			if (i % steps == 0) {
				v = transform.TransformPoint(new Vector3(-extent, 0, i));
				GL.Vertex(v);
				v = transform.TransformPoint(new Vector3(extent, 0, i));
				GL.Vertex(v);
			}
		}


		GL.Color(lineColor[1]);
		for (float i = -extent; i <= extent; i++) {
			if (i % steps != 0) {
				v = transform.TransformPoint(new Vector3(i, 0, -extent));
				GL.Vertex(v);
				v = transform.TransformPoint(new Vector3(i, 0, extent));
				GL.Vertex(v);
			}
		}
		for (float i = -extent; i <= extent; i++) {
			if (i % steps != 0) {
				v = transform.TransformPoint(new Vector3(-extent, 0, i));
				GL.Vertex(v);
				v = transform.TransformPoint(new Vector3(extent, 0, i));
				GL.Vertex(v);
			}
		}
		GL.End();
	}
}
