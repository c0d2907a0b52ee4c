/*
 * Deletes triangle number tri from the mesh and moves the object 2*tri units right; tri 2 drops
 * indices 6 to 8.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestCube : MonoBehaviour {
	public int tri;
	void Start() {
		var m = GetComponent<MeshFilter>().mesh;
		var triangles = new List<int>(m.triangles);
		for (int i = 0; i < 3; i++) {
			triangles.RemoveAt(tri*3);
		}

		m.triangles = triangles.ToArray();
		transform.position += 2*tri*Vector3.right;
		name = "cube"+tri;
	}
}
