// Stand-in for Unity's UI (UnityEngine.UI: Text, Image, Button, InputField, Slider, Dropdown, Selectable) and its
// events (UnityEngine.Events: UnityEvent, UnityAction), with Sprite, FontStyle, Canvas and CanvasGroup: they keep
// their values and call their listeners, and draw nothing. Press, Type and Slider.value are the host's clicks.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// The listeners of an event, called in the order they were added. Each Instantiated copy gets its own list.
	public abstract class UnityEventBase : ICloneableEngineValue {
		List<Delegate> calls = new List<Delegate>();

		internal void Add(Delegate call) { if (call != null) calls.Add(call); }
		internal void Remove(Delegate call) { calls.RemoveAll(c => c.Equals(call)); }
		public void RemoveAllListeners() { calls.Clear(); }
		// A snapshot, so listeners that add or remove listeners don't disturb the call in progress.
		internal Delegate[] Calls() { return calls.ToArray(); }

		// A listener that is a method of a component inside the copied hierarchy calls the copy's.
		object ICloneableEngineValue.CloneValue(Dictionary<Object, Object> map) {
			var copy = (UnityEventBase)Activator.CreateInstance(GetType());
			foreach (Delegate d in calls)
				copy.calls.Add(d.Target is Object o && map.TryGetValue(o, out Object to) ? Delegate.CreateDelegate(d.GetType(), to, d.Method) : d);
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { foreach (Delegate d in Calls()) ((UnityAction)d)(); }
	}

	public class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { foreach (Delegate d in Calls()) ((UnityAction<T0>)d)(arg0); }
	}
}

namespace UnityEngine {
	// Placeholder art: only its identity and name matter.
	public class Sprite : Object { }

	public enum FontStyle { Normal = 0, Bold = 1 }

	// A root canvas: its rectangle fills the screen.
	public sealed class Canvas : Behaviour { }

	public sealed class CanvasGroup : Behaviour {
		public float alpha = 1f;
	}
}

namespace UnityEngine.UI {
	public abstract class Graphic : Behaviour {
		public Color color = Color.white;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class Text : Graphic {
		string content = "";
		public FontStyle fontStyle = FontStyle.Normal;
		public string text { get { return content; } set { content = value ?? ""; } }
	}

	public class Image : Graphic {
		public Sprite sprite;
	}

	// Something the user can select; one at a time is the current selection (there is no EventSystem).
	public class Selectable : Behaviour {
		static Selectable selected;
		public bool interactable = true;

		public void Select() {
			if (selected == this) return;
			Selectable before = selected;
			selected = this;
			if (before) before.OnDeselect();
			OnSelect();
		}
		internal virtual void OnSelect() { }
		internal virtual void OnDeselect() { }
	}

	public class Button : Selectable {
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		// The host's mouse click: selects the button and calls onClick, if it is active, enabled and interactable.
		public bool Press() {
			if (!isActiveAndEnabled || !interactable) return false;
			Select();
			onClick.Invoke();
			return true;
		}
	}

	public class InputField : Selectable {
		public class SubmitEvent : UnityEvent<string> { }
		public class OnChangeEvent : UnityEvent<string> { }
		public SubmitEvent onEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public int characterLimit;	// 0: no limit
		string content = "";
		bool focused;

		public string text {
			get { return content; }
			set {
				value = value ?? "";
				if (value == content) return;
				content = value;
				onValueChanged.Invoke(content);
			}
		}
		public bool isFocused { get { return focused && isActiveAndEnabled; } }

		public void ActivateInputField() {
			if (!isActiveAndEnabled || !interactable) return;
			Select();
			focused = true;
		}
		internal override void OnSelect() { ActivateInputField(); }
		internal override void OnDeselect() { EndEdit(); }
		void EndEdit() {
			if (!focused) return;
			focused = false;
			onEndEdit.Invoke(content);
		}

		// The host's typing: focuses the field, sets the text as typed (within characterLimit), then ends
		// editing, which unfocuses it and calls onEndEdit with the text. False if the field can't take input.
		public bool Type(string typed) {
			if (!isActiveAndEnabled || !interactable) return false;
			ActivateInputField();
			typed = typed ?? "";
			text = characterLimit > 0 && typed.Length > characterLimit ? typed.Substring(0, characterLimit) : typed;
			EndEdit();
			return true;
		}
	}

	// Unity's drop-down list, for Options' bullet-shell setting (o_shells.value). The game's own global
	// Dropdown class hides this name, so Options has to name it UnityEngine.UI.Dropdown. The host sets value.
	public class Dropdown : Selectable {
		public class DropdownEvent : UnityEvent<int> { }
		public DropdownEvent onValueChanged = new DropdownEvent();
		int current;

		public int value {
			get { return current; }
			set { if (value == current) return; current = value; onValueChanged.Invoke(current); }
		}
	}

	// The host moves a slider by setting value.
	public class Slider : Selectable {
		public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		float low, high = 1f, current;
		bool whole;

		public float minValue { get { return low; } set { low = value; Set(current); } }
		public float maxValue { get { return high; } set { high = value; Set(current); } }
		public bool wholeNumbers { get { return whole; } set { whole = value; Set(current); } }
		public float value { get { return current; } set { Set(value); } }

		void Set(float v) {
			v = Mathf.Clamp(v, low, high);
			if (whole) v = Mathf.Round(v);
			if (v == current) return;
			current = v;
			onValueChanged.Invoke(current);
		}
	}
}
