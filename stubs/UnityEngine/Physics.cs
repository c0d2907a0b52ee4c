// Stands in for Unity's physics (UnityEngine): colliders, ray and sphere casts, layer masks, the
// CharacterController's sliding moves and simple Rigidbody motion in the fixed step.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// Imitates Unity's physics with simple geometry: each collider is reduced to an oriented box
	/// or a capsule, and ray and sphere casts test those shapes one by one for the nearest hit.
	/// Colliders and rigidbodies add themselves to shared static lists when they are constructed.
	/// The fixed step first takes a snapshot of every usable collider, then moves each
	/// non-kinematic Rigidbody against that snapshot, and only afterwards sends OnCollisionEnter.
	/// CharacterController.Move sweeps axis-aligned boxes one axis at a time instead of a capsule.
	/// </summary>
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
	[Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64 }
	[Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	public static class LayerMask {
		// The project's layer names by number; the game's start sets its own (8 "Block", 9 "Hitmask", ...).
		public static readonly string[] Names = new string[32];
		static LayerMask() { Names[0] = "Default"; Names[1] = "TransparentFX"; Names[2] = "Ignore Raycast"; Names[4] = "Water"; Names[5] = "UI"; }

		public static int GetMask(params string[] layerNames) {
			int mask = 0;
			foreach (string n in layerNames) {
				int i = Array.IndexOf(Names, n);
				if (n != null && i >= 0) mask |= 1 << i;
			}
			return mask;
		}
	}

	public struct RaycastHit {
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		// The hit rigidbody's transform if the collider belongs to one, else the collider's.
		public Transform transform {
			get {
				if (collider == null) return null;
				Rigidbody rb = collider.attachedRigidbody;
				return rb != null ? rb.transform : collider.transform;
			}
		}
	}

	public class Collision {
		public Vector3 relativeVelocity { get; internal set; }
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
	}

	// A collider's placement in the world: an oriented box, or a capsule (a sphere when a == b).
	struct Shape {
		public bool valid, box;
		public Vector3 c, ax, ay, az, half;
		public Vector3 a, b;
		public float r;
	}

	public abstract class Collider : Component, IEngineComponent {
		public bool enabled = true;
		public bool isTrigger;	// hit by rays, passed through by moving bodies

		protected Collider() { Physics.colliders.Add(this); }
		void IEngineComponent.Removed() { Physics.colliders.Remove(this); }

		internal abstract Shape WorldShape();
		internal bool Usable { get { return !destroyed && enabled && gameObject.activeInHierarchy; } }
		internal Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		// The world axis-aligned box around the collider.
		public Bounds bounds {
			get {
				Shape s = WorldShape();
				if (!s.valid) return new Bounds(transform.position, Vector3.zero);
				Physics.Aabb(s, out Vector3 lo, out Vector3 hi);
				return new Bounds((lo + hi) * 0.5f, hi - lo);
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = default(RaycastHit);
			if (!Usable) return false;
			Shape s = WorldShape();
			if (!s.valid || !Physics.CastShape(s, ray.origin, ray.direction, 0, maxDistance, out float t, out Vector3 n)) return false;
			hitInfo = new RaycastHit { point = ray.origin + ray.direction * t, normal = n, distance = t, collider = this };
			return true;
		}
	}

	public class BoxCollider : Collider {
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Shape WorldShape() { return Physics.BoxShape(transform, center, size); }
	}

	public class SphereCollider : Collider {
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal override Shape WorldShape() {
			Vector3 s = Physics.Abs(transform.lossyScale);
			return Physics.CapsuleShape(transform.TransformPoint(center), Vector3.up, 0, radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)));
		}
	}

	public class CapsuleCollider : Collider {
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		// The axis the capsule lies along: 0 X, 1 Y, 2 Z of its object.
		public int direction { get; set; } = 1;
		internal override Shape WorldShape() {
			Vector3 s = Physics.Abs(transform.lossyScale);
			int d = Mathf.Clamp(direction, 0, 2);
			float along = Physics.At(s, d), across = Mathf.Max(Physics.At(s, (d + 1) % 3), Physics.At(s, (d + 2) % 3));
			float r = radius * across;
			Vector3 axis = transform.rotation * (d == 0 ? Vector3.right : d == 1 ? Vector3.up : Vector3.forward);
			return Physics.CapsuleShape(transform.TransformPoint(center), axis, Mathf.Max(0, height * along * 0.5f - r), r);
		}
	}

	// Its mesh's bounds as a box (the mesh set here, else the object's MeshFilter's).
	public class MeshCollider : Collider {
		public Mesh sharedMesh { get; set; }
		/// <summary>
		/// Collides as the box of the mesh's bounds, unlike Unity's MeshCollider, which uses the
		/// mesh's triangles (or its convex hull when convex). With no mesh the shape is invalid,
		/// and every query here skips it.
		/// </summary>
		internal override Shape WorldShape() {
			Mesh m = sharedMesh;
			if (m == null) { MeshFilter mf = GetComponent<MeshFilter>(); if (mf != null) m = mf.sharedMesh; }
			if (m == null) return default(Shape);
			Bounds b = m.bounds;
			return Physics.BoxShape(transform, b.center, b.max - b.min);
		}
	}

	// An upright capsule moved by Move: swept as its box against the other colliders' boxes, axis by axis.
	public class CharacterController : Collider {
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public float stepOffset { get; set; } = 0.3f;
		public bool isGrounded { get; private set; }
		public Vector3 velocity { get; private set; }

		const float Skin = 0.01f, Eps = 0.001f, Pen = 0.05f;

		internal override Shape WorldShape() {
			Vector3 s = Physics.Abs(transform.lossyScale);
			float r = radius * Mathf.Max(s.x, s.z);
			return Physics.CapsuleShape(transform.TransformPoint(center), Vector3.up, Mathf.Max(0, height * s.y * 0.5f - r), r);
		}

		/// <summary>
		/// Unlike Unity's capsule sweep with slopeLimit, this moves the world bounding box one axis
		/// at a time (vertical first, then X, then Z) against other colliders' boxes. Rotated or
		/// round obstacles therefore block as their bounding boxes, and slopes act only as steps or
		/// walls.
		/// </summary>
		public CollisionFlags Move(Vector3 motion) {
			if (!Usable) return CollisionFlags.None;
			Physics.Aabb(WorldShape(), out Vector3 lo, out Vector3 hi);
			Vector3 start = lo;
			float reach = motion.magnitude + stepOffset + 1f;
			var boxes = new List<Vector3>();
			foreach (Collider c in Physics.colliders) {
				if (!c.Usable || c.isTrigger || c.transform.IsChildOf(transform)) continue;
				Shape s = c.WorldShape();
				if (!s.valid) continue;
				Physics.Aabb(s, out Vector3 blo, out Vector3 bhi);
				if (blo.x > hi.x + reach || blo.y > hi.y + reach || blo.z > hi.z + reach || bhi.x < lo.x - reach || bhi.y < lo.y - reach || bhi.z < lo.z - reach) continue;
				boxes.Add(blo); boxes.Add(bhi);
			}
			CollisionFlags flags = CollisionFlags.None;
			if (motion.y != 0 && Sweep(ref lo, ref hi, 1, motion.y, boxes, out int _))
				flags |= motion.y < 0 ? CollisionFlags.Below : CollisionFlags.Above;
			bool canStep = isGrounded || (flags & CollisionFlags.Below) != 0;
			for (int axis = 0; axis <= 2; axis += 2) {
				float m = Physics.At(motion, axis);
				if (m == 0) continue;
				Vector3 lo0 = lo, hi0 = hi;
				if (!Sweep(ref lo, ref hi, axis, m, boxes, out int blocker)) continue;
				if (canStep && TryStep(ref lo, ref hi, lo0, hi0, axis, m, boxes, blocker, ref flags)) continue;
				flags |= CollisionFlags.Sides;
			}
			transform.position += lo - start;
			velocity = Time.deltaTime > 0 ? (lo - start) / Time.deltaTime : Vector3.zero;
			isGrounded = (flags & CollisionFlags.Below) != 0;
			return flags;
		}

		// Raises the box onto the blocker's top if that is within stepOffset of the feet and there is room.
		bool TryStep(ref Vector3 lo, ref Vector3 hi, Vector3 lo0, Vector3 hi0, int axis, float m, List<Vector3> boxes, int blocker, ref CollisionFlags flags) {
			float rise = boxes[blocker * 2 + 1].y - lo0.y + Skin;
			if (rise <= 0 || rise > stepOffset + Skin) return false;
			Vector3 slo = lo0, shi = hi0;
			if (Sweep(ref slo, ref shi, 1, rise, boxes, out int _)) return false;
			bool blocked = Sweep(ref slo, ref shi, axis, m, boxes, out int _);
			if (Mathf.Abs(Physics.At(slo, axis) - Physics.At(lo0, axis)) <= Mathf.Abs(Physics.At(lo, axis) - Physics.At(lo0, axis)) + 1e-4f) return false;
			lo = slo; hi = shi;
			if (blocked) flags |= CollisionFlags.Sides;
			return true;
		}

		// Moves the box by m along axis up to a skin short of the first box in the way; true if one stopped it.
		static bool Sweep(ref Vector3 lo, ref Vector3 hi, int axis, float m, List<Vector3> boxes, out int blocker) {
			float allowed = Mathf.Abs(m);
			blocker = -1;
			for (int i = 0; i < boxes.Count; i += 2) {
				Vector3 blo = boxes[i], bhi = boxes[i + 1];
				bool across = true;
				for (int j = 0; j < 3 && across; j++)
					if (j != axis) across = Physics.At(lo, j) < Physics.At(bhi, j) - Eps && Physics.At(hi, j) > Physics.At(blo, j) + Eps;
				if (!across) continue;
				float gap = m > 0 ? Physics.At(blo, axis) - Physics.At(hi, axis) : Physics.At(lo, axis) - Physics.At(bhi, axis);
				if (gap < -Pen - Eps) continue;
				float a = Mathf.Max(0, gap - Skin);
				if (a < allowed) { allowed = a; blocker = i / 2; }
			}
			Vector3 d = Physics.Axis(axis) * (m > 0 ? allowed : -allowed);
			lo += d; hi += d;
			return blocker >= 0;
		}
	}

	public class Rigidbody : Component, IEngineComponent {
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public RigidbodyConstraints constraints { get; set; }
		Vector3 com, inertia, accel, angAccel;
		bool comSet, inertiaSet;
		List<Collider> contacts = new List<Collider>();

		const float Skin = 0.005f, Friction = 0.6f, MaxSpin = 7f;

		public Rigidbody() { Physics.bodies.Add(this); EngineLoop.physicsStep = Physics.Step; }
		void IEngineComponent.Removed() { Physics.bodies.Remove(this); }

		// Local; by default its first collider's centre.
		public Vector3 centerOfMass {
			// The default takes only the first valid collider's centre, where Unity derives the
			// centre of mass from all of the body's colliders.
			get {
				if (comSet) return com;
				Shape s = FirstShape();
				return s.valid ? transform.InverseTransformPoint(s.box ? s.c : (s.a + s.b) * 0.5f) : Vector3.zero;
			}
			set { com = value; comSet = true; }
		}
		// Diagonal, in the body's axes; by default from its first collider's size and the mass.
		public Vector3 inertiaTensor {
			// Like centerOfMass, the default comes from the first valid collider only, with the
			// capsule case approximated, where Unity computes the tensor from all attached
			// colliders.
			get {
				if (inertiaSet) return inertia;
				Shape s = FirstShape();
				Vector3 i;
				if (!s.valid) i = Vector3.one * 0.001f;
				else if (s.box) i = new Vector3(s.half.y * s.half.y + s.half.z * s.half.z, s.half.x * s.half.x + s.half.z * s.half.z, s.half.x * s.half.x + s.half.y * s.half.y) / 3f;
				else { float l = (s.b - s.a).magnitude * 0.5f + s.r; i = Vector3.one * 0.4f * Mathf.Max(s.r * s.r, l * s.r); }
				return Vector3.Max(i * mass, Vector3.one * 1e-4f);
			}
			set { inertia = value; inertiaSet = true; }
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
			switch (mode) {
				case ForceMode.Force: accel += force / mass; break;
				case ForceMode.Acceleration: accel += force; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				default: velocity += force; break;
			}
		}
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) {
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - transform.TransformPoint(centerOfMass), force), mode);
		}
		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { AddTorque(transform.rotation * torque, mode); }

		void AddTorque(Vector3 torque, ForceMode mode) {
			if (mode == ForceMode.Force || mode == ForceMode.Impulse) {
				Quaternion q = transform.rotation;
				torque = q * Transform.Div(Quaternion.Inverse(q) * torque, inertiaTensor);
			}
			if (mode == ForceMode.Force || mode == ForceMode.Acceleration) angAccel += torque;
			else angularVelocity += torque;
		}

		Shape FirstShape() {
			foreach (Collider c in GetComponentsInChildren<Collider>(true)) { Shape s = c.WorldShape(); if (s.valid) return s; }
			return default(Shape);
		}

		Vector3 Freeze(Vector3 v, int firstBit) {
			int f = (int)constraints / firstBit;
			return new Vector3((f & 1) != 0 ? 0 : v.x, (f & 2) != 0 ? 0 : v.y, (f & 4) != 0 ? 0 : v.z);
		}

		// One fixed step: forces, gravity, drag, then the move swept against the other colliders.
		internal void Simulate(float dt, List<Physics.Entry> world, List<KeyValuePair<Rigidbody, Collision>> entered) {
			// Unlike Unity's solver, each own collider is swept as a sphere against the step's
			// static snapshot. There is no bounce, other bodies are never pushed, and a hit only
			// removes the velocity into the surface and takes off a fixed friction.
			Vector3 v = velocity + (accel + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
			Vector3 w = angularVelocity + angAccel * dt;
			accel = angAccel = Vector3.zero;
			v = Freeze(v * Mathf.Max(0, 1 - drag * dt), 2);
			w = Freeze(w * Mathf.Max(0, 1 - angularDrag * dt), 16);
			if (w.magnitude > MaxSpin) w = w.normalized * MaxSpin;

			// Each own collider moves as a sphere about its centre; with no collider at all, a small sphere.
			var centres = new List<Vector3>();
			var radii = new List<float>();
			Collider[] own = GetComponentsInChildren<Collider>();
			foreach (Collider c in own) {
				if (!c.enabled) continue;
				Shape s = c.WorldShape();
				if (!s.valid) continue;
				centres.Add(s.box ? s.c : (s.a + s.b) * 0.5f);
				radii.Add(s.box ? Mathf.Max(0.005f, Mathf.Min(s.half.x, Mathf.Min(s.half.y, s.half.z))) : s.r);
			}
			if (own.Length == 0) { centres.Add(transform.position); radii.Add(0.05f); }

			Vector3 moved = Vector3.zero, disp = v * dt;
			var touched = new List<Collider>();
			for (int iter = 0; iter < 4 && centres.Count > 0; iter++) {
				float len = disp.magnitude;
				if (len < 1e-7f) break;
				Vector3 dir = disp / len;
				Physics.Entry hitE = default(Physics.Entry);
				float best = len + Skin;
				Vector3 n = Vector3.zero;
				for (int k = 0; k < centres.Count; k++) {
					Vector3 o = centres[k] + moved;
					foreach (Physics.Entry e in world) {
						if (e.collider.transform.IsChildOf(transform) || !Physics.Near(e, o, disp, radii[k] + Skin)) continue;
						if (Physics.CastShape(e.shape, o, dir, radii[k], best, out float t, out Vector3 nn)) { best = t; n = nn; hitE = e; }
					}
				}
				if (hitE.collider == null) { moved += disp; disp = Vector3.zero; break; }
				float advance = Mathf.Min(len, Mathf.Max(0, best - Skin));
				moved += dir * advance;
				if (!touched.Contains(hitE.collider)) {
					touched.Add(hitE.collider);
					if (!contacts.Contains(hitE.collider)) {
						Rigidbody other = hitE.collider.attachedRigidbody;
						entered.Add(new KeyValuePair<Rigidbody, Collision>(this, new Collision { relativeVelocity = (other != null ? other.velocity : Vector3.zero) - v, collider = hitE.collider }));
					}
				}
				float vn = Vector3.Dot(v, n);
				if (vn < 0) {
					v -= n * vn;
					Vector3 vt = v - n * Vector3.Dot(v, n);
					float vtm = vt.magnitude, stop = -vn * Friction;
					v -= vtm <= stop ? vt : vt * (stop / vtm);
					w *= 0.9f;
				}
				disp = dir * (len - advance);
				float dn = Vector3.Dot(disp, n);
				if (dn < 0) disp -= n * dn;
				disp = Freeze(disp, 2);
			}
			if (centres.Count == 0) moved = disp;

			// Contacts kept from the last step while still within reach, so resting makes no new contact.
			foreach (Collider c in contacts) {
				if (touched.Contains(c) || !c.Usable || c.isTrigger) continue;
				Shape s = c.WorldShape();
				for (int k = 0; k < centres.Count; k++)
					if (s.valid && Physics.Distance(s, centres[k] + moved) <= radii[k] + 3 * Skin) { touched.Add(c); break; }
			}
			contacts = touched;

			transform.position += moved;
			float spin = w.magnitude;
			if (spin > 0) {
				Vector3 pivot = centres.Count > 0 ? centres[0] + moved : transform.TransformPoint(centerOfMass);
				Quaternion q = Quaternion.AngleAxis(spin * dt * Mathf.Rad2Deg, w / spin);
				transform.position = pivot + q * (transform.position - pivot);
				transform.rotation = q * transform.rotation;
			}
			velocity = v;
			angularVelocity = w;
		}
	}

	public static class Physics {
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
		const int DefaultRaycastLayers = ~(1 << 2);
		internal static readonly List<Collider> colliders = new List<Collider>();
		internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();

		internal struct Entry {
			public Collider collider;
			public Shape shape;
			public Vector3 lo, hi;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Cast(origin, direction, 0, maxDistance, layerMask, out RaycastHit _);
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Cast(origin, direction, 0, maxDistance, layerMask, out hitInfo);
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Cast(ray.origin, ray.direction, 0, maxDistance, layerMask, out hitInfo);
		}
		public static bool SphereCast(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Cast(ray.origin, ray.direction, radius, maxDistance, layerMask, out RaycastHit _);
		}
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Cast(origin, direction, radius, maxDistance, layerMask, out hitInfo);
		}

		// The nearest hit of a ray or swept sphere; colliders it starts inside are not hit.
		static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int mask, out RaycastHit hit) {
			hit = default(RaycastHit);
			float len = direction.magnitude;
			if (len < 1e-12f) return false;
			Vector3 d = direction / len, n = Vector3.zero;
			float best = maxDistance;
			Collider found = null;
			foreach (Collider c in colliders) {
				if (!c.Usable || (mask & (1 << c.gameObject.layer)) == 0) continue;
				Shape s = c.WorldShape();
				if (s.valid && CastShape(s, origin, d, radius, best, out float t, out Vector3 nn)) { best = t; n = nn; found = c; }
			}
			if (found == null) return false;
			hit = new RaycastHit { point = origin + d * best - n * radius, normal = n, distance = best, collider = found };
			return true;
		}

		// The fixed step: every simulated body moves against the colliders as they stood at its start.
		internal static void Step(float dt) {
			var world = new List<Entry>();
			foreach (Collider c in colliders) {
				if (!c.Usable) continue;
				Shape s = c.WorldShape();
				if (!s.valid) continue;
				Aabb(s, out Vector3 lo, out Vector3 hi);
				world.Add(new Entry { collider = c, shape = s, lo = lo, hi = hi });
			}
			var entered = new List<KeyValuePair<Rigidbody, Collision>>();
			foreach (Rigidbody rb in bodies.ToArray())
				if (!rb.destroyed && !rb.isKinematic && rb.gameObject.activeInHierarchy) rb.Simulate(dt, world, entered);
			// This step sends only OnCollisionEnter, and only to the moving body. Unity also sends
			// it to the other object, and sends stay, exit and trigger messages.
			foreach (var e in entered)
				if (!e.Key.destroyed) EngineLoop.SendToObject(e.Key.gameObject, "OnCollisionEnter", e.Value);
		}

		// Whether a sphere of radius r swept by disp from o can reach the entry's box.
		internal static bool Near(Entry e, Vector3 o, Vector3 disp, float r) {
			Vector3 lo = Vector3.Min(o, o + disp) - Vector3.one * r, hi = Vector3.Max(o, o + disp) + Vector3.one * r;
			return lo.x <= e.hi.x && lo.y <= e.hi.y && lo.z <= e.hi.z && hi.x >= e.lo.x && hi.y >= e.lo.y && hi.z >= e.lo.z;
		}

		// World position, rotation and scale in one walk up the hierarchy (as Transform computes them).
		internal static void Pose(Transform t, out Vector3 pos, out Quaternion rot, out Vector3 scale) {
			if (t.parent == null) { pos = t.localPosition; rot = t.localRotation; scale = t.localScale; return; }
			Pose(t.parent, out Vector3 pp, out Quaternion pr, out Vector3 ps);
			pos = pp + pr * Vector3.Scale(ps, t.localPosition);
			rot = pr * t.localRotation;
			scale = Vector3.Scale(ps, t.localScale);
		}

		internal static Shape BoxShape(Transform t, Vector3 center, Vector3 size) {
			Pose(t, out Vector3 pos, out Quaternion q, out Vector3 scale);
			return new Shape {
				valid = true, box = true, c = pos + q * Vector3.Scale(scale, center),
				ax = q * Vector3.right, ay = q * Vector3.up, az = q * Vector3.forward,
				half = Abs(Vector3.Scale(size, scale)) * 0.5f
			};
		}
		internal static Shape CapsuleShape(Vector3 c, Vector3 axis, float halfLength, float r) {
			return new Shape { valid = r > 0, a = c - axis * halfLength, b = c + axis * halfLength, r = r };
		}

		internal static void Aabb(Shape s, out Vector3 lo, out Vector3 hi) {
			if (s.box) {
				Vector3 e = Abs(s.ax) * s.half.x + Abs(s.ay) * s.half.y + Abs(s.az) * s.half.z;
				lo = s.c - e; hi = s.c + e;
			} else {
				Vector3 r = Vector3.one * s.r;
				lo = Vector3.Min(s.a, s.b) - r; hi = Vector3.Max(s.a, s.b) + r;
			}
		}

		// Distance from p to the shape's surface, 0 or less inside.
		internal static float Distance(Shape s, Vector3 p) {
			if (s.box) {
				Vector3 l = ToBox(s, p);
				return (l - Clamp(l, s.half)).magnitude;
			}
			return (p - Closest(s.a, s.b, p)).magnitude - s.r;
		}

		// Sweeps a sphere of radius R (0: a ray) from o along unit d; the first touch within maxD.
		internal static bool CastShape(Shape s, Vector3 o, Vector3 d, float R, float maxD, out float t, out Vector3 n) {
			n = Vector3.zero;
			if (!s.box) {
				float rr = s.r + R;
				if ((o - Closest(s.a, s.b, o)).sqrMagnitude < rr * rr || !RayCapsule(o, d, s.a, s.b, rr, out t) || t > maxD) { t = 0; return false; }
				Vector3 p = o + d * t;
				n = (p - Closest(s.a, s.b, p)).normalized;
				return true;
			}
			Vector3 lo = ToBox(s, o), ld = new Vector3(Vector3.Dot(d, s.ax), Vector3.Dot(d, s.ay), Vector3.Dot(d, s.az)), h = s.half, nl;
			t = 0;
			if (R <= 0) {
				if (!Slab(lo, ld, h, out float te, out float tx, out int axis) || te < 0 || te > maxD) return false;
				t = te;
				nl = Axis(axis) * (At(ld, axis) > 0 ? -1 : 1);
			} else {
				if ((lo - Clamp(lo, h)).sqrMagnitude < R * R) return false;
				if (!Slab(lo, ld, h + Vector3.one * R, out float te, out float tx, out int axis) || tx < 0) return false;
				float best = float.PositiveInfinity;
				if (te >= 0) {
					Vector3 p = lo + ld * te;
					bool face = true;
					for (int j = 0; j < 3; j++) if (j != axis && Mathf.Abs(At(p, j)) > At(h, j) + 1e-5f) face = false;
					if (face) best = te;
				}
				if (float.IsPositiveInfinity(best))
					for (int k = 0; k < 3; k++)
						for (int sa = -1; sa <= 1; sa += 2)
							for (int sb = -1; sb <= 1; sb += 2) {
								int i = (k + 1) % 3, j = (k + 2) % 3;
								Vector3 e = Axis(i) * (sa * At(h, i)) + Axis(j) * (sb * At(h, j));
								if (RayCapsule(lo, ld, e - Axis(k) * At(h, k), e + Axis(k) * At(h, k), R, out float te2) && te2 < best) best = te2;
							}
				if (best > maxD) return false;
				t = best;
				Vector3 cpos = lo + ld * t;
				nl = (cpos - Clamp(cpos, h)).normalized;
			}
			n = (s.ax * nl.x + s.ay * nl.y + s.az * nl.z).normalized;
			return true;
		}

		static bool Slab(Vector3 o, Vector3 d, Vector3 h, out float te, out float tx, out int axis) {
			te = float.NegativeInfinity; tx = float.PositiveInfinity; axis = 0;
			for (int i = 0; i < 3; i++) {
				float oi = At(o, i), di = At(d, i), hi = At(h, i);
				if (Mathf.Abs(di) < 1e-9f) { if (Mathf.Abs(oi) > hi) return false; continue; }
				float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
				if (t1 > te) { te = t1; axis = i; }
				if (t2 < tx) tx = t2;
				if (te > tx) return false;
			}
			return true;
		}

		// First entry of a ray from outside into the capsule of segment a-b and radius r.
		static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t) {
			t = float.PositiveInfinity;
			Vector3 ab = b - a, ao = o - a;
			float abl2 = Vector3.Dot(ab, ab);
			if (abl2 > 1e-12f) {
				float abd = Vector3.Dot(ab, d), abao = Vector3.Dot(ab, ao);
				float A = abl2 - abd * abd, B = abl2 * Vector3.Dot(ao, d) - abao * abd, C = abl2 * Vector3.Dot(ao, ao) - abao * abao - r * r * abl2;
				float disc = B * B - A * C;
				if (A > 1e-12f && disc >= 0) {
					float t0 = (-B - Mathf.Sqrt(disc)) / A, y = abao + t0 * abd;
					if (t0 >= 0 && y >= 0 && y <= abl2) t = t0;
				}
				if (RaySphere(o, d, b, r, out float tb) && tb < t) t = tb;
			}
			if (RaySphere(o, d, a, r, out float ta) && ta < t) t = ta;
			return !float.IsPositiveInfinity(t);
		}

		static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t) {
			Vector3 oc = o - c;
			float b = Vector3.Dot(oc, d), disc = b * b - (Vector3.Dot(oc, oc) - r * r);
			t = disc < 0 ? -1 : -b - Mathf.Sqrt(disc);
			return t >= 0;
		}

		static Vector3 Closest(Vector3 a, Vector3 b, Vector3 p) {
			Vector3 ab = b - a;
			float l2 = Vector3.Dot(ab, ab);
			return l2 < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l2);
		}
		static Vector3 ToBox(Shape s, Vector3 p) { Vector3 r = p - s.c; return new Vector3(Vector3.Dot(r, s.ax), Vector3.Dot(r, s.ay), Vector3.Dot(r, s.az)); }
		static Vector3 Clamp(Vector3 p, Vector3 h) { return new Vector3(Mathf.Clamp(p.x, -h.x, h.x), Mathf.Clamp(p.y, -h.y, h.y), Mathf.Clamp(p.z, -h.z, h.z)); }
		internal static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
		internal static float At(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }
		internal static Vector3 Axis(int i) { return i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward; }
	}
}
