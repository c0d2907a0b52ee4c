/*
 * Runs the progress dialog shown while waypoints are built. HideOthers hides the listed objects
 * and every MapObject, remembering which listed objects were active, and disabling this component
 * restores them. SetProgress scales the bar along x and sets the text.
 */
using UnityEngine;
using UnityEngine.UI;

public class AIOutlinerDialog : MonoBehaviour
{
    protected bool init;
    protected Text txt;
    protected Transform progbar;

    public GameObject[] toDisable;
    protected bool[] prevStatus;

    protected void Awake()
    {
        Init();
    }

    /// <summary>
    /// Lazy and idempotent, because SetProgress can run before Awake has run on an inactive object.
    /// </summary>
    protected void Init()
    {
        if (init)
        {
            return;
        }
        init = true;
        Transform menu = transform.Find("menu");
        txt = menu.Find("text").GetComponent<Text>();
        progbar = menu.Find("progress").Find("bar");
        prevStatus = new bool[toDisable.Length];
    }

    public void HideOthers()
    {
        for(int i = 0; i < toDisable.Length; i++)
        {
            if(toDisable[i])
            {
                prevStatus[i] = toDisable[i].activeSelf;
                toDisable[i].SetActive(false);
            }
        }
        foreach (MapObject mo in MapObject.list)
        {
            mo.gameObject.SetActive(false);
        }
    }

    protected void OnDisable()
    {
        // hushUp is raised while the listed objects are reactivated and lowered afterwards.
        DialogBox.hushUp = true;
        for (int i = 0; i < toDisable.Length; i++)
        {
            if (toDisable[i])
            {
                toDisable[i].SetActive(prevStatus[i]);
            }
        }
        DialogBox.hushUp = false;
        foreach (MapObject mo in MapObject.list)
        {
            mo.gameObject.SetActive(true);
        }
    }

    public void SetProgress(float progress, string text="")
    {
        Init();
        Vector3 prog = progbar.localScale;
        prog.x = progress;
        progbar.localScale = prog;
        txt.text = text;

    }

    public void GotButton(int btn)
    {
        // Button 0 unpauses, which AIOutliner.Update takes as cancelling the build.
        if(btn == 0)
        {
            Globals.paused = false;
        }
    }
}
