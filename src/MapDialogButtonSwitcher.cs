/*
 * Shows one of two buttons depending on whether the name typed in this object's input field, with
 * the map extension added, matches a name in the map list; outside save mode the first button is
 * always shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapDialogButtonSwitcher : MonoBehaviour
{
    InputField prompt;
    public MapList maplist;

    public bool checkOnStart;

    public GameObject[] buttons = new GameObject[2];

    private void Awake()
    {
        prompt = GetComponent<InputField>();
    }

    private void OnEnable()
    {
        if(checkOnStart) //Only works for dialogs for SAVING!
            Check(0);
    }

    public void Check(int change)
    {
        //Only works for dialogs for SAVING!
        if(MapSaveLoad.curMode != 1)
        {
            buttons[0].SetActive(true);
            buttons[1].SetActive(false);
            return;
        }

        bool overwrite = false;

        string extension = MapSaveLoad.mapsExtension;
        if(MapEditor.mode2d) extension = MapSaveLoad.mapsExtension2d;

        // A name already ending in the extension stays as typed; any other name gets the extension
        // appended to the whole text.
        string text = System.IO.Path.ChangeExtension(prompt.text, extension);
        if(!text.Equals(prompt.text))
            text = prompt.text + extension;

        if(change > 0)
        {
            text = MapSaveLoad.MakeValidFileName(text);
            prompt.text = text;
        }

        foreach(string n in maplist.names)
            if(n.Equals(text))
            {
                overwrite = true;
                break;
            }

        // The first button shows for a new name, the second for a name that already exists.
        buttons[0].SetActive(!overwrite);
        buttons[1].SetActive(overwrite);
    }
}
