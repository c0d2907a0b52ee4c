/*
 * Simulates a walker moving from one waypoint toward a target waypoint to see whether it can get
 * there. Each physics step, GetInput steers and decides on jumps, then FixedUpdate moves the
 * CharacterController. A run ends by falling below yDeath, by running out of lifetime, or by
 * arriving within targetReached; only arrival appends targetInd and the elapsed time to
 * AIOutliner's shared storage. Finished testers deactivate but stay in list for reuse, while
 * listActive holds those running.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIPathTester : MonoBehaviour
{
    private bool init;

    [HideInInspector]
    public Vector3 target;
    [HideInInspector]
    public int targetInd = -1;
    private float targetReachedSqr;
    public float targetReached = 2f;

    private float timer;
    private int iterations;

    public static List<AIPathTester> list = new List<AIPathTester>();
    public static List<AIPathTester> listActive = new List<AIPathTester>();
    /// <summary>
    /// Seconds a run may last before its target counts as unreachable.
    /// </summary>
    public static float lifetime = 2f;

    private Vector3 m_MoveDir = Vector3.zero;

    public const float m_WalkSpeed = 25f;
    public float liftForce = 5f;
    public const float m_JumpSpeed = 70f;
    public const float m_StickToGroundForce = 10f;
    public const float m_GravityMultiplier = 0.2f;

    public float maxSpeedNormal = 60f;
    public float maxSpeedIdle = 80f;

    [HideInInspector]
    public bool m_Jump;
    [HideInInspector]
    public Vector2 m_Input;
    private CharacterController m_CharacterController;
    [HideInInspector]
    public bool m_Jetpack;
    private float speed;
    private Vector3 colliderBase;

    public static bool canJetpack = false;

    private float tillGround;

    private void Awake()
    {
        m_CharacterController = GetComponent<CharacterController>();
        // Offset from the capsule centre down to the centre of its bottom sphere, where the
        // forward wall probe starts.
        colliderBase = Vector3.down * ((m_CharacterController.height - m_CharacterController.radius*2f)*0.5f);
        // Length of the downward ground probe: the distance from the transform to the capsule
        // bottom plus 3.5 units of margin.
        tillGround = m_CharacterController.height * 0.5f - m_CharacterController.center.y + 3.5f;
        targetReachedSqr = targetReached * targetReached;
        list.Add(this);
    }

    /// <summary>
    /// Resets per-run state on every launch; the init flag keeps a reused tester from entering
    /// listActive twice.
    /// </summary>
    public void Init()
    {
        timer = 0;
        iterations = 0;
        ResetInput();
        if (init)
        {
            return;
        }
        init = true;
        listActive.Add(this);
    }

    private void Free()
    {
        listActive.Remove(this);
        init = false;
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        list.Remove(this);
    }

    private void Update()
    {
    }

    private void FixedUpdate()
    {
        iterations++;
        GetInput();
        Vector3 desired_move = transform.forward * m_Input.y + transform.right * m_Input.x;
        speed = m_WalkSpeed;
        m_MoveDir.x = desired_move.x * speed;
        m_MoveDir.z = desired_move.z * speed;
        // On the ground, a small downward push keeps the controller grounded and a jump replaces
        // it with 70 upward. In the air, a fifth of gravity is added each step, so vertical speed
        // builds up.
        if (m_CharacterController.isGrounded)
        {
            if(!m_Jetpack || !canJetpack)
            {
                m_MoveDir.y = -m_StickToGroundForce;
            }
            if (m_Jump)
            {
                m_MoveDir.y = m_JumpSpeed;
            }
        }
        else
        {
            m_MoveDir += Physics.gravity * m_GravityMultiplier;
        }
        if (m_Jetpack && canJetpack)
        {
            m_MoveDir += Propell();
        }
        m_CharacterController.Move(m_MoveDir * Time.fixedDeltaTime);

        if (transform.position.y < MapEditor.yDeath)
        {
            Free();
            return;
        }

        // Time is counted in fixed steps, so stored path times are simulated seconds.
        timer += Time.fixedDeltaTime;
        if (timer >= lifetime)
        {
            Free();
            return;
        }

        // Squared comparison: with targetReached at 2, arrival means being within 2 units.
        if ((transform.position - target).sqrMagnitude < targetReachedSqr)
        {
            AIOutliner.pathStorage.Add(targetInd);
            AIOutliner.pathTimeStorage.Add(timer);
            Free();
            return;
        }
    }

    private Vector3 Propell()
    {
        float mult = Mathf.Lerp(liftForce, 0, (m_CharacterController.velocity.y - maxSpeedNormal) / (maxSpeedIdle - maxSpeedNormal));
        if (mult > 0f)
        {
            Ray ray = new Ray();
            ray.origin = transform.position + m_CharacterController.center;
            ray.direction = Vector3.up;
            if (Physics.SphereCast(ray, m_CharacterController.radius, m_CharacterController.height * 0.5f, 1 << Globals.blockLayer))
            {
                return Vector3.zero;
            }
            return Vector3.up * mult;
        }
        return Vector3.zero;
    }

    private void GetInput()
    {
        // Faces the target by yaw only. A block hit ahead within radius plus 1 triggers a jump and
        // bends the heading along the hit surface.
        Vector3 desiredFor = target - transform.position;
        Vector2 desiredForXZ = new Vector2(desiredFor.x, desiredFor.z);
        RaycastHit hitInfo;
        m_Jump = Physics.Raycast(transform.position + colliderBase, transform.forward, out hitInfo, m_CharacterController.radius + 1f, 1 << Globals.blockLayer);
        if(m_Jump)
        {
            desiredFor = Vector3.ProjectOnPlane(desiredFor, hitInfo.normal);
        }
        if (desiredFor != Vector3.zero)
        {
            Quaternion lrot = Quaternion.LookRotation(desiredFor);
            transform.eulerAngles = new Vector3(0f, lrot.eulerAngles.y, 0f);
        }
        // With no wall ahead, it jumps when no ground lies just ahead, unless the target is
        // steeply below: the horizontal distance must exceed twice the drop. A drop of 10 needs
        // more than 20 units across, so at 15 it walks off instead.
        if (!m_Jump && desiredForXZ.magnitude > -desiredFor.y * 2f)
        {
            m_Jump = !Physics.Raycast(transform.position + transform.forward*m_CharacterController.radius*0.5f, Vector3.down, tillGround, 1 << Globals.blockLayer);
        }
        m_Jetpack = false;
        // Input is full forward every step; steering comes from the rotation alone.
        m_Input = Vector2.up;
    }

    public void ResetInput()
    {
        m_Jump = false;
        m_Jetpack = false;
        m_Input = Vector2.zero;
        m_MoveDir = Vector3.zero;
    }
}
