// Stand-in for Unity's Transform and RectTransform (UnityEngine): the hierarchy, local and world
// placement, and the UI rectangles laid out in screen pixels under a root canvas.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable {
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTr;
		Vector3 localPos;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;

		internal virtual void CopyLocalTo(Transform t) { t.localPos = localPos; t.localRot = localRot; t.localScl = localScl; }
		internal void AttachTo(Transform p) {
			if (parentTr != null) parentTr.children.Remove(this);
			parentTr = p;
			if (p != null) p.children.Add(this);
		}

		public Transform parent { get { return parentTr; } set { SetParent(value, true); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		/// <summary>
		/// Unlike Unity, which does not let a transform be parented under itself or one of its own
		/// descendants, nothing here stops that, and the parent chain could then loop.
		/// </summary>
		public void SetParent(Transform p, bool worldPositionStays) {
			if (p == parentTr) return;
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scl = lossyScale;
			bool before = gameObject.activeInHierarchy;
			AttachTo(p);
			if (worldPositionStays) {
				localScl = p == null ? scl : Div(scl, p.lossyScale);
				rotation = rot; position = pos;
			}
			if (before != gameObject.activeInHierarchy) EngineLoop.ActivationChanged(gameObject, !before);
		}
		public Transform root { get { Transform t = this; while (t.parentTr != null) t = t.parentTr; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }
		/// <summary>
		/// A root transform gives 0 in this stub, unlike Unity, which gives its index among the
		/// scene's root objects.
		/// </summary>
		public int GetSiblingIndex() { return parentTr == null ? 0 : parentTr.children.IndexOf(this); }
		/// <summary>
		/// For a root transform this does nothing in this stub, unlike Unity, where it reorders the
		/// scene's root objects.
		/// </summary>
		public void SetSiblingIndex(int i) { if (parentTr == null) return; parentTr.children.Remove(this); parentTr.children.Insert(Mathf.Clamp(i, 0, parentTr.children.Count), this); }
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parentTr) if (t == p) return true; return false; }

		// Finds a child by name, or a descendant by a "a/b/c" path.
		public Transform Find(string path) {
			Transform t = this;
			foreach (string part in path.Split('/')) {
				Transform next = null;
				foreach (Transform ch in t.children) if (ch.name == part) { next = ch; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public virtual Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = Quaternion.Normalized(value); } }	// kept a unit rotation, as Unity does
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }
		public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

		public Vector3 position {
			get { return parentTr == null ? localPosition : parentTr.TransformPoint(localPosition); }
			set { localPosition = parentTr == null ? value : parentTr.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentTr == null ? localRot : parentTr.rotation * localRot; }
			set { localRot = Quaternion.Normalized(parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value); }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		/// <summary>
		/// This multiplies the scales axis by axis and ignores rotation, unlike Unity, whose lossy
		/// scale comes from the world matrix and so differs under a rotated, unevenly scaled
		/// parent.
		/// </summary>
		public Vector3 lossyScale { get { return parentTr == null ? localScl : Vector3.Scale(parentTr.lossyScale, localScl); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

		public Vector3 TransformPoint(Vector3 p) {
			Vector3 q = localPosition + localRot * Vector3.Scale(localScl, p);
			return parentTr == null ? q : parentTr.TransformPoint(q);
		}
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p) {
			if (parentTr != null) p = parentTr.InverseTransformPoint(p);
			return Div(Quaternion.Inverse(localRot) * (p - localPosition), localScl);
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 TransformDirection(float x, float y, float z) { return rotation * new Vector3(x, y, z); }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public Vector3 TransformVector(Vector3 v) { return TransformPoint(v) - TransformPoint(Vector3.zero); }

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) {
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRot = localRot * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) { Rotate(new Vector3(x, y, z), relativeTo); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) {
			if (relativeTo == Space.Self) localRot = localRot * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}
		public void Translate(Vector3 v, Space relativeTo = Space.Self) { position += relativeTo == Space.Self ? TransformDirection(v) : v; }
		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Vector3 target) { LookAt(target, Vector3.up); }
		public void LookAt(Vector3 target, Vector3 worldUp) { Vector3 d = target - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp); }

		internal static Vector3 Div(Vector3 a, Vector3 b) {
			return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
		}
	}

	// The rectangle of a UI element; its world position is in screen pixels, a root canvas fills the screen.
	public class RectTransform : Transform {
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition, sizeDelta = new Vector2(100, 100);
		float z;

		internal override void CopyLocalTo(Transform t) {
			base.CopyLocalTo(t);
			var r = (RectTransform)t;
			r.anchorMin = anchorMin; r.anchorMax = anchorMax; r.pivot = pivot; r.anchoredPosition = anchoredPosition; r.sizeDelta = sizeDelta; r.z = z;
		}

		Rect ParentRect() {
			if (parent is RectTransform p) return p.rect;
			return GetComponent<Canvas>() ? new Rect(0, 0, Screen.width, Screen.height) : new Rect();	// as Unity, a parentless element is placed relative to nothing
		}
		Vector2 Size() {
			Rect pr = ParentRect();
			return new Vector2((anchorMax.x - anchorMin.x) * pr.width + sizeDelta.x, (anchorMax.y - anchorMin.y) * pr.height + sizeDelta.y);
		}
		Vector2 AnchorPoint() {
			Rect pr = ParentRect();
			return new Vector2(pr.x + pr.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), pr.y + pr.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
		}
		public Rect rect { get { Vector2 s = Size(); return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y); } }
		public override Vector3 localPosition {
			get { Vector2 a = AnchorPoint(); return new Vector3(a.x + anchoredPosition.x, a.y + anchoredPosition.y, z); }
			set { Vector2 a = AnchorPoint(); anchoredPosition = new Vector2(value.x - a.x, value.y - a.y); z = value.z; }
		}
		public Vector3 anchoredPosition3D {
			get { return new Vector3(anchoredPosition.x, anchoredPosition.y, z); }
			set { anchoredPosition = new Vector2(value.x, value.y); z = value.z; }
		}
		public Vector2 offsetMin {
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
		}
		public Vector2 offsetMax {
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
		}
		// Corners in world space (screen pixels): bottom left, top left, top right, bottom right.
		public void GetWorldCorners(Vector3[] corners) {
			// A null array or one shorter than four throws here, unlike Unity, which logs an error
			// and returns without filling anything.
			Rect r = rect;
			corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0));
			corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0));
			corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0));
			corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0));
		}
	}
}
