/*
 * A toggle button that swaps its Image between the sprite it started with and checkedSprite. Init
 * runs once, lazily, from Awake or any public call, so setChecked works even before Awake. The
 * Toggle methods flip an editor setting and make the box mirror it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuCheckbox : MonoBehaviour {
	Image img;
	Sprite mySprite;
	public Sprite checkedSprite;
	Button button;
	[HideInInspector]
	public bool isChecked;
	public bool startChecked;
	bool init;
	public bool addListener = true;

	void Awake() {
		Init();
	}
	
	void Init() {
		if (init)
			return;
		init = true;

		img = GetComponent<Image>();
		mySprite = img.sprite;
		button = transform.GetComponent<Button>();
		if (addListener)
			button.onClick.AddListener (new UnityEngine.Events.UnityAction(Clicked));
		if (startChecked)
			setChecked(true);
	}

	public void Clicked() {
		Init();
		isChecked = !isChecked;
		if (isChecked)
			img.sprite = checkedSprite;
		else
			img.sprite = mySprite;
	}
	
	public void LogValue() {
		Debug.Log(isChecked);
	}

	/// <summary>
	/// With invokeClick and the listener added, Clicked already flips the state, so it is not set
	/// twice. Otherwise the state is set directly, even after invoking other onClick handlers.
	/// </summary>
	public void setChecked(bool ch, bool invokeClick=false) {
		Init();

		if (ch == isChecked)
			return;

		if (invokeClick)
			button.onClick.Invoke();

		if (!invokeClick || !addListener) {
			isChecked = ch;
			if (isChecked)
				img.sprite = checkedSprite;
			else
				img.sprite = mySprite;
		}
	}

	public void ToggleAffectBlocks() {
		MapEditor.me.removeAffectBlocks = !MapEditor.me.removeAffectBlocks;
		setChecked(MapEditor.me.removeAffectBlocks);
		EditMode.me.SetMode(1);
	}

	public void ToggleAffectObjects() {
		MapEditor.me.removeAffectObjects = !MapEditor.me.removeAffectObjects;
		setChecked(MapEditor.me.removeAffectObjects);
		EditMode.me.SetMode(1);
	}

	public void ToggleSimpleMode() {
		EditMode.simpleMode = !EditMode.simpleMode;
		setChecked(EditMode.simpleMode);
	}
}
