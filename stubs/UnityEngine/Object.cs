// Stand-in for Unity's object model (UnityEngine): Object with its null semantics, Instantiate and
// Destroy; GameObject, Component, Behaviour and MonoBehaviour with their life cycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	/// <summary>
	/// The tooltip text passed in is dropped here, whereas Unity's TooltipAttribute keeps it in a
	/// public field.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
	/// <summary>
	/// The limits passed in are dropped here, whereas Unity's RangeAttribute keeps them as public
	/// min and max fields.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

	public class Object {
		string objectName = "";
		internal bool destroyed;
		public virtual string name { get { return objectName; } set { objectName = value; } }

		public static bool operator ==(Object a, Object b) {
			bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !(o is null) && !o.destroyed; }
		public override bool Equals(object o) { return o is Object u ? this == u : o == null && destroyed; }
		public override int GetHashCode() { return base.GetHashCode(); }
		/// <summary>
		/// Unity writes the full type name including its namespace, for example "Cube
		/// (UnityEngine.GameObject)"; this stub writes only the short type name.
		/// </summary>
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (obj) EngineLoop.ScheduleDestroy(obj, t); }
		public static void DontDestroyOnLoad(Object obj) {
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go) go.transform.root.gameObject.keepOnLoad = true;
		}

		public static T Instantiate<T>(T original) where T : Object { return Clone(original, null, false, null, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object {
			return Clone(original, parent, worldPositionStays, null, null);
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			return Clone(original, null, true, position, rotation);
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
			return Clone(original, parent, true, position, rotation);
		}

		static T Clone<T>(T original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot) where T : Object {
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			if (!(original is GameObject) && !(original is Component)) return (T)Cloner.CopyAsset(original);
			GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy = Cloner.CopyHierarchy(source, map);
			copy.name = source.name + "(Clone)";
			Transform t = copy.transform;
			if (pos.HasValue) { t.SetParent(parent, false); t.position = pos.Value; t.rotation = rot.Value; }
			else if (parent != null && worldStays) {
				t.SetParent(parent, false);
				t.position = source.transform.position; t.rotation = source.transform.rotation;
			} else t.SetParent(parent, false);
			Cloner.CopyFields(map);
			EngineLoop.Arrive(copy);
			return (T)map[original];
		}
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool activeFlag = true, keepOnLoad;
		public int layer;
		public string tag = "Untagged";
		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] types) {
			this.name = name;
			transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
			Attach(transform);
			EngineLoop.all.Add(this);
			foreach (Type ty in types) if (ty != typeof(RectTransform) && ty != typeof(Transform)) AddComponent(ty);
		}
		internal GameObject(string name, Transform tr) { this.name = name; transform = tr; Attach(tr); EngineLoop.all.Add(this); }
		void Attach(Component c) { c.go = this; components.Add(c); }

		public bool activeSelf { get { return activeFlag; } }
		public bool activeInHierarchy {
			get { return !destroyed && activeFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		public void SetActive(bool value) {
			if (value == activeFlag) return;
			bool before = activeInHierarchy;
			activeFlag = value;
			if (before != activeInHierarchy) EngineLoop.ActivationChanged(this, !before);
		}
		public bool CompareTag(string t) { return tag == t; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			EngineLoop.Added(c);
			return c;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
		public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) {
			return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) {
			var list = new List<T>();
			Collect(list, includeInactive);
			return list.ToArray();
		}
		void Collect<T>(List<T> list, bool includeInactive) {
			if (destroyed || (!includeInactive && !activeInHierarchy)) return;
			foreach (Component c in components) if (c is T t && !c.destroyed) list.Add(t);
			foreach (Transform ch in transform.children) ch.gameObject.Collect(list, includeInactive);
		}
		public T GetComponentInParent<T>() {
			// Unity's GetComponentInParent returns only components on active GameObjects; this
			// loop checks each parent regardless of whether it is active.
			for (Transform t = transform; t != null; t = t.parent) { T c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
			return default(T);
		}

		// Finds an active object by name, or by a "a/b/c" path from a root object.
		public static GameObject Find(string name) {
			string[] parts = name.Split('/');
			foreach (GameObject root in EngineLoop.Roots()) {
				if (!root.activeInHierarchy) continue;
				if (parts.Length > 1) {
					if (root.name != parts[0]) continue;
					Transform t = root.transform.Find(string.Join("/", parts.Skip(1)));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				} else {
					GameObject found = FindActive(root, name);
					if (found) return found;
				}
			}
			return null;
		}
		static GameObject FindActive(GameObject go, string name) {
			if (!go.activeInHierarchy) return null;
			if (go.name == name) return go;
			foreach (Transform ch in go.transform.children) { GameObject f = FindActive(ch.gameObject, name); if (f) return f; }
			return null;
		}
	}

	public class Component : Object {
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public bool CompareTag(string t) { return go.tag == t; }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component {
		internal bool enabledFlag = true;
		public bool enabled {
			get { return enabledFlag; }
			set {
				if (value == enabledFlag) return;
				enabledFlag = value;
				if (this is MonoBehaviour mb && go.activeInHierarchy && mb.awoken) EngineLoop.Send(mb, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled { get { return enabledFlag && go.activeInHierarchy; } }
	}

	public sealed class Coroutine {
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal MonoBehaviour owner;
		internal float resumeAt;
		internal int lastFrame;
		internal bool done;
	}

	public class WaitForSeconds {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started, enableSent;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal readonly List<KeyValuePair<string, float>> invokes = new List<KeyValuePair<string, float>>();

		/// <summary>
		/// Unity refuses to start a coroutine on an inactive GameObject and logs an error; this
		/// stub starts and advances it regardless.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			var co = new Coroutine { owner = this };
			co.stack.Push(routine);
			coroutines.Add(co);
			EngineLoop.Advance(co);
			return co;
		}
		public void StopCoroutine(Coroutine co) { if (co != null) { co.done = true; coroutines.Remove(co); } }
		public void StopAllCoroutines() { foreach (Coroutine co in coroutines) co.done = true; coroutines.Clear(); }
		public void Invoke(string methodName, float time) { invokes.Add(new KeyValuePair<string, float>(methodName, Time.time + time)); }
		public void CancelInvoke() { invokes.Clear(); }
		public bool IsInvoking(string methodName) { return invokes.Any(i => i.Key == methodName); }
		public static void print(object message) { Debug.Log(message); }
	}

	// Instantiate's copy: the hierarchy with new components, then the fields, re-pointed at the copies.
	static class Cloner {
		internal static GameObject CopyHierarchy(GameObject src, Dictionary<Object, Object> map) {
			Transform st = src.transform;
			Transform tr = (Transform)Activator.CreateInstance(st.GetType(), true);
			var copy = new GameObject(src.name, tr) { layer = src.layer, tag = src.tag, activeFlag = src.activeSelf };
			map[src] = copy; map[st] = tr;
			st.CopyLocalTo(tr);
			foreach (Component c in src.components) {
				if (c == st || c.destroyed) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.go = copy; copy.components.Add(nc);
				if (c is Behaviour b) ((Behaviour)nc).enabledFlag = b.enabled;
				map[c] = nc;
			}
			foreach (Transform ch in st.children) {
				GameObject cc = CopyHierarchy(ch.gameObject, map);
				cc.transform.AttachTo(tr);
			}
			return copy;
		}

		internal static void CopyFields(Dictionary<Object, Object> map) {
			foreach (var pair in map.ToList()) {
				if (!(pair.Key is Component src) || src is Transform) continue;
				for (Type ty = src.GetType(); ty != typeof(Component) && ty != typeof(MonoBehaviour) && ty != null; ty = ty.BaseType) {
					bool engine = ty.Assembly == typeof(Object).Assembly;
					foreach (FieldInfo f in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (!engine && !Serialized(f)) continue;
						f.SetValue(pair.Value, CopyValue(f.GetValue(src), map));
					}
				}
			}
		}

		/// <summary>
		/// Unity also serializes private fields marked [SerializeField] and skips public fields
		/// marked [NonSerialized]; this test looks only at whether the field is public, so clones
		/// copy every non-readonly public field and no private field of a game script.
		/// </summary>
		static bool Serialized(FieldInfo f) {
			return f.IsPublic && !f.IsInitOnly && !f.IsLiteral;
		}

		static object CopyValue(object v, Dictionary<Object, Object> map) {
			// Unity never leaves a field of a [Serializable] class null after copying and creates
			// an empty instance instead, while this stub passes null through.
			if (v == null) return null;
			if (v is Object u) return map.TryGetValue(u, out Object m) ? m : v;
			Type ty = v.GetType();
			if (ty.IsArray && ty.GetArrayRank() == 1 && !ty.GetElementType().IsArray) {
				var arr = (Array)v;
				var na = Array.CreateInstance(ty.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), map), i);
				return na;
			}
			if (ty.IsGenericType && ty.GetGenericTypeDefinition() == typeof(List<>)) {
				var nl = (IList)Activator.CreateInstance(ty);
				foreach (object e in (IList)v) nl.Add(CopyValue(e, map));
				return nl;
			}
			if (v is ICloneableEngineValue cv) return cv.CloneValue(map);
			if (ty.IsClass && ty.IsDefined(typeof(SerializableAttribute), false) && ty.Assembly != typeof(Object).Assembly && ty != typeof(string) && !typeof(Delegate).IsAssignableFrom(ty)) {
				object n = Activator.CreateInstance(ty, true);
				foreach (FieldInfo f in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (Serialized(f)) f.SetValue(n, CopyValue(f.GetValue(v), map));
				return n;
			}
			// Values handled by no branch above, such as dictionaries, nested or multidimensional
			// arrays and classes without [Serializable], end up shared with the original. Unity
			// does not serialize these, so its copy keeps the value its own initializer gave.
			return v;
		}

		internal static Object CopyAsset(Object src) {
			var n = (Object)Activator.CreateInstance(src.GetType(), true);
			for (Type ty = src.GetType(); ty != typeof(Object); ty = ty.BaseType)
				foreach (FieldInfo f in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(n, CopyValue(f.GetValue(src), new Dictionary<Object, Object>()));
			n.name = src.name + "(Clone)";
			return n;
		}
	}

	// Engine values held by reference (events, play state) that each copy must own; links to
	// objects inside the copied hierarchy are re-pointed through the map.
	interface ICloneableEngineValue { object CloneValue(Dictionary<Object, Object> map); }
}
