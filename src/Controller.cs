/*
 * Moves a soldier's CharacterController each physics step, driven by public input flags. For the
 * player, GetInput fills these flags; for other soldiers they keep whatever values they hold.
 * Update turns the sprint particles on or off and starts a reload or drops the held gun.
 * FixedUpdate fires the gun, eases the crouch, sprint, walk and air animation weights, and derives
 * speed from them. It then builds m_MoveDir from jumping, the ledge sprint-jump, gravity and
 * jetpack thrust, and passes the result to Move. m_MoveDir persists between steps, so vertical
 * velocity builds up while airborne.
 */
using UnityEngine;

public class Controller : MonoBehaviour
{
	private Soldier soldier;
	private AIController ai;
	private Transform body;
	private SoldierAnim anim;
	private SoldierDeath death;
	private Vector3 m_MoveDir = Vector3.zero;
	
	public const float m_WalkSpeed = 30.0f;
	public const float m_CrouchSpeed = 10.0f;
	public const float m_SprintSpeed = 45.0f;
	public const float m_JumpSpeed = 80f;
	public const float m_WalkDur = 0.2f;
	public const float m_CrouchDur = 0.2f;
	public const float m_SprintDur = 0.2f;
	public const float m_AirDur = 0.2f;
	public const float m_StickToGroundForce = 10f;
	public const float m_GravityMultiplier = 0.2f;
	[HideInInspector] public bool m_Jump;
	bool m_noJet;
	[HideInInspector] public Vector2 m_Input;
	CharacterController m_CharacterController;
	[HideInInspector] public bool m_Crouch;
	[HideInInspector] public bool m_Sprint;
	[HideInInspector] public bool m_Jetpack;
	[HideInInspector] public bool m_Reload;
	[HideInInspector] public bool m_Drop;
	public Transform gunHolderTr;
	GunHolder gunholder;
	public Jetpack jetpack;
	float speed;
	[HideInInspector] public bool trigger;
	[HideInInspector] public bool triggerSec;
	public static bool anyDialogs;
	
	private Transform sprintPrt;
	private ParticleSystem.EmissionModule sprintPrtEm;
	
	private void Awake()
	{
		soldier = GetComponent<Soldier>();
		ai = GetComponent<AIController>();
		body = transform.Find("body");
		anim = body.GetComponent<SoldierAnim>();
		m_CharacterController = GetComponent<CharacterController>();
		death = body.GetComponent<SoldierDeath>();
		gunholder = gunHolderTr.GetComponent<GunHolder>();
		ResetInput();
		m_MoveDir = Vector3.zero;
		sprintPrt = transform.Find("sprint");
		sprintPrtEm = sprintPrt.GetComponentInChildren<ParticleSystem>().emission;
	}
	
	bool oweJump;
	Vector3 colliderBase;
	float tillGround;
	[HideInInspector] public bool standardControls;
	private void Start()
	{
		// Offset from the capsule centre down to the centre of its lower hemisphere. For example,
		// height 10 and radius 2 give (10-4)*0.5 = 3. The obstacle ray in FixedUpdate is cast from
		// this foot height.
		colliderBase = Vector3.down * ((m_CharacterController.height - m_CharacterController.radius * 2) * 0.5f);
		// Downward ray length: the distance from the transform to the capsule bottom, plus 3.5 of
		// slack. For example, height 10 and center.y 0 give 5+3.5 = 8.5.
		tillGround = m_CharacterController.height * 0.5f - m_CharacterController.center.y + 3.5f;
		standardControls = !Globals.is2D;
	}
	
	public void PrepareControls()
	{
		// Only player index 0 can use the Input Manager axes, and only when the menu flag is set.
		// Everyone else reads the per-player JoypadConfig tables in GetInput.
		standardControls = soldier.playerInd == 0 && MainMenu.playP1controls;
	}
	
	private void Update()
	{
		// Clearing oweJump here stops a sprint-jump that was pending before the pause from firing
		// once play resumes.
		if (Globals.paused || death.fallenApart)
		{
			sprintPrtEm.enabled = false;
			oweJump = false;
			return;
		}
		
		if (soldier.isPlayer)
			GetInput();
		
		// Sprint particle effect
		sprintPrtEm.enabled = m_Sprint && m_CharacterController.isGrounded && m_Input.y > 0;
		
		if (gunholder.gun && gunholder.switchPhase <= 0)
		{
			// The reload starts only while reloadDelta is exactly 0, so a reload already in
			// progress is not restarted.
			if (m_Reload && gunholder.gun.canReload && gunholder.gun.clips != 0 && soldier.anim.reloadDelta == 0)
				soldier.anim.reloadDelta = 1.0f;
			
			if (m_Drop)
				gunholder.DeleteCurrent(true);
		}
	}
	
	bool sprintJumped;
	private void FixedUpdate()
	{
		if (Globals.paused || death.fallenApart)
			return;
		
		if (gunholder.gun && gunholder.switchPhase <= 0)
		{
			if (trigger)
			{
				// Fire(true) is called on every fixed step while the trigger is held. Kickback is
				// applied only on the steps where Fire reports true.
				if (gunholder.gun.Fire(true))
					anim.kickback = 0.001f;
			}
			else
				gunholder.gun.Fire(false);
		}
		
		Vector3 desired_move = Vector3.zero;
		if (!Globals.is2D)
		{
			// always move along the camera forward as it is the direction that it being aimed at
			desired_move = transform.forward*m_Input.y + transform.right*m_Input.x;
		}
		else
		{
			desired_move = Vector3.right*m_Input.x;
			// In 2D, pushing up past 0.5 counts as a jump.
			if (m_Input.y > 0.5f)
				m_Jump = true;
		}
		
		float moveMag = desired_move.magnitude;
		
		// The particle orientation is left unchanged for near-zero movement, because a zero vector
		// has no direction to face.
		if (moveMag > 0.01f)
			sprintPrt.forward = desired_move;
		
		// walking backwards
		if (!Globals.is2D)
		{
			// The step is a fixed 0.2 per fixed update and is not scaled by time, so going from 0
			// to 1 takes five steps.
			if (m_Input.y < 0)
				anim.walkTowards = Mathf.MoveTowards(anim.walkTowards, -1, m_WalkDur);
			else if (m_Input != Vector2.zero)
				anim.walkTowards = Mathf.MoveTowards(anim.walkTowards, 1, m_WalkDur);
			else
				anim.walkTowards = Mathf.MoveTowards(anim.walkTowards, 0, m_WalkDur);
		}
		else
		{
			// In 2D, input pointing away from the way the shoulders face counts as walking
			// backwards.
			bool right = anim.shoulderstr.forward.x > 0;
			if ((m_Input.x < 0 && right) || (m_Input.x > 0 && !right))
				anim.walkTowards = Mathf.MoveTowards(anim.walkTowards, -1, m_WalkDur);
			else if (m_Input.x != 0)
				anim.walkTowards = Mathf.MoveTowards(anim.walkTowards, 1, m_WalkDur);
			else
				anim.walkTowards = Mathf.MoveTowards(anim.walkTowards, 0, m_WalkDur);
		}
		
		sprintJumped = false;
		// Sprinting cancels crouch. While the ground is within tillGround, a jump is armed. On the
		// first step the ray misses, after running off a ledge, the soldier jumps once, and
		// sprintJumped keeps the grounded branch from overwriting that y velocity.
		if (m_Sprint)
		{
			m_Crouch = false;
			
			if (Physics.Raycast(transform.position, Vector3.down, (tillGround), 1 << Globals.blockLayer))
			{
				oweJump = true;
				
				// if its the player's controller
				// check if there is an obstacle in front
				if (soldier.isPlayer)
				{
					// For the player only, a block within radius+1 ahead at foot height triggers
					// an automatic jump.
					if (Physics.Raycast(transform.position + colliderBase, transform.forward, m_CharacterController.radius + 1, 1 << Globals.blockLayer))
						m_Jump = true;
				}
			}
			else if (oweJump)
			{
				m_MoveDir.y = m_JumpSpeed;
				sprintJumped = true;
				oweJump = false;
			}
		}
		else
			oweJump = false;
		
		// crouching
		if (m_Crouch && m_CharacterController.isGrounded)
			anim.crouching = Mathf.Min(anim.crouching + (Time.deltaTime / m_CrouchDur), 1);
		else
			anim.crouching = Mathf.Max(anim.crouching - (Time.deltaTime / m_CrouchDur), 0);
		
		if (m_Sprint && m_CharacterController.isGrounded && m_Input.y > 0)
			anim.sprinting = Mathf.Min(anim.sprinting + (Time.deltaTime / m_SprintDur), 1);
		else
			anim.sprinting = Mathf.Max(anim.sprinting - (Time.deltaTime / m_SprintDur), 0);
		
		// moving
		if (moveMag > 0)
			anim.walkBlend = Mathf.Min(anim.walkBlend + (Time.deltaTime / m_WalkDur), 1);
		else
			anim.walkBlend = Mathf.Max(anim.walkBlend - (Time.deltaTime / m_WalkDur), 0);
		
		// set player speed vars
		speed = Mathf.Lerp(m_WalkSpeed, m_CrouchSpeed, anim.crouching);
		// Speed is blended in two stages. For example, crouching 0.5 gives 20, then sprinting 0.5
		// lerps that to 32.5.
		speed = Mathf.Lerp(speed, m_SprintSpeed, anim.sprinting);
		
		// Horizontal velocity is replaced on every step, not accumulated; only y carries over.
		m_MoveDir.x = desired_move.x*speed;
		m_MoveDir.z = desired_move.z*speed;
		
		if (m_CharacterController.isGrounded)
		{
			if (!sprintJumped)
			{
				// While grounded, a constant downward push keeps isGrounded true, except when the
				// jetpack is on with fuel left, so its thrust can lift the soldier. Jumping sets
				// m_noJet, so holding jump after take-off does not start the jetpack.
				if (!m_Jetpack || jetpack == null || jetpack.fuel <= 0)
					m_MoveDir.y = -m_StickToGroundForce;
				
				if (m_Jump)
				{
					m_MoveDir.y = m_JumpSpeed;
					m_noJet = true;
				}
				else
					m_noJet = false;
			}
			
			anim.airBlend = Mathf.Max(anim.airBlend - (Time.deltaTime / m_AirDur), 0);
			
			// keep crouching players from walking off ledges
			if (soldier.isPlayer && anim.crouching > 0)
			{
				// A crouching player probes for ground one step ahead on each axis separately and
				// zeroes only the axis with no block below, so they can still slide along an edge.
				if (!Physics.Raycast(transform.position + (m_MoveDir.x*Time.fixedDeltaTime)*Vector3.right, Vector3.down, tillGround, 1 << Globals.blockLayer))
					m_MoveDir.x = 0;
				
				if (!Globals.is2D && !Physics.Raycast(transform.position + (m_MoveDir.z*Time.fixedDeltaTime)*Vector3.forward, Vector3.down, tillGround, 1 << Globals.blockLayer))
					m_MoveDir.z = 0;
			}
		}
		else
		{
			// Releasing jump while airborne clears m_noJet. Pressing jump again then turns the
			// jetpack on, but only for soldiers without an AIController. Gravity is then added
			// once per fixed step without time scaling: with the default -9.81 that is -1.962 per
			// step.
			if (!m_Jump)
			{
				m_noJet = false;
				m_Jetpack = false;
			}
			
			if (m_Jump && !m_noJet && ai == null)
				m_Jetpack = true;
			
			// apply gravity
			m_MoveDir += Physics.gravity*m_GravityMultiplier;
			
			anim.airBlend = Mathf.Min(anim.airBlend + (Time.deltaTime / m_AirDur), 1);
		}
		
		// Propell's return value is added to the velocity on every step. m_Jetpack only tells it
		// whether to thrust.
		if (jetpack != null)
			m_MoveDir += jetpack.Propell(m_Jetpack, m_CharacterController);
		
		// Move expects a displacement, so the velocity is multiplied by the fixed timestep.
		m_CharacterController.Move(m_MoveDir * Time.fixedDeltaTime);
	}

	private void GetInput()
	{
		float hor = 0;
		float ver = 0;
		
		if (standardControls)
		{
			// Firing is blocked while any dialog is open. Weapon switching is skipped while a
			// scope is zooming. Scroll and alt buttons are summed and only the sign is used, so at
			// most one switch happens per frame.
			hor = Input.GetAxis("Horizontal");
			ver = Input.GetAxis("Vertical");
			
			m_Jump = Input.GetButton("Jump");
			m_Crouch = Input.GetButton("Crouch");
			m_Sprint = Input.GetButton("Sprint");
			m_Reload = Input.GetButtonDown("Reload");
			m_Drop = Input.GetButtonDown("Drop");
			
			anyDialogs = Globals.AreDialogsOpen();
			trigger = !anyDialogs && Input.GetButton("Fire");
			if (!Globals.is2D)
				triggerSec = !anyDialogs && Input.GetButton("View Mode");
			
			if (gunholder.gun == null || gunholder.gun.scope == null || !gunholder.gun.scope.zooming)
			{
				// getting weapons from the scrollwheel
				float wheel = Input.GetAxis("Mouse ScrollWheel");
				
				if (Input.GetButtonDown("Wheel Alt Up"))
					wheel++;
				
				if (Input.GetButtonDown("Wheel Alt Down"))
					wheel--;
				
				if (wheel < 0)
					gunholder.Change(-1, true);
				else if (wheel > 0)
					gunholder.Change(1, true);
			}
		}
		else
		{
			int jid = soldier.playerInd;
			// axis[jid] holds axis names and axisFlip holds sign multipliers. In btn[jid], as used
			// below, slots 0-7 are fire, jump, crouch, sprint, reload, previous, next and drop.
			hor = Input.GetAxisRaw(JoypadConfig.axis[jid][0]) * JoypadConfig.axisFlip[jid][0];
			ver = Input.GetAxisRaw(JoypadConfig.axis[jid][1]) * JoypadConfig.axisFlip[jid][1];
			
			m_Jump = Input.GetKey(JoypadConfig.btn[jid][1]);
			m_Crouch = Input.GetKey(JoypadConfig.btn[jid][2]);
			m_Sprint = Input.GetKey(JoypadConfig.btn[jid][3]);
			m_Reload = Input.GetKeyDown(JoypadConfig.btn[jid][4]);
			m_Drop = Input.GetKeyDown(JoypadConfig.btn[jid][7]);
			
			anyDialogs = Globals.AreDialogsOpen();
			trigger = !anyDialogs && Input.GetKey(JoypadConfig.btn[jid][0]);
			
			if (gunholder.gun == null || gunholder.gun.scope == null || !gunholder.gun.scope.zooming)
			{
				// switching weapons with the buttons
				float wheel = 0;
				
				if (Input.GetKeyDown(JoypadConfig.btn[jid][5]))
					wheel--;
				
				if (Input.GetKeyDown(JoypadConfig.btn[jid][6]))
					wheel++;
				
				if (wheel < 0)
					gunholder.Change(-1, true);
				else if (wheel > 0)
					gunholder.Change(1, true);
			}
		}
		
		// Normalizing stops diagonal input from being faster: (1,1) becomes about (0.707,0.707).
		m_Input = new Vector2(hor, ver);
		
		// normalize input if it exceeds 1 in combined length:
		if (m_Input.sqrMagnitude > 1)
			m_Input.Normalize();
	}
	
	public void ResetInput()
	{
		m_Jump = false;
		m_Crouch = false;
		m_Sprint = false;
		m_Jetpack = false;
		trigger = false;
		triggerSec = false;
		oweJump = false;
		
		m_Input = Vector2.zero;
	}
}
