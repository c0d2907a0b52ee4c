/*
 * Keeps dialogs exclusive: enabling one deactivates every other entry in Globals.me.dialogs unless
 * hushUp is set. Focusing initialFocus waits until the next Update, which activates an InputField
 * if the target has one and then selects it.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogBox : MonoBehaviour
{
	public enum Dialogtype {Default, OpenSave}
	public Dialogtype type = Dialogtype.Default;
	public Selectable initialFocus;
	bool foc;
	
	public static bool hushUp = false;
	void OnEnable()
	{
		// close all other dialogs at this point
		if (!hushUp)
			foreach (GameObject obj in Globals.me.dialogs)
				if (obj != gameObject)
					obj.SetActive(false);
		
		if (initialFocus)
			foc = true;
	}
	
	void Update()
	{
		if (foc)
		{
			foc = false;
			
			InputField ifl = initialFocus.GetComponent<InputField>();
			if (ifl)
				ifl.ActivateInputField();
			
			initialFocus.Select();
		}
	}
	
	public void OpenMe()
	{
		gameObject.SetActive(true);
	}
	
	public void CloseMe()
	{
		gameObject.SetActive(false);
	}
}
