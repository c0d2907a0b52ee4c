// Stand-in for Unity's Camera (UnityEngine): the registry of cameras (main, allCameras) and the
// projection between world space and screen pixels, perspective and orthographic. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine {
	public class Camera : Behaviour, IEngineComponent {
		static readonly List<Camera> registry = new List<Camera>();
		const float nearClipPlane = 0.3f;

		// Vertical field of view in degrees, used when not orthographic.
		public float fieldOfView = 60f;
		public bool orthographic;
		// Half the vertical size of the view in world units, used when orthographic.
		public float orthographicSize = 5f;
		Rect viewport = new Rect(0f, 0f, 1f, 1f);

		public Camera() { registry.Add(this); }
		void IEngineComponent.Removed() { registry.Remove(this); }

		// Cameras are never rendering here, so there is no current one.
		public static Camera current { get { return null; } }

		// The first enabled camera on an active object tagged "MainCamera".
		public static Camera main {
			get {
				foreach (Camera c in registry) if (Live(c) && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		public static Camera[] allCameras {
			get {
				var list = new List<Camera>();
				foreach (Camera c in registry) if (Live(c)) list.Add(c);
				return list.ToArray();
			}
		}

		static bool Live(Camera c) { return c && c.gameObject != null && c.isActiveAndEnabled; }

		// Normalised viewport rectangle on the screen (0..1, origin bottom left).
		public Rect rect {
			get { return viewport; }
			set {
				float x0 = Mathf.Clamp(value.x, 0f, 1f), y0 = Mathf.Clamp(value.y, 0f, 1f);
				float x1 = Mathf.Clamp(value.x + value.width, 0f, 1f), y1 = Mathf.Clamp(value.y + value.height, 0f, 1f);
				viewport = new Rect(x0, y0, Mathf.Max(0f, x1 - x0), Mathf.Max(0f, y1 - y0));
			}
		}

		Rect PixelRect() {
			return new Rect(viewport.x * Screen.width, viewport.y * Screen.height, viewport.width * Screen.width, viewport.height * Screen.height);
		}

		// Half extents of the view at distance 1 (perspective) or in world units (orthographic).
		void HalfExtents(Rect px, out float hx, out float hy) {
			hy = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			hx = px.height > 0f ? hy * px.width / px.height : hy;
		}

		// Screen pixels (origin bottom left of the screen) plus z, the distance along the camera's
		// forward, to the world point.
		public Vector3 ScreenToWorldPoint(Vector3 position) {
			Rect px = PixelRect();
			HalfExtents(px, out float hx, out float hy);
			float nx = px.width > 0f ? (position.x - px.x) / px.width * 2f - 1f : 0f;
			float ny = px.height > 0f ? (position.y - px.y) / px.height * 2f - 1f : 0f;
			float z = position.z;
			Vector3 local = orthographic ? new Vector3(nx * hx, ny * hy, z) : new Vector3(nx * hx * z, ny * hy * z, z);
			Transform t = transform;
			return t.position + t.rotation * local;
		}

		// The world point to screen pixels; z is its distance along the camera's forward.
		public Vector3 WorldToScreenPoint(Vector3 position) {
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
			Rect px = PixelRect();
			HalfExtents(px, out float hx, out float hy);
			float nx, ny;
			if (orthographic) { nx = local.x / hx; ny = local.y / hy; }
			else { nx = local.x / (local.z * hx); ny = local.y / (local.z * hy); }
			return new Vector3(px.x + (nx + 1f) * 0.5f * px.width, px.y + (ny + 1f) * 0.5f * px.height, local.z);
		}

		// A ray from the near clip plane through the screen point: from the camera's position
		// outwards when perspective, along the camera's forward when orthographic.
		public Ray ScreenPointToRay(Vector3 position) {
			Vector3 onNear = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 dir = orthographic ? transform.forward : onNear - transform.position;
			return new Ray(onNear, dir);
		}
	}
}
