/*
 * Builds a navigation graph for AI. PlantWaypoints scatters grid points on top of every block and
 * keeps those where a man-sized box fits. Update then tests reachability frame by frame, sending
 * pooled AIPathTester walkers from each waypoint toward each nearby one. Testers report arrivals
 * into the shared pathStorage and pathTimeStorage lists. Update copies those lists into paths and
 * pathTimes for the current source waypoint once every active tester has finished. The game stays
 * paused during a build; unpausing cancels it and restores the graph saved in the bak_ fields,
 * while progress and ETA go to the AIOutlinerDialog once a second.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AIOutliner : MonoBehaviour
{
    /// <summary>
    /// Inset from block edges: the first and last grid points on each axis are clamped at least
    /// this far inside the block's top face.
    /// </summary>
    public const float edgeSafety = 2f;

    /// <summary>
    /// Turns the 0..1 progress fraction into a percentage for the loader text.
    /// </summary>
    public const float testTimeMultiplier = 100f;

    public static AIOutliner me;

    /// <summary>
    /// Waypoint positions; their list indices are the node ids stored in paths and passed to
    /// testers as targetInd.
    /// </summary>
    public static List<Vector3> waypoint = new List<Vector3>();

    /// <summary>
    /// paths[i] lists the indices of waypoints a tester reached from waypoint i, and pathTimes[i]
    /// holds the matching travel times in seconds, entry for entry.
    /// </summary>
    public static int[][] paths;
    public static float[][] pathTimes;
    /// <summary>
    /// Results for the source waypoint now under test, filled by AIPathTester on arrival and moved
    /// into paths and pathTimes when that source is finished.
    /// </summary>
    public static List<int> pathStorage = new List<int>();
    public static List<float> pathTimeStorage = new List<float>();

    public static bool hasWaypoints = false;
    /// <summary>
    /// Index into waypointStepOption of the last build, or -1 when there is none; Update reads
    /// densityLabels at this value plus one, so -1 maps to the first label.
    /// </summary>
    public static int densityOfWaypoints = -1;

    public static bool needsRebuild = false;
    protected bool prevNeedsRebuild;

    public static List<Pickup>[] waypointPickups;

    public Text densityText;
    public string[] densityLabels;

    private int prevDensity = -1;
    private int wpCount = -1;

    /// <summary>
    /// Snapshot of the graph taken at the start of PlantWaypoints and copied back if that build is
    /// cancelled. Clone copies only the outer arrays, so rows are shared, and Update replaces rows
    /// rather than writing into them.
    /// </summary>
    public static List<Vector3> bak_waypoint = new List<Vector3>();
    public static int[][] bak_paths;
    public static float[][] bak_pathTimes;
    public static int bak_densityOfWaypoints = -1;

    public GameObject waypointPrefab;
    public GameObject aiTesterPrefab;

    [HideInInspector]
    public bool testing;
    [HideInInspector]
    public int curWaypoint;
    [HideInInspector]
    public int curTarget;
    protected float testStartTime;
    protected int toBeChecked;
    protected int soFarChecked;
    protected float lastProgressUpdate;

    public float manWidth = 4f;
    public float manHeight = 8f;
    public int waypointStep = 10;
    /// <summary>
    /// Grid spacing per density level; a larger index gives a smaller step and so a denser grid.
    /// </summary>
    public int[] waypointStepOption = new int[4] { 20, 15, 12, 10 };
    public int maxTesters = 3;
    /// <summary>
    /// A pair is tested only if the horizontal distance is under checkMaxRadius and the target is
    /// no more than checkMaxHeight above the source.
    /// </summary>
    public float checkMaxRadius = 60f;
    public float checkMaxHeight = 25f;

    public GameObject loader;
    protected AIOutlinerDialog loaderscript;

    public GameObject mydialog;

    public GameObject testwaypoint;

    protected void Awake()
    {
        me = this;
        loaderscript = loader.GetComponent<AIOutlinerDialog>();
        // Starting opposite to needsRebuild, together with the -1 defaults of prevDensity and
        // wpCount, makes the first Update write the status text.
        prevNeedsRebuild = !needsRebuild;
    }

    protected void Update()
    {
        if (Application.isEditor && Globals.mode == GameMode.Edit && Input.GetKeyDown(KeyCode.F1))
        {
            // Editor debug aid: F1 spawns a marker at every waypoint carrying its list of
            // reachable indices, which needs paths to have a row for each waypoint.
            for (int i = 0; i < waypoint.Count; i++)
            {
                GameObject instance = Instantiate(testwaypoint, waypoint[i], Quaternion.identity);
                instance.GetComponent<TestWaypoint>().dest = paths[i];
            }
        }
        if(prevDensity != densityOfWaypoints || prevNeedsRebuild != needsRebuild || wpCount != waypoint.Count)
        {
            prevDensity = densityOfWaypoints;
            prevNeedsRebuild = needsRebuild;
            wpCount = waypoint.Count;
            densityText.text = "Last Build: " + densityLabels[densityOfWaypoints + 1];
            densityText.text += "\nWaypoints: " + wpCount.ToString();
            if(needsRebuild)
            {
                densityText.text += "\n<color=yellow>May need rebuild</color>";
            }
        }
        // Unpausing mid-build, for example through the dialog's button 0, cancels the test. The
        // previous graph is put back only if one existed, and pickup lists are rebuilt to its
        // size.
        if (!Globals.paused && testing)
        {
            testing = false;
            if (hasWaypoints)
            {
                waypoint.Clear();
                waypoint.AddRange(bak_waypoint);
                paths = (int[][])bak_paths.Clone();
                pathTimes = (float[][])bak_pathTimes.Clone();
                densityOfWaypoints = bak_densityOfWaypoints;
                UpdatePickupWaypoints();
            }
        }
        // Walks the (curWaypoint, curTarget) pairs in row order and launches one tester per
        // accepted pair until maxTesters are active. The tries cap bounds the work per frame,
        // since skipped pairs also use an iteration.
        int tries = 0;
        while (testing && AIPathTester.listActive.Count < maxTesters)
        {
            tries++;
            if(tries > maxTesters + 50)
            {
                break;
            }
            if (curWaypoint == curTarget)
            {
                curTarget++;
            }
            else if (curTarget >= waypoint.Count && curWaypoint < waypoint.Count)
            {
                // Row finished: wait until every tester of this source has reported, because they
                // all append to the shared storage, then commit the row and go to the next source.
                if (AIPathTester.listActive.Count > 0)
                {
                    break;
                }
                curTarget = 0;
                paths[curWaypoint] = pathStorage.ToArray();
                pathTimes[curWaypoint] = pathTimeStorage.ToArray();
                pathStorage.Clear();
                pathTimeStorage.Clear();
                curWaypoint++;
            }
            else if (curWaypoint >= waypoint.Count)
            {
                // All sources done: once the last testers finish, the graph is marked ready, the
                // game unpaused and the dialog closed.
                if (AIPathTester.listActive.Count > 0)
                {
                    break;
                }
                testing = false;
                hasWaypoints = true;
                needsRebuild = false;
                Debug.Log("test done in " + (Time.unscaledTime - testStartTime).ToString() + " secs");
                MapEditor.me.setMessage("Waypoints Ready");
                Globals.paused = false;
                if(mydialog)
                {
                    mydialog.SetActive(false);
                }
                UpdatePickupWaypoints();
            }
            else if (waypoint[curWaypoint].y < waypoint[curTarget].y - checkMaxHeight)
            {
                // The target lies more than checkMaxHeight above the source and is skipped
                // untested. These skips mirror the counting in PlantWaypoints, so soFarChecked
                // reaches toBeChecked with the last launch.
                curTarget++;
            }
            else
            {
                // Only horizontal distance counts: y is zeroed and squared lengths are compared,
                // so a radius of 60 gives a limit of 3600.
                Vector3 xz = waypoint[curWaypoint] - waypoint[curTarget];
                xz.y = 0;
                if (xz.sqrMagnitude >= checkMaxRadius * checkMaxRadius)
                {
                    curTarget++;
                }
                else
                {
                    GameObject curTester = null;
                    // Reuse an idle pooled tester if one exists; otherwise instantiate a new one,
                    // which adds itself to AIPathTester.list in Awake.
                    foreach (AIPathTester tester in AIPathTester.list)
                    {
                        if (!AIPathTester.listActive.Contains(tester))
                        {
                            curTester = tester.gameObject;
                            tester.transform.position = waypoint[curWaypoint];
                            curTester.SetActive(true);
                            break;
                        }
                    }
                    if (!curTester)
                    {
                        curTester = Instantiate(aiTesterPrefab, waypoint[curWaypoint], Quaternion.identity);
                    }
                    AIPathTester test = curTester.GetComponent<AIPathTester>();
                    test.target = waypoint[curTarget];
                    test.targetInd = curTarget;
                    // Init resets the tester's timer and input and adds it to listActive, which
                    // counts toward maxTesters.
                    test.Init();
                    curTarget++;
                    soFarChecked++;
                }
            }
        }
        // Updates once a second of unscaled time. The ETA is the remaining time, elapsed /
        // progress - elapsed: 30 s at 0.25 gives 120 - 30 = 90 s, shown as 0h 01m 30s. No ETA is
        // shown in the first 3 seconds or at zero progress.
        if (testing && Time.unscaledTime > lastProgressUpdate + 1f)
        {
            lastProgressUpdate = Time.unscaledTime;
            float progress = (float)soFarChecked / toBeChecked;
            progress = Mathf.Clamp01(progress);
            int eta = -1;
            if (Time.unscaledTime - testStartTime > 3f && progress > 0)
            {
                eta = Mathf.CeilToInt((Time.unscaledTime - testStartTime) / progress - (Time.unscaledTime - testStartTime));
            }
            string etamsg = "Calculating...";
            if (eta > 0)
            {
                etamsg = string.Format("{0}h {1:00}m {2:00}s", eta / 3600, (eta / 60) % (60), eta % 60);
            }
            loaderscript.SetProgress(progress, Mathf.RoundToInt(progress * testTimeMultiplier).ToString() + "% complete, ETA: " + etamsg);
        }
    }

    /// <summary>
    /// Instance wrapper that forwards the density index to the static PlantWaypoints.
    /// </summary>
    public void requestPlantWaypoints(int dens = 1)
    {
        PlantWaypoints(dens);
    }

    public static void PlantWaypoints(int dens = 1)
    {
        if (!me)
        {
            return;
        }
        // Save the current graph before it is overwritten so a cancelled build can restore it.
        bak_densityOfWaypoints = densityOfWaypoints;
        if (hasWaypoints)
        {
            bak_waypoint.Clear();
            bak_waypoint.AddRange(waypoint);
            bak_paths = (int[][])paths.Clone();
            bak_pathTimes = (float[][])pathTimes.Clone();
        }
        waypoint.Clear();
        me.waypointStep = me.waypointStepOption[dens];
        densityOfWaypoints = dens;
        foreach (Block b in Block.list)
        {
            Transform bt = b.transform;
            // Start half a man's height above the block's top face. Step back from the centre by
            // whole steps until within half a step of the lower bound, which keeps the grid
            // centred. With centre x 0, width 30 and step 10 this gives -20, then clamped to -15 +
            // 2 = -13.
            Vector3 startpos = bt.position;
            startpos.y = (bt.position + bt.localScale * 0.5f).y + me.manHeight * 0.5f;
            Vector3 startBound = bt.position - bt.localScale * 0.5f;
            while (startpos.x - me.waypointStep * 0.5f >= startBound.x)
            {
                startpos.x -= me.waypointStep;
            }
            while (startpos.z - me.waypointStep * 0.5f >= startBound.z)
            {
                startpos.z -= me.waypointStep;
            }
            startpos.x = Mathf.Max(startpos.x, startBound.x + edgeSafety);
            startpos.z = Mathf.Max(startpos.z, startBound.z + edgeSafety);
            startpos.x = Mathf.Round(startpos.x);
            startpos.y = Mathf.Round(startpos.y);
            startpos.z = Mathf.Round(startpos.z);

            Vector3 pos = startpos;
            Vector3 endpos = bt.position + bt.localScale * 0.5f;
            endpos.y = (bt.position + bt.localScale * 0.5f).y + me.manHeight * 0.5f;
            // In 3D a grid covers the top face; in 2D mode there is a single row along x at z = 0.
            // The last point on each axis is clamped to edgeSafety inside the far edge: continuing
            // the example, x takes -13, -3, 7, and then 17 clamped to 13.
            if (!MapEditor.mode2d)
            {
                pos.x = startpos.x;
                while (pos.x - me.waypointStep * 0.5f <= endpos.x)
                {
                    pos.z = startpos.z;
                    while (pos.z - me.waypointStep * 0.5f <= endpos.z)
                    {
                        pos.x = Mathf.Min(pos.x, endpos.x - edgeSafety);
                        pos.z = Mathf.Min(pos.z, endpos.z - edgeSafety);
                        // Points where a man-sized box would overlap any block are dropped.
                        if (placeFree(pos))
                        {
                            if (me.waypointPrefab)
                            {
                                Instantiate(me.waypointPrefab, pos, Quaternion.identity);
                            }
                            waypoint.Add(pos);
                        }
                        pos.z += me.waypointStep;
                    }
                    pos.x += me.waypointStep;
                }
            }
            else
            {
                pos.z = 0f;
                pos.x = startpos.x;
                while (pos.x - me.waypointStep * 0.5f <= endpos.x)
                {
                    pos.x = Mathf.Min(pos.x, endpos.x - edgeSafety);
                    if (placeFree(pos))
                    {
                        if (me.waypointPrefab)
                        {
                            Instantiate(me.waypointPrefab, pos, Quaternion.identity);
                        }
                        waypoint.Add(pos);
                    }
                    pos.x += me.waypointStep;
                }
            }
        }
        Debug.Log(waypoint.Count.ToString() + " waypoints created");
        me.soFarChecked = 0;
        me.toBeChecked = 0;
        // Count the pairs the scheduler will test, using the same self, height and radius filters
        // as Update, so progress can be computed.
        for (int a = 0; a < waypoint.Count; a++)
        {
            for (int b = 0; b < waypoint.Count; b++)
            {
                if (a != b)
                {
                    if (waypoint[a].y < waypoint[b].y - me.checkMaxHeight)
                    {
                        continue;
                    }
                    Vector3 xz = waypoint[a] - waypoint[b];
                    xz.y = 0;
                    if (xz.sqrMagnitude < me.checkMaxRadius * me.checkMaxRadius)
                    {
                        me.toBeChecked++;
                    }
                }
            }
        }
        Debug.Log(me.toBeChecked.ToString() + " out of " + (waypoint.Count * waypoint.Count).ToString() + " possible paths will be checked");
        // Rows start null and are filled one source at a time by Update.
        paths = new int[waypoint.Count][];
        pathTimes = new float[waypoint.Count][];
        pathStorage.Clear();
        pathTimeStorage.Clear();
        // Pickup lists are resized to the new waypoint count before testing begins.
        UpdatePickupWaypoints();
        me.curWaypoint = 0;
        me.curTarget = 0;
        me.testing = true;
        me.testStartTime = Time.unscaledTime;
        me.lastProgressUpdate = me.testStartTime;
        // Pausing marks the build as running; Update treats a later unpause as a cancel.
        Globals.paused = true;
        me.loaderscript.SetProgress(0);
        me.loaderscript.HideOthers();
    }

    public static void ClearWaypoints()
    {
        hasWaypoints = false;
        waypoint.Clear();
    }

    /// <summary>
    /// Allocates one empty pickup list per waypoint; unless initOnly, each pickup then has
    /// RenewWaypoint called against these fresh lists.
    /// </summary>
    public static void UpdatePickupWaypoints(bool initOnly = false)
    {
        waypointPickups = new List<Pickup>[waypoint.Count];
        for(int i = 0; i < waypointPickups.Length; i++)
        {
            waypointPickups[i] = new List<Pickup>();
        }
        if (!initOnly)
        {
            foreach (Pickup p in Pickup.list)
            {
                p.RenewWaypoint();
            }
        }
    }

    /// <summary>
    /// A position is free if no block contains it and no block intersects a manWidth by manHeight
    /// box centred on it. Blocks are passed as min and max corners for the point test and as centre
    /// and half-scale for the box test.
    /// </summary>
    public static bool placeFree(Vector3 pos)
    {
        Vector3 mannyBox = new Vector3(me.manWidth * 0.5f, me.manHeight * 0.5f, me.manWidth * 0.5f);
        foreach (Block b in Block.list)
        {
            Transform bt = b.transform;
            if (MapEditor.BoxContains(bt.position - bt.localScale * 0.5f, bt.position + bt.localScale * 0.5f, pos))
            {
                return false;
            }
            if (MapEditor.Intersect(bt.position, bt.localScale*0.5f, pos, mannyBox))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Draws a unit cube at each waypoint while the object is selected in the editor.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1, 0, 0, .5f);
        for (int i = 0; i < waypoint.Count; i++)
        {
            Gizmos.DrawCube(waypoint[i], new Vector3(1, 1, 1));
        }
    }
}
