// Stand-in for Unity's Input (UnityEngine): key, mouse and axis state that the host sets, read by
// KeyCode or by Unity's key strings ("a", "1", "left ctrl", "joystick 2 button 4"), and the virtual
// buttons and axes of the project's input settings.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// This enum has only a subset of Unity's KeyCode members, and its numeric values differ from
	/// Unity's, which follow character codes, so casting integers to or from KeyCode does not match
	/// Unity.
	/// </summary>
	public enum KeyCode {
		None, Backspace, Tab, Return, Escape, Space, Delete, Insert, Home, End, PageUp, PageDown,
		UpArrow, DownArrow, RightArrow, LeftArrow,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPlus, KeypadMinus, KeypadEnter,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		Equals, Minus, Plus, LeftBracket, RightBracket, Comma, Period, Slash,
		LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, LeftCommand, RightCommand,
		Mouse0, Mouse1, Mouse2
	}

	public enum CursorLockMode { None, Locked, Confined }

	public static class Cursor {
		public static bool visible = true;
		public static CursorLockMode lockState;
	}

	public static class Input {
		// The project's input settings: virtual buttons and key axes, by name, as Unity key strings.
		public static readonly Dictionary<string, string[]> Buttons = new Dictionary<string, string[]>();
		public static readonly Dictionary<string, string[][]> KeyAxes = new Dictionary<string, string[][]>();

		static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static Vector3 mousePosition;

		// The Unity key string of a KeyCode: "a", "1", "[1]", "left ctrl", "mouse 0", "escape".
		public static string KeyName(KeyCode k) {
			string n = k.ToString();
			if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) return n.Substring(5);
			if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9) return "[" + n.Substring(6) + "]";
			if (k >= KeyCode.Mouse0 && k <= KeyCode.Mouse2) return "mouse " + n.Substring(5);
			switch (k) {
				case KeyCode.KeypadPlus: return "[+]";
				case KeyCode.KeypadMinus: return "[-]";
				case KeyCode.KeypadEnter: return "enter";
				case KeyCode.UpArrow: return "up";
				case KeyCode.DownArrow: return "down";
				case KeyCode.LeftArrow: return "left";
				case KeyCode.RightArrow: return "right";
				case KeyCode.Equals: return "=";
				case KeyCode.Minus: return "-";
				case KeyCode.Plus: return "+";
				case KeyCode.LeftBracket: return "[";
				case KeyCode.RightBracket: return "]";
				case KeyCode.Comma: return ",";
				case KeyCode.Period: return ".";
				case KeyCode.Slash: return "/";
				case KeyCode.PageUp: return "page up";
				case KeyCode.PageDown: return "page down";
			}
			if (n.StartsWith("Left") || n.StartsWith("Right")) {
				string side = n.StartsWith("Left") ? "left" : "right", rest = n.Substring(side.Length).ToLowerInvariant();
				return side + " " + (rest == "control" ? "ctrl" : rest == "command" ? "cmd" : rest);
			}
			return n.ToLowerInvariant();
		}
		// A key given as a KeyCode name or as a Unity key string.
		public static string Canonical(string key) {
			return !char.IsDigit(key[0]) && Enum.TryParse(key, false, out KeyCode k) ? KeyName(k) : key.ToLowerInvariant();
		}

		// The host's side: press, release, set an axis; EndFrame clears this frame's edges.
		public static void Press(string key) { key = Canonical(key); if (held.Add(key)) down.Add(key); }
		public static void Release(string key) { key = Canonical(key); if (held.Remove(key)) up.Add(key); }
		public static void SetAxis(string name, float value) { axes[name] = value; }
		internal static void EndFrame() { down.Clear(); up.Clear(); }
		internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); axes.Clear(); mousePosition = Vector3.zero; }

		public static bool GetKey(KeyCode k) { return held.Contains(KeyName(k)); }
		public static bool GetKeyDown(KeyCode k) { return down.Contains(KeyName(k)); }
		public static bool GetKeyUp(KeyCode k) { return up.Contains(KeyName(k)); }
		/// <summary>
		/// Unity throws an ArgumentException for a key name it does not know; this stub returns
		/// false for any name that is not currently held.
		/// </summary>
		public static bool GetKey(string name) { return held.Contains(name.ToLowerInvariant()); }
		public static bool GetKeyDown(string name) { return down.Contains(name.ToLowerInvariant()); }
		public static bool GetKeyUp(string name) { return up.Contains(name.ToLowerInvariant()); }
		public static bool GetMouseButton(int b) { return held.Contains("mouse " + b); }
		public static bool GetMouseButtonDown(int b) { return down.Contains("mouse " + b); }
		public static bool GetMouseButtonUp(int b) { return up.Contains("mouse " + b); }

		static bool AnyOf(string name, HashSet<string> set) {
			if (!Buttons.TryGetValue(name, out string[] keys)) throw new ArgumentException("Input Button " + name + " is not setup.");
			foreach (string k in keys) if (set.Contains(k)) return true;
			return false;
		}
		public static bool GetButton(string name) { return AnyOf(name, held); }
		public static bool GetButtonDown(string name) { return AnyOf(name, down); }
		public static bool GetButtonUp(string name) { return AnyOf(name, up); }

		/// <summary>
		/// Unity smooths keyboard axes over time using each axis's sensitivity and gravity, but
		/// this stub returns the raw value, so a held key reads as exactly -1 or 1 on the very
		/// first frame.
		/// </summary>
		public static float GetAxis(string name) { return GetAxisRaw(name); }
		public static float GetAxisRaw(string name) {
			if (axes.TryGetValue(name, out float v) && v != 0) return v;
			// Unity throws an ArgumentException for an axis that is not set up; here an unknown
			// name gives 0, or the last value set through SetAxis.
			if (!KeyAxes.TryGetValue(name, out string[][] keys)) return v;
			float r = 0;
			foreach (string k in keys[0]) if (held.Contains(k)) { r -= 1; break; }
			foreach (string k in keys[1]) if (held.Contains(k)) { r += 1; break; }
			return r;
		}
	}
}
