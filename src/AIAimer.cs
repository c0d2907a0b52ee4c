/*
 * Aims an AI soldier and works its trigger each frame. It turns the MouseLook toward a
 * lag-compensated, deliberately scattered point on the current target and presses
 * Controller.trigger in bursts. A target comes from a round-robin sight scan over Soldier.list
 * that is capped per frame, or from the soldier whose bullet or explosion last hurt this one. A
 * target is dropped when it dies or when it has been held too long without being reacquired. With
 * no target it glances around AIController.moveTo. Per-bot tuning is read in Start from tables
 * indexed by the shared difficulty.
 */
using UnityEngine;

public class AIAimer : MonoBehaviour
{
    public const float diffAimImprovement = 0.5f;
    public const float flucAimImprovement = 0.2f;
    public const float flucCycle = 0.05f;
    public const float flucLag = 0.03f;
    public const float flucOffset = 0.008f;
    public const float cycleDurationMin = 0.5f;
    public const float cycleDurationMax = 2;
    public const float FieldOfView = 70;
    public const float FieldOfView2d = 120;
    public const float accuracyToFire = 10;
    public const float persistFire = 0.5f;
    public const float turnSpeed = 180;
    public const float turnSpeedFast = 360;
    public const float angleChangeDelayMin = 0.8f;
    public const float angleChangeDelayMax = 2;
    public const int maxIterationsPerFrame = 20;
    public const int maxRaycastsPerFrame = 4;
    public const float distanceFactorToSwitch = 0.6f;
    /// <summary>
    /// Five entries each, indexed by difficulty, so difficulty must be 0..4; higher indices fire
    /// more of the time, perceive with less lag and scatter less.
    /// </summary>
    static public float[] diffDutyCycles = { 0.30f, 0.40f, 0.50f, 0.60f, 0.70f };
    static public float[] diffLags = { 0.30f, 0.25f, 0.20f, 0.15f, 0.10f };
    static public float[] diffOffsets = { 0.10f, 0.075f, 0.05f, 0.025f, 0.01f };
    static public int difficulty = 0;
    /// <summary>
    /// Largest random look-around yaw (x) and pitch (y), in degrees.
    /// </summary>
    static public Vector2 lookAroundAngle = new Vector2(45, 30);
    /// <summary>
    /// holdFire flips each time nextCycle runs out, persist keeps the trigger down after the last
    /// on-target frame, and offset is a random unit scatter direction renewed when offsetTimer runs
    /// out.
    /// </summary>
    private bool holdFire;
    private float nextCycle;
    private float persist;
    private float angleChangeNext;
    private Vector3 offset;
    private float offsetTimer;

    private float firingDutyCycle = 0.5f;           // 0..1
    private float perceptionLag = 0.2f;             // seconds
    private float inaccOffset = 0.05f;
    private float scopeAimImprovement = 0.05f;

    public float offsetChangeMin = 0.7f;
    public float offsetChangeMax = 1.2f;
    public float maxTargetLinger = 2;

    private MouseLook look;
    private AIController ai;
    private Controller con;
    private Transform shoulders;

    private Soldier curTarget;
    private float curTargetLinger;
    private Vector3 aimOffset = Vector3.zero;
    private Quaternion angleLook = Quaternion.identity;

    private int curCheck;
    private Vector3 headOffset;

    private Soldier soldier;

    private void Awake()
    {
        // Origin for every distance, angle and line-of-sight test here; the child path
        // body/shoulders must exist.
        shoulders = transform.Find("body").Find("shoulders");

        soldier = GetComponent<Soldier>();

        soldier = GetComponent<Soldier>();
        look = GetComponent<MouseLook>();
        ai = GetComponent<AIController>();
        con = GetComponent<Controller>();
    }

    GunHolder gunholder;

    void Start()
    {
        gunholder = soldier.gunholder;
        headOffset = Vector3.up * soldier.bodyCol.height * 0.3f;
        // At difficulty 2, for example, the duty cycle lands in 0.45..0.55, the lag in 0.17..0.23
        // s and the scatter in 0.042..0.058.
        firingDutyCycle = diffDutyCycles[difficulty] + Random.Range(-flucCycle, flucCycle);
        perceptionLag = diffLags[difficulty] + Random.Range(-flucLag, flucLag);
        inaccOffset = diffOffsets[difficulty] + Random.Range(-flucOffset, flucOffset);
        scopeAimImprovement = diffAimImprovement + Random.Range(-flucAimImprovement, flucAimImprovement);
    }

    private float healthprev;
    private float healthhelmprev;

    void Update()
    {
        if (Globals.paused || soldier.deadState)
            return;
        nextCycle -= Time.deltaTime;
        if (nextCycle < 0)
        {
            // Each phase draws 0.5..2 s and scales it by the duty cycle: a 1 s draw at duty 0.3
            // gives 0.7 s of holding, and the firing phase gets its own draw times 0.3.
            holdFire = !holdFire;
            nextCycle = Random.Range(cycleDurationMin, cycleDurationMax);
            if (holdFire)
                nextCycle *= 1 - firingDutyCycle;
            else
                nextCycle *= firingDutyCycle;
        }
        offsetTimer -= Time.deltaTime;
        if (offsetTimer < 0)
        {
            offsetTimer = Random.Range(offsetChangeMin, offsetChangeMax);
            offset = Random.onUnitSphere;
        }
        bool targetInSight = false;
        float curTargetDistance = 0;
        // The trigger stays pressed for persistFire seconds after the last frame that allowed
        // firing.
        if (persist > 0)
            persist -= Time.deltaTime;
        else
            con.trigger = false;
        if (curTarget)
        {
            curTargetDistance = (curTarget.transform.position - shoulders.position).magnitude;
            // Sight is tested at the target's present position, while the aim point is the
            // lag-compensated ghost position.
            targetInSight = AIController.LOS(shoulders.position, curTarget.transform.position + aimOffset);
            Vector3 aimAt = curTarget.getGhostPosCompensated(perceptionLag) + aimOffset;
            float inacc = inaccOffset;
            if (gunholder.activeGun && gunholder.activeGun.GetComponent<GunScope>())
                inacc *= scopeAimImprovement;
            // Scatter grows with distance: an offset of 0.05 at 20 m shifts the aim 1 m, and a
            // scoped gun cuts that to roughly 0.3..0.7 m.
            aimAt += inacc * curTargetDistance * offset;
            look.AimTo(aimAt, turnSpeedFast * Time.deltaTime);
            // Fires only at a visible, non-invincible target within 5 degrees of the shoulders'
            // forward, and only in a firing phase.
            if (targetInSight && curTarget.death.invincible <= 0)
            {
                float angle = Vector3.Angle(shoulders.forward, aimAt - shoulders.position);
                if (angle < 5)
                {
                    con.trigger = !holdFire;
                    persist = persistFire;
                }
            }
            if (curTarget.deadState)
                curTarget = null;
            curTargetLinger += Time.deltaTime;
            if (curTargetLinger > maxTargetLinger)
                curTarget = null;
        }
        else
        {
            angleChangeNext -= Time.deltaTime;
            if (angleChangeNext < 0)
            {
                angleChangeNext = Random.Range(angleChangeDelayMin, angleChangeDelayMax);
                if (!Globals.is2D)
                    angleLook = Quaternion.Euler(Random.Range(-lookAroundAngle.y, lookAroundAngle.y), Random.Range(-lookAroundAngle.x, lookAroundAngle.x), 0);
                else
                    angleLook = Quaternion.Euler(Random.Range(-lookAroundAngle.y, lookAroundAngle.y), Random.value < 0.5f ? 0 : 180, 0);
            }
            // A random rotation, renewed every 0.8..2 s, is applied to the walking direction; in
            // 2D the yaw is 0 or 180.
            look.AimTo(shoulders.position + angleLook * ai.moveTo, turnSpeed * Time.deltaTime);
        }
        // When health or helmet health has dropped since the last frame and there is no visible
        // target, the bot turns on an attacker that is another living soldier on a hostile team
        // (team 0 is hostile to all).
        if (healthprev > soldier.health || healthhelmprev > soldier.helmHealth)
        {
            if (!curTarget || !targetInSight)
            {
                Soldier attacker = soldier.lastHitFrom;
                if (attacker && attacker != soldier)
                {
                    if (attacker.team == 0 || attacker.team != soldier.team)
                    {
                        if (!attacker.deadState)
                        {
                            if (soldier.lastHitType == Soldier.hitType.BULLET || soldier.lastHitType == Soldier.hitType.EXPLOSION)
                            {
                                curTarget = soldier.lastHitFrom;
                                curTargetLinger = 0;
                                aimOffset = Vector3.zero;
                            }
                        }
                    }
                }
            }
        }
        healthprev = soldier.health;
        healthhelmprev = soldier.helmHealth;
        int checks = 0;
        // At most 20 list entries per frame, and the scan stops once about 4 raycasts are spent;
        // returning only ends the scan, because it is the last step.
        for (int i = 0; i < maxIterationsPerFrame && i < Soldier.list.Count; i++)
        {
            if (checks >= maxRaycastsPerFrame)
                return;
            curCheck++;
            if (curCheck >= Soldier.list.Count)
                curCheck = 0;
            Soldier s = Soldier.list[curCheck];
            if (s == soldier || s.deadState || (targetInSight && s == curTarget))
                continue;
            if (s.team == 0 || s.team != soldier.team)
            {
                if (targetInSight)
                {
                    // A visible target yields only to a closer enemy: at 20 m, a candidate must be
                    // within 12 m.
                    if ((s.transform.position - shoulders.position).magnitude > curTargetDistance * distanceFactorToSwitch)
                        continue;
                }
                float angle = Vector3.Angle(shoulders.forward, s.transform.position - shoulders.position);
                if (angle > (Globals.is2D ? FieldOfView2d : FieldOfView) * 0.5f)
                    continue;
                checks++;
                // If the body is hidden, a second raycast tries the head point, which then becomes
                // aimOffset.
                if (AIController.LOS(shoulders.position, s.transform.position))
                    aimOffset = Vector3.zero;
                else
                {
                    checks++;
                    if (AIController.LOS(shoulders.position, s.transform.position + headOffset))
                        aimOffset = headOffset;
                    else
                        continue;
                }
                curTarget = s;
                curTargetLinger = 0;
                targetInSight = true;
                curTargetDistance = (s.transform.position - shoulders.position).magnitude;
            }
            else
                continue;
        }
    }
}
