/*
 * Starts a test match from the map editor with a chosen number of AI soldiers. OpenMe sets the
 * mode and title. StartTest validates input, spawns non-player soldiers, sets the main player as
 * the only local player and calls requestToggleMapedit(0). Update deletes the spawned soldiers and
 * closes the dialog once MapEditor.editing is true again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class AITestDialog : MonoBehaviour
{
    public static AITestDialog me;

    public string[] aiTitle = { "Test Map with AI", "Test Map with Teamed AI" };

    private bool waitForEnd;

    public InputField input;
    private int numInput;

    /// <summary>
    /// Allowed range for the bot count, applied by CheckInput.
    /// </summary>
    public static int acceptMin = 0;
    public static int acceptMax = 31;

    /// <summary>
    /// Game mode index: 0 is FFA and 1 is Teams, matching Batcher.GameMode and the aiTitle entries.
    /// </summary>
    public int prepareFor = 0;

    protected List<GameObject> soldiersToDelete = new List<GameObject>();

    protected void Awake()
    {
        me = this;
    }

    private void Update()
    {
        if (waitForEnd && MapEditor.editing)
        {
            DeleteDummies();
            waitForEnd = false;
            gameObject.SetActive(false);
        }
    }

    public void CheckInput()
    {
        // Text that is not a number parses to 0. The value is clamped to 0..31 and written back,
        // so the field shows the count that will be used.
        int.TryParse(input.text, out numInput);
        numInput = Mathf.Clamp(numInput, acceptMin, acceptMax);
        input.text = numInput.ToString();
    }

    public void StartTest()
    {
        int nextTeam = 2;
        CheckInput();
        if(SpawnPoint.list.Count == 0)
        {
            MapEditor.me.setMessage("<size=25>Please add at least 1 spawnpoint.</size>");
            return;
        }
        DeleteDummies();
        // In team mode bots alternate starting from team 2, and the player joins team 1: with 3
        // bots the teams are 2, 1, 2, giving two soldiers per side. In FFA everyone is on team 0.
        for (int i = 0; i < numInput; i++)
        {
            GameObject objGO = Object.Instantiate(Globals.me.defaultSoldier);
            soldiersToDelete.Add(objGO);
            Soldier obj = objGO.GetComponent<Soldier>();
            obj.isPlayer = false;
            if (prepareFor == (int)Batcher.GameMode.FFA)
            {
                obj.team = 0;
            }
            else
            {
                obj.team = nextTeam;
                if(nextTeam == 1)
                {
                    nextTeam = 2;
                }
                else
                {
                    nextTeam = 1;
                }
            }
        }
        Soldier.localPlayerNum = 1;
        if(prepareFor == (int)Batcher.GameMode.FFA)
        {
            Soldier.mainPlayer.team = 0;
        }
        else
        {
            Soldier.mainPlayer.team = 1;
        }
        Soldier.mainPlayer.anim.Recolor();
        Soldier.mainPlayer.score = 0;
        Soldier.mainPlayer.playerInd = 0;
        Soldier.mainPlayer.con.PrepareControls();
        Soldier.localPlayer = new Soldier[Soldier.localPlayerNum];
        Soldier.localPlayer[0] = Soldier.mainPlayer;
        if (Globals.is2D)
        {
            Soldier s = Soldier.localPlayer[0];
            s.laserline.exclusiveCamera = PlayerUI.me.mpCamera[0].GetComponent<Camera>();
            s.laserline.exclusiveDecalCamera = PlayerUI.me.mpCamera[0].transform.Find("Decal Camera").GetComponent<Camera>();
        }
        MapEditor.me.requestToggleMapedit(0);
        Globals.curGameMode = prepareFor;
        Soldier.mainPlayer.score = 0;
        Globals.teamScore[0] = 0;
        Globals.teamScore[1] = 0;
        // Update now waits for editing to resume before cleaning up.
        waitForEnd = true;
    }

    /// <summary>
    /// Destroys the soldiers spawned by the last StartTest, skipping any already destroyed.
    /// </summary>
    public static void DeleteDummies()
    {
        if (!me)
        {
            return;
        }
        foreach (GameObject go2del in me.soldiersToDelete)
        {
            if (go2del)
            {
                Destroy(go2del);
            }
        }
        me.soldiersToDelete.Clear();
    }

    public void OpenMe(int type = 0)
    {
        prepareFor = type;
        transform.Find("title").GetComponent<Text>().text = aiTitle[type];
        gameObject.SetActive(true);
    }
}
