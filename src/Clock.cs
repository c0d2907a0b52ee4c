/*
 * Shows the match countdown at the top of the screen and the result when time runs out. Each
 * frame, Update slides the panel in and computes the remaining time from the static playtime and
 * the time since Awake. It then formats and blinks the digits and sets the shared timeUp flag.
 * Once time is up, it flips in the finish texts and fills the second one with the winning team in
 * team mode, or otherwise with the top three placings that GetWinners builds once from Soldier
 * scores. OnDestroy resets playtime and timeUp for the next match.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class Clock : MonoBehaviour
{
    /// <summary>
    /// Match length in seconds, counted from this clock's Awake.
    /// </summary>
    public static float playtime = 0;

    RectTransform rtr;
    /// <summary>
    /// Seconds left in the slide-in animation.
    /// </summary>
    float fadein = 2;
    /// <summary>
    /// True once the remaining time is below zero; reset on Awake and OnDestroy.
    /// </summary>
    public static bool timeUp;
    float countstart;
    Text text;

    public Color flash;
    Color defcol;

    // 0:blue    1:red
    public Color[] teamCol = new Color[2];
    public Color[] teamColCB = new Color[2];

    public GameObject finish;
    Transform[] finTr = new Transform[2];
    /// <summary>
    /// Two finish texts; the second receives the result.
    /// </summary>
    public Text[] finText = new Text[2];

    Color fincol;
    /// <summary>
    /// Indices 0 and 1 are the team wins, 2 and 3 their colourblind wording, and 4 a draw.
    /// </summary>
    public string[] announce = { "Blue Team wins", "Red Team wins", "Team 1 wins", "Team 2 wins", "Draw" };

    /// <summary>
    /// Set once GetWinners has filled winners, so the placings are computed only once.
    /// </summary>
    bool haveWinners;
    string[] winners = new string[3];
    /// <summary>
    /// Wrapped around the #2 and #3 lines.
    /// </summary>
    public string[] secTags = { "<size=30>", "</size>" };
    /// <summary>
    /// Wrapped around the main player's name in the placings.
    /// </summary>
    public string[] myTags = { "<color=#108E00C6>", "</color>" };

    void Awake()
    {
        timeUp = false;
        countstart = Time.time;
        rtr = GetComponent<RectTransform>();
        // The panel starts offset upward by its own height.
        rtr.anchoredPosition = Vector2.up * rtr.sizeDelta.y;
        text = GetComponentInChildren<Text>();
        defcol = text.color;

        for (int i = 0; i < 2; i++)
        {
            finTr[i] = finText[i].transform;
        }

        fincol = finText[0].color;
    }

    void OnDestroy()
    {
        playtime = 0;
        timeUp = false;
    }

    void Update()
    {
        if (fadein > 0)
        {
            // The offset shrinks with the square of the remaining fade time: 4 panel heights at
            // the start and 1 height after one second, then snapped to zero when done.
            rtr.anchoredPosition = Vector2.up * rtr.sizeDelta.y * fadein * fadein;
            fadein -= Time.deltaTime;
            if (fadein <= 0)
            {
                rtr.anchoredPosition = Vector2.zero;
            }
        }

        // Remaining seconds; negative once time is up.
        float countsub = playtime - (Time.time - countstart);
        // Example: with 59.2 seconds left this rounds up to 60 and shows 01:00; negative values
        // show 00:00.
        System.TimeSpan t = System.TimeSpan.FromSeconds(Mathf.Max(0, Mathf.Ceil(countsub)));
        // ^^ assures the seconds `hand` ticks over the next second when hitting/shy'ing first beep 
        text.text = string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);

        // For the first four seconds after time runs out the digits blink, and they are visible
        // during the first half of each second. At -1.3 the fraction is 0.3 and they show; at -1.7
        // they hide.
        if (countsub > 0 || countsub < -4)
        {
            text.enabled = true;
        }
        else
        {
            text.enabled = (-countsub % 1f < .5f);
        }


        // From 10 seconds left until one second past zero, the colour sweeps from the default
        // towards flash once per second; e.g. at 5.25 seconds the blend factor is 6.25 % 1 = 0.25.
        if (countsub > 10 || countsub < -1)
        {
            text.color = defcol;
        }
        else
        {
            text.color = Color.Lerp(defcol, flash, (countsub + 1) % 1);
        }

        timeUp = countsub < 0;
        finish.SetActive(timeUp);
        if (timeUp)
        {
            // Each finish text turns from 90 degrees to 0 over half a second: the first as time
            // goes from 0 to -0.5, the second from -1 to -1.5.
            finTr[0].localEulerAngles = Vector3.right * (90 * Mathf.Clamp01(1f + countsub * 2));
            finTr[1].localEulerAngles = Vector3.right * (90 * Mathf.Clamp01(3f + countsub * 2));

            // Game mode 1 compares the two team scores; a tie shows the draw text in the default
            // finish colour.
            if (Globals.curGameMode == (int)Batcher.GameMode.Teams)
            {
                if(Globals.teamScore[0] > Globals.teamScore[1])
                {
                    // Colourblind mode switches to the neutral team wording and the colourblind
                    // palette.
                    if (!Options.colorblind)
                    {
                        finText[1].text = announce[0];
                        finText[1].color = teamCol[0];
                    }
                    else
                    {
                        finText[1].text = announce[2];
                        finText[1].color = teamColCB[0];
                    }
                }
                else if (Globals.teamScore[0] < Globals.teamScore[1])
                {
                    if (!Options.colorblind)
                    {
                        finText[1].text = announce[1];
                        finText[1].color = teamCol[1];
                    }
                    else
                    {
                        finText[1].text = announce[3];
                        finText[1].color = teamColCB[1];
                    }
                }
                else
                {
                    finText[1].text = announce[4];
                    finText[1].color = fincol;

                }
            }
            else
            {
                finText[1].color = fincol;
                if (!haveWinners)
                {
                    GetWinners();
                }

                // Placings 2 and 3 are added only when GetWinners filled them, so fewer distinct
                // scores give fewer lines; with no soldiers only "#1: " shows.
                string ans = "#1: " + winners[0];
                if(!winners[1].Equals(string.Empty))
                {
                    ans += "\n#2: " + secTags[0] + winners[1] + secTags[1];
                }
                if (!winners[2].Equals(string.Empty))
                {
                    ans += "\n#3: " + secTags[0] + winners[2] + secTags[1];
                }
                finText[1].text = ans;
            }
        }
    }

    /// <summary>
    /// Sorts soldiers by score, highest first, and groups equal scores into one placing each, up to
    /// three. A placing shows one name, two names, or the first name plus a count of the others.
    /// When the main player is in the group, their highlighted name comes first. Example: scores
    /// 10, 10, 7, 5, 5, 5, 2 give "A, B", then "C", then "D &amp; 2 others".
    /// </summary>
    void GetWinners()
    {
        int curpos = 0;
        // -1 marks that no group is open yet.
        int curscore = -1;
        haveWinners = true;
        for(int i = 0; i < 3; i++)
        {
            winners[i] = string.Empty;
        }

        System.Collections.Generic.List<Soldier> tlist = new System.Collections.Generic.List<Soldier>();

        foreach(Soldier tsoldier in Soldier.list.OrderByDescending(key => key.score))
        {
            if(curscore == -1)
            {
                curscore = tsoldier.score;
                tlist.Add(tsoldier);
            }
            else if(tsoldier.score == curscore)
            {
                tlist.Add(tsoldier);
            }
            else
            {
                // A lower score closes the current group, which is written to winners[curpos]. The
                // current soldier then starts the next group, unless three placings are already
                // filled.
                curscore = -1;
                if (tlist.Count == 1)
                {
                    if (Soldier.mainPlayer && tlist.Contains(Soldier.mainPlayer))
                    {
                        winners[curpos] = myTags[0] + Soldier.mainPlayer.username + myTags[1];
                    }
                    else
                    {
                        winners[curpos] = tlist[0].username;
                    }
                }
                else if (tlist.Count == 2)
                {
                    if (Soldier.mainPlayer && tlist.Contains(Soldier.mainPlayer))
                    {
                        // Removing the main player leaves the other tied soldier at tlist[0].
                        tlist.Remove(Soldier.mainPlayer);
                        winners[curpos] = myTags[0] + Soldier.mainPlayer.username + myTags[1] + ", " + tlist[0].username;
                    }
                    else
                    {
                        winners[curpos] = tlist[0].username + ", " + tlist[1].username;
                    }
                }
                else
                {
                    if (Soldier.mainPlayer && tlist.Contains(Soldier.mainPlayer))
                    {
                        winners[curpos] = myTags[0] + Soldier.mainPlayer.username + myTags[1] + " & " + (tlist.Count - 1).ToString() + " others";
                    }
                    else
                    {
                        winners[curpos] = tlist[0].username + " & " + (tlist.Count-1).ToString() + " others";
                    }
                }
                tlist.Clear();
                curpos++;
                if (curpos > 2)
                    break;
                curscore = tsoldier.score;
                tlist.Add(tsoldier);
            }
        }
        // Writes out the last open group, because the loop only writes a group when a lower score
        // follows it.
        if(tlist.Count > 0 && curpos < 3)
        {
            if (tlist.Count == 1)
            {
                if (Soldier.mainPlayer && tlist.Contains(Soldier.mainPlayer))
                {
                    winners[curpos] = myTags[0] + Soldier.mainPlayer.username + myTags[1];
                }
                else
                {
                    winners[curpos] = tlist[0].username;
                }
            }
            else if (tlist.Count == 2)
            {
                if (Soldier.mainPlayer && tlist.Contains(Soldier.mainPlayer))
                {
                    tlist.Remove(Soldier.mainPlayer);
                    winners[curpos] = myTags[0] + Soldier.mainPlayer.username + myTags[1] + ", " + tlist[0].username;
                }
                else
                {
                    winners[curpos] = tlist[0].username + ", " + tlist[1].username;
                }
            }
            else
            {
                if (Soldier.mainPlayer && tlist.Contains(Soldier.mainPlayer))
                {
                    winners[curpos] = myTags[0] + Soldier.mainPlayer.username + myTags[1] + " & " + (tlist.Count - 1).ToString() + " others";
                }
                else
                {
                    winners[curpos] = tlist[0].username + " & " + (tlist.Count-1).ToString() + " others";
                }
            }
        }
    }
}
