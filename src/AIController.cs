/*
 * Walks an AI soldier along the waypoint graph in AIOutliner, which holds positions, adjacency in
 * paths and pickups per waypoint. When there is no route, Update grows up to 500 branches outward
 * from the nearest visible waypoint over several frames. After 40..59 frames ChoosePath scores the
 * branches by endpoint distance and pickups, and copies the best one into follow. Update walks
 * follow through MoveToTarget and detours to the pickups it passes. Stuck timers set mustReset,
 * and the next frame outside map editing applies it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class AIController : MonoBehaviour {

    public const bool enableDebug = false;
    public const bool enableShowDecisions = false;
    /// <summary>
    /// 3 m squared, used both for reaching a waypoint and for keeping the current one.
    /// </summary>
    public const float reachDistanceSqr = 9;
    public const float posCheckInterval = 0.3f;
    public const int scannerCount = 500;
    public const int maxScanAdvancesPerFrame = 40; // performance
    public const int maxScanSteps = 100;
    public const float walkAdjustSpeed = 4;
    public const float stepMaxTime = 5f;
    public const float pickupMaxTime = 3;
    public const float pickupMaxBurn = 3;

    public const float defScorePerGun = 1;
    public const float defScorePerHealth = 1;
    public const float defScorePerMetre = 0.01f;
    public const float variationScore = 0.2f;
    public const float scoreAdjustPerGun = 0.9f;
    public const bool scoreAdjustByHealth = true;
    public const float confidencePerGun = 0.4f;
    public const float confidencePerHealth = 2;

    public const int scanTimeMin = 40; // frames
    public const int scanTimeMax = 60; // frames

    private int curWaypoint = -1;
    private float posCheckDelay;
    private int target = -1;

    /// <summary>
    /// Each slot holds one branch as waypoint indices, and dead ends have no unclaimed neighbour.
    /// passedPoints holds every waypoint any branch has claimed, so a claimed waypoint is not
    /// offered to another branch.
    /// </summary>
    private List<int>[] scanner;
    private bool[] scannerActive;
    private bool[] scannerDeadend;
    private int scannerLast;
    private List<int> passedPoints = new List<int>();
    private List<int> follow = new List<int>();
    private List<int> candidates = new List<int>();
    
    private bool scanning;
    private int scanSteps; // performance

    private Soldier soldier;
    private Controller con;
    private CharacterController m_CharacterController;
    private List<Pickup> goForPickup = new List<Pickup>();

    private float maxClimb;
    private float tillGround;

    /// <summary>
    /// Last walking direction, read by AIAimer for idle looking.
    /// </summary>
    [HideInInspector]
    public Vector3 moveTo = Vector3.forward;

    /// <summary>
    /// Applied in Update through Reset once the map editor is not editing.
    /// </summary>
    [HideInInspector]
    public bool mustReset;

    float pathTime;
    float pickupTime;
    float pickupBurn;

    private void Awake()
    {
        soldier = GetComponent<Soldier>();
        con = GetComponent<Controller>();
        m_CharacterController = GetComponent<CharacterController>();
        // maxClimb is half the capsule's straight middle: height 2 with radius 0.5 gives 0.5.
        // tillGround is the distance from the transform to the capsule bottom plus 3.5 m.
        maxClimb = (m_CharacterController.height - m_CharacterController.radius * 2) * 0.5f;
        tillGround = m_CharacterController.height * 0.5f - m_CharacterController.center.y + 3.5f;
        scanner = new List<int>[scannerCount];
        scannerActive = new bool[scannerCount];
        scannerDeadend = new bool[scannerCount];
        for (int i = 0; i < scannerCount; i++)
        {
            scanner[i] = new List<int>();
            scannerActive[i] = false;
            scannerDeadend[i] = false;
        }
        scanTime = 0;
        // Each bot's weights vary by up to 20% either way, so bots choose different routes.
        scorePerGun = defScorePerGun * Random.Range(1 - variationScore, 1 + variationScore);
        scorePerHealth = defScorePerHealth * Random.Range(1 - variationScore, 1 + variationScore);
        scorePerMetre = defScorePerMetre * Random.Range(1 - variationScore, 1 + variationScore);
    }

    public void Reset()
    {
        curWaypoint = -1;
        posCheckDelay = 0;
        target = -1;

        scanning = false;
        pathTime = 0;
        scanSteps = 0;
        follow.Clear();
        for (int i = 0; i < scannerCount; i++)
        {
            scanner[i].Clear();
            scannerActive[i] = false;
            scannerDeadend[i] = false;
        }
        passedPoints.Clear();
        scanTime = 0;
        goForPickup.Clear();
    }

    float scorePerGun;
    float scorePerHealth;
    float scorePerMetre;
    int scanTime;

    // Update is called once per frame
    void Update () {
        if (Globals.paused || AIOutliner.waypoint.Count == 0 || soldier.deadState)
            return;
        if (mustReset && !MapEditor.editing)
        {
            mustReset = false;
            Reset();
        }
        if (posCheckDelay > 0)
            posCheckDelay -= Time.deltaTime;
        // MyPos searches at most every 0.3 s; in between it returns the old waypoint, or -1 if
        // that one is invalid.
        if (curWaypoint < 0 || curWaypoint >= AIOutliner.waypoint.Count)
            curWaypoint = MyPos();
        else if ((transform.position - AIOutliner.waypoint[curWaypoint]).sqrMagnitude > reachDistanceSqr)
            curWaypoint = MyPos();

        if (curWaypoint >= 0)
        {
            // Random.Range on ints excludes the maximum, so the budget is 40..59 frames.
            if (target < 0 && !scanning && follow.Count == 0)
            {
                scanTime = Random.Range(scanTimeMin, scanTimeMax);
                UpdatePath();
            }
        }

        bool scanAgain = false;
        int count = 0;
        bool scanContinueLastFrame = false;
        if (scanning)
        {
            // Resumes at the slot where the 40-advance cap stopped the last frame. Slots forked
            // above i are advanced in this same pass, and those below i wait for the next one.
            for (int i = scannerLast; i < scannerCount; i++)
            {
                if (scannerActive[i] && !scannerDeadend[i])
                {
                    count++;
                    if (count > maxScanAdvancesPerFrame)
                    {
                        scannerLast = i;
                        scanContinueLastFrame = true;
                        break;
                    }
                    int last = scanner[i][scanner[i].Count - 1];
                    // If a target waypoint is set and this branch's end neighbours it, that branch
                    // plus the target becomes the route.
                    if (target >= 0 && AIOutliner.paths[last].Contains(target))
                    {
                        follow.AddRange(scanner[i]);
                        follow.Add(target);
                        scanning = false;
                        scanSteps = 0;
                        pathTime = 0;
                        break;
                    }
                    else
                    {

                        candidates.Clear();
                        foreach (int o in AIOutliner.paths[last])
                            if (!passedPoints.Contains(o))
                                candidates.Add(o);
                        // A dead end stays active, so ChoosePath can still pick it.
                        if (candidates.Count == 0)
                        {
                            scannerDeadend[i] = true;
                            continue;
                        }
                        int loopCounter = 0;
                        // Each extra neighbour is forked into a free slot as a copy of this branch
                        // plus one random neighbour. The branch itself then takes whatever is left
                        // at index 0. Given neighbours A, B and C, two forks take two of them at
                        // random, and the branch takes the third.
                        while (candidates.Count > 1)
                        {
                            loopCounter++;
                            if (loopCounter > scannerCount)
                                break;
                            bool foundScanner = false;
                            for (int n = 0; n < scannerCount; n++)
                            {
                                if (n == i)
                                    continue;
                                if (!scannerActive[n])
                                {
                                    scannerActive[n] = true;
                                    scanner[n].AddRange(scanner[i]);
                                    int random = Random.Range(0, candidates.Count);
                                    scanner[n].Add(candidates[random]);
                                    passedPoints.Add(candidates[random]);
                                    candidates.RemoveAt(random);
                                    foundScanner = true;
                                    break;
                                }
                            }
                            // With no free slot, the remaining neighbours stay unclaimed; the
                            // branch takes candidates[0] and the pass ends for this frame.
                            if (!foundScanner)
                            {
                                if (scanTime > 0)
                                {
                                    scanAgain = true;
                                    break;
                                }
                            }
                        }
                        scanner[i].Add(candidates[0]);
                        passedPoints.Add(candidates[0]);
                        candidates.Clear();
                        if (scanAgain)
                            break;
                    }
                }
            }
        }
        if (!scanContinueLastFrame)
            scannerLast = 0;

        if (scanning && target < 0)
        {
            // Counted in frames, not seconds.
            scanTime--;
            if (scanTime <= 0)
                ChoosePath();
        }

        if (scanning && target >= 0)
        {
            scanSteps++;
            if (scanSteps > maxScanSteps)
                mustReset = true;
        }

        if (pickupBurn > 0)
            pickupBurn -= Time.deltaTime;



        // More than 3 s spent chasing pickups drops the whole list and suspends detours for 3 s,
        // so an item that never gets collected cannot hold the bot indefinitely.
        if (pickupTime > pickupMaxTime)
        {
            pickupTime = 0;
            pickupBurn = pickupMaxBurn;
            goForPickup.Clear();
        }

        // Pickups come before the route; the head item is dropped once it appears in
        // delayedPickup.
        if (goForPickup.Count > 0 && pickupBurn <= 0)
        {
            pickupTime += Time.deltaTime;
            MoveToTarget(goForPickup[0].transform.position);
            if (soldier.delayedPickup.Contains(goForPickup[0]))
                goForPickup.RemoveAt(0);
        }
        else if (follow.Count > 0)
        {
            Vector3 nextWaypoint = AIOutliner.waypoint[follow[0]];
            if ((transform.position - nextWaypoint).sqrMagnitude < reachDistanceSqr)
            {
                // Health pickups (action 1) are queued only when health is below 1.
                if (pickupBurn <= 0)
                    foreach (Pickup p in AIOutliner.waypointPickups[follow[0]])
                        if (p && !soldier.delayedPickup.Contains(p))
                            if (p.action != 1 || soldier.health < 1)
                                goForPickup.Add(p);
                follow.RemoveAt(0);
                pathTime = 0;
                // An emptied route clears target, which lets the next Update start a new scan.
                if (follow.Count == 0)
                    target = -1;
            } else
            {
                MoveToTarget(nextWaypoint);
                pathTime += Time.deltaTime;
                // More than 5 s without reaching the next waypoint counts as stuck.
                if (pathTime > stepMaxTime)
                    mustReset = true;
            }            
        } else
        {
            con.ResetInput();
        }
	}

    private void MoveToTarget(Vector3 mytarget)
    {
        Vector3 targetdir = mytarget - transform.position;
        if (Globals.is2D)
            targetdir.z = 0;
        Vector3 targetdir2d = targetdir;
        targetdir2d.y = 0;
        Vector2 targetdir2dxz = new Vector2(targetdir.x, targetdir.z);

        RaycastHit hit;
        // A block hit within radius + 1, cast flat from maxClimb below the centre, means an
        // obstacle at foot level: the bot jumps and steers along the hit surface.
        con.m_Jump = Physics.Raycast(transform.position + Vector3.down * maxClimb, targetdir2d, out hit, m_CharacterController.radius + 1, 1 << Globals.blockLayer);
        if (con.m_Jump)
            targetdir = Vector3.ProjectOnPlane(targetdir, hit.normal);
        moveTo = targetdir;

        Vector2 inputDir = Vector2.zero;

        if (!Globals.is2D)
        {
            Vector3 forwardangle = Quaternion.LookRotation(transform.forward).eulerAngles;
            Vector3 targetangle = Quaternion.LookRotation(targetdir).eulerAngles;

            // The yaw gap rotates a forward input, so the bot moves toward the target relative to
            // its facing without turning first.
            float lookDif = MouseLook.angle_difference(targetangle.y, forwardangle.y);
            inputDir = Quaternion.Euler(0, 0, -lookDif) * Vector2.up;
        }
        else
        {
            inputDir.x = Mathf.Sign(targetdir.x);
        }

        con.m_Input = Vector2.MoveTowards(con.m_Input, inputDir, walkAdjustSpeed * Time.deltaTime);

        // Skipped when the target lies steeply below: at 6 m across and 4 m down, 6 > 8 is false,
        // so the bot drops instead. Otherwise, no ground within tillGround under a point half a
        // radius ahead along the input makes it jump the gap.
        if (!con.m_Jump && targetdir2dxz.magnitude > -targetdir.y * 2)
        {
            Vector3 targetdirFlat = Vector3.zero;
            if (!Globals.is2D)
                targetdirFlat = transform.forward * con.m_Input.y + transform.right * con.m_Input.x;
            else
                targetdirFlat = Vector3.right * con.m_Input.x;
            con.m_Jump = !Physics.Raycast(transform.position + targetdirFlat * m_CharacterController.radius * 0.5f, Vector3.down, tillGround, 1 << Globals.blockLayer);
        }
    }

    private void UpdatePath()
    {
        if (curWaypoint < 0)
        {
            Debug.Log("Error: requested UpdatePath without having curWaypoint");
            return;
        }
        for (int i = 0; i < scannerCount; i++)
        {
            scannerActive[i] = false;
            scanner[i].Clear();
        }
        passedPoints.Clear();
        follow.Clear();
        scannerLast = 0;
        scannerActive[0] = true;
        scanner[0].Add(curWaypoint);
        scanning = true;
        scanSteps = 0;
    }

    void ChoosePath()
    {

        // Inventory entries plus clips in the active gun and in each inventory gun: 2 guns holding
        // 3 clips in total give 5.
        int gunsNow = soldier.gunholder.inventory.Count;
        if (soldier.gunholder.gun.clips > 0)
            gunsNow += soldier.gunholder.gun.clips;
        foreach (GameObject g_obj in soldier.gunholder.inventory)
        {
            Gun g = g_obj.GetComponent<Gun>();
            if (g && g.clips > 0)
                gunsNow += g.clips;
        }
        // Each gun held lowers gun pickups by a factor of 0.9 (0.9^5 ≈ 0.59), and health pickups
        // are worth nothing at full health.
        float useScorePerGun = scorePerGun * Mathf.Pow(scoreAdjustPerGun, gunsNow);
        float useScorePerHealth = scorePerHealth * (1 - Mathf.Clamp01(soldier.health));

        int bestScanner = -1;
        float bestScore = 0;
        float curscore = 0;
        for (int i = 0; i < scannerCount; i++)
        {
            if (scannerActive[i])
            {
                // At the base weights, a branch ending 50 m away with one gun pickup at gunsNow 5
                // scores about 0.5 + 0.59 = 1.09.
                Vector3 diff = AIOutliner.waypoint[scanner[i][scanner[i].Count - 1]] - transform.position;
                curscore = diff.magnitude * scorePerMetre;
                for (int o = 0; o < scanner[i].Count; o++)
                    foreach (Pickup p in AIOutliner.waypointPickups[scanner[i][o]])
                        if (!soldier.delayedPickup.Contains(p))
                            if (p.action == 3)
                                curscore += useScorePerGun;
                            else if (p.action == 1)
                                curscore += useScorePerHealth;
                // Only scores above 0 win; if none does, follow stays empty and a new scan starts
                // next frame.
                if (curscore > bestScore)
                {
                    bestScore = curscore;
                    bestScanner = i;
                }
            }
        }
        if (bestScanner != -1)
        {
            follow.Clear();
            follow.AddRange(scanner[bestScanner]);
        }

        scanning = false;
        scanSteps = 0;
        pathTime = 0;
        for (int i = 0; i < scannerCount; i++)
        {
            scanner[i].Clear();
            scannerActive[i] = false;
            scannerDeadend[i] = false;
        }
        scanTime = 0;
    }

    /// <summary>
    /// Only waypoints closer than about 316 m (99999 squared) and in line of sight count; -1 if
    /// none qualify.
    /// </summary>
    private int MyPos()
    {
        if (posCheckDelay <= 0)
        {
            posCheckDelay = posCheckInterval;
            int bestpos = -1;
            float bestdistsqr = 99999;
            float dist;
            for (int i = 0; i < AIOutliner.waypoint.Count; i++)
            {
                dist = (transform.position - AIOutliner.waypoint[i]).sqrMagnitude;
                if (dist < bestdistsqr && LOS(transform.position, AIOutliner.waypoint[i]))
                {
                    bestdistsqr = dist;
                    bestpos = i;
                }
            }
            return bestpos;
        }
        if (curWaypoint < 0 || curWaypoint >= AIOutliner.waypoint.Count)
            return -1;
        return curWaypoint;
    }

    /// <summary>
    /// Coincident points count as visible; otherwise any block-layer collider on the segment blocks
    /// the view.
    /// </summary>
    public static bool LOS(Vector3 p1, Vector3 p2)
    {
        float len = (p1 - p2).magnitude;
        if (len == 0)
            return true;
        return !Physics.Raycast(p1, p2 - p1, len, 1 << Globals.blockLayer);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.25f, 1, 0.25f);

        if (curWaypoint >= 0 && follow.Count > 0)
        {
            Vector3 from = AIOutliner.waypoint[curWaypoint];

            for (int i = 0; i < follow.Count; i++)
            {
                Gizmos.DrawLine(from, AIOutliner.waypoint[follow[i]]);
                from = AIOutliner.waypoint[follow[i]];
            }
        }
    }
}
