/*
 * Clicks button when Enter is held in a non-empty field; allowEnter carries the previous frame's
 * focus, so a press that ends editing still submits.
 */
using UnityEngine;
using UnityEngine.UI;

public class FieldSubmitHandler : MonoBehaviour {
	private InputField field;
	public Button button;
	private bool allowEnter;

	void Awake() {
		field = GetComponent<InputField>();
	}

	void Update() {
		if (allowEnter && field.text.Length > 0 && (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter))) {
			button.onClick.Invoke();
			allowEnter = false;
		} else allowEnter = field.isFocused;
	}
}
