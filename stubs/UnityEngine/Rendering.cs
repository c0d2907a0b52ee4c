// Stand-in for Unity's rendering and audio (UnityEngine, UnityEngine.Rendering): meshes, materials,
// renderers, particle systems, lights, audio sources and clips, text assets, quality settings, GL
// and Gizmos. They keep the values set and draw or play nothing; particle systems count what they
// emit and audio sources report playing for their clip's length.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering {
	public enum ShadowCastingMode { Off = 0, On = 1, ShadowsOnly = 3 }
}

namespace UnityEngine {
	public sealed class Mesh : Object {
		Vector3[] verts = new Vector3[0];
		int[] tris = new int[0];
		Vector2[] uvs = new Vector2[0];
		Bounds box;
		// The mesh filter that instantiated this mesh as its own copy (see MeshFilter.mesh).
		internal MeshFilter owner;

		public Mesh() { name = ""; }

		// Arrays are handed out and taken in as copies, as in Unity. Setting the vertices
		// recalculates the bounds.
		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
		public int[] triangles { get { return (int[])tris.Clone(); } set { tris = (int[])(value ?? new int[0]).Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
		public Bounds bounds { get { return box; } }

		public void RecalculateBounds() {
			if (verts.Length == 0) { box = new Bounds(Vector3.zero, Vector3.zero); return; }
			Vector3 min = verts[0], max = verts[0];
			foreach (Vector3 v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			box = new Bounds((min + max) * 0.5f, max - min);
		}
	}

	public sealed class MeshFilter : Component {
		Mesh meshRef;

		public Mesh sharedMesh { get { return meshRef; } set { meshRef = value; } }
		// The object's own mesh: on first read a shared mesh is copied, and the copy is kept.
		public Mesh mesh {
			get {
				if (meshRef == null) meshRef = new Mesh { owner = this };
				else if (meshRef.owner != this) {
					Mesh copy = Instantiate(meshRef);
					copy.name = meshRef.name + " Instance";
					copy.owner = this;
					meshRef = copy;
				}
				return meshRef;
			}
			set { meshRef = value; }
		}
	}

	public sealed class Shader : Object {
		// Any shader name is found: nothing is drawn.
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object {
		public Color color = Color.white;
		public Vector2 mainTextureOffset;

		public Material(Shader shader) { name = ""; }
		Material() { }

		public bool SetPass(int pass) { return true; }
	}

	public class Renderer : Component {
		public bool enabled = true;
		public Material sharedMaterial;
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
	}

	public class MeshRenderer : Renderer { }

	public class ParticleSystemRenderer : Renderer { }

	public sealed class LineRenderer : Renderer {
		Vector3[] points = new Vector3[2];
		public float startWidth = 1f, endWidth = 1f;

		public void SetPosition(int index, Vector3 position) {
			if (index < 0 || index >= points.Length) throw new ArgumentOutOfRangeException(nameof(index));
			points[index] = position;
		}
		public Vector3 GetPosition(int index) { return points[index]; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
	}

	public sealed class ParticleSystem : Component {
		internal bool emissionEnabled = true;
		PlayState state = new PlayState();
		// Stand-in's own: how many particles Emit has emitted in all (a copy starts at 0).
		public int emittedCount { get { return state.emitted; } }

		public void Emit(int count) { if (count > 0) state.emitted += count; }

		// A handle onto the particle system's emission settings, as in Unity.
		public EmissionModule emission { get { return new EmissionModule(this); } }

		public struct EmissionModule {
			readonly ParticleSystem system;
			internal EmissionModule(ParticleSystem system) { this.system = system; }
			public bool enabled {
				get { return system.emissionEnabled; }
				set { system.emissionEnabled = value; }
			}
		}
	}

	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

	public sealed class Light : Behaviour {
		public LightShadows shadows;
	}

	public sealed class AudioClip : Object {
		int samples, frequency;
		AudioClip() { }

		// A blank clip of lengthSamples samples at frequency per second.
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
		}
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
	}

	public enum AudioSourceCurveType { CustomRolloff = 0 }

	public sealed class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f, pitch = 1f, spatialBlend, maxDistance = 500f;
		AnimationCurve rolloff = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
		PlayState state = new PlayState();

		// Plays the clip silently from the start: it counts as playing for the clip's length
		// (divided by the pitch) of unscaled time, as Unity's audio is not slowed by Time.timeScale.
		public void Play() {
			state.playing = clip != null;
			float speed = Mathf.Abs(pitch) > 0f ? Mathf.Abs(pitch) : 1f;
			state.endsAt = Time.unscaledTime + (clip != null ? clip.length / speed : 0f);
		}
		public void Stop() { state.playing = false; }
		public bool isPlaying { get { return state.playing && isActiveAndEnabled && Time.unscaledTime < state.endsAt; } }

		public AnimationCurve GetCustomCurve(AudioSourceCurveType type) { return new AnimationCurve(rolloff.keys); }
		public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) { rolloff = new AnimationCurve(curve.keys); }
	}

	// What a particle system or audio source is doing now: settings are copied by Instantiate,
	// this is not (a copy starts idle).
	sealed class PlayState : ICloneableEngineValue {
		internal int emitted;
		internal bool playing;
		internal float endsAt;
		public object CloneValue(Dictionary<Object, Object> map) { return new PlayState(); }
	}

	public sealed class AudioListener : Behaviour {
		public static float volume = 1f;
	}

	public class TextAsset : Object {
		byte[] data;

		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); name = ""; }
		// Stand-in's own: a text asset holding a shipped file's bytes.
		public TextAsset(byte[] bytes) { data = (byte[])(bytes ?? new byte[0]).Clone(); name = ""; }
		TextAsset() { }

		public string text { get { return Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return (byte[])data.Clone(); } }
	}

	public static class QualitySettings {
		public static int vSyncCount, antiAliasing;
	}

	public static class StaticBatchingUtility {
		// Batching only speeds up drawing; the objects stay as they are.
		public static void Combine(GameObject staticBatchRoot) { }
	}

	public static class GL {
		public const int LINES = 1;
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex(Vector3 v) { }
	}

	public static class Gizmos {
		public static Color color = UnityEngine.Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
	}
}
