/*
 * Animates a soldier's body procedurally rather than from clips. Each Update turns blend weights
 * set from outside (crouching, sprinting, walkBlend, airBlend, walkTowards) into body lean,
 * capsule collider size and two-segment leg and arm poses solved directly. It also plays weapon
 * kickback, the reload hand motion that ends by reloading the gun, and the shoulder dip while
 * weapons switch. Awake records the rest pose every frame starts from. Once SoldierDeath reports
 * the body fallen apart, the blends are zeroed once and animation stops.
 */
using UnityEngine;

public class SoldierAnim : MonoBehaviour 
{

	public const float limbLength = 1.6f;
	public const float walkCycleRadius = 0.4f;
	/// <summary>
	/// Centre of the circle the first leg's foot traces while walking; the second leg mirrors its
	/// x.
	/// </summary>
	public static Vector3 walkCycleCenter = new Vector3(-0.8f, -3.6f, 0);
	public const float walkCycleFreq = 2;
	public const float walkLean = 10;
	public const float sprintLeanMultiplier = 2;

	public const float crouchCycleRadius = 0.2f;
	public static Vector3 crouchCycleCenter = new Vector3(-0.8f, -2.16f, 0.46f);
	public const float crouchCycleSlowdown = 0.25f;
	public const float crouchLean = 15;
	public const float crouchLower = 1.75f;

	/// <summary>
	/// Capsule centre and height that the rest values are blended toward by crouching.
	/// </summary>
	public const float crouchColliderY = .54f;
	public const float crouchColliderHeight = 6.09f;

	[Range(0,1)]
	[Tooltip("How much we blend from normal to crouching")]
	public float crouching=0;

	[Range(0,1)]
	[Tooltip("How much we blend from normal to sprinting")]
	public float sprinting=0;
	[Range(0,1)]
	[Tooltip("How much we blend from standing to walking animation")]
	public float walkBlend = 1;
	[Range(0,1)]
	[Tooltip("How much we blend from ground to jump/fall animation")]
	public float airBlend=0;

	public Transform headtr;
	public Transform helmettr;
	public Transform torsotr;
	public Transform shoulderstr;
	public Transform guntr; //kickback, also left hand

	public Transform[] legtr = new Transform[2];
	public Transform[] foottr = new Transform[2];
	public Transform[] armtr = new Transform[2];
	public Transform[] handtr = new Transform[2];

	public bool leftHanded=true;


	/// <summary>
	/// Walk cycle time, advanced at walkTowards speed and slowed by up to a quarter when fully
	/// crouched.
	/// </summary>
	float walkTimer=0;

	[HideInInspector]
	public float walkTowards=0;

	CapsuleCollider bodyCol;
	float colliderY;
	float colliderHeight;

	[Tooltip("Local pos of primary hand to hold weapon")]
	public Vector3 handPrimary;
	[Tooltip("Local pos of secondary hand to hold weapon")]
	public Vector3 handSecondary;
	[Tooltip("Local pos of secondary hand to reach for reload clip")]
	public Vector3 handReload;

	[Range(0,1)]
	[Tooltip("Phase of weapon kickback anim")]
	public float kickback=0;
	public float kickbackDuration = .25f;
	public float kickbackAmount = .5f;
	public AnimationCurve kickBackOffset;

	[HideInInspector]
	public float reloadDelta;
	public float reloadDuration = .8f;
	float reloadPhase;

	/// <summary>
	/// Rest pose recorded in Awake; each Update rebuilds from these so offsets never accumulate.
	/// </summary>
	Vector3 mypos;
	Quaternion myrot;
	[HideInInspector]
	public Quaternion myheadrot;
	[HideInInspector]
	public Quaternion myshouldersrot;
	[HideInInspector]
	public Quaternion forwardrot;
	Vector3 mygunpos;
	GunHolder gunholder;
	
	public const float headRestrictFactor = .5f; //head pitch restricted to this fraction of shoulders
	public const float aimleanBelowX = -40;
	public const float aimleanAboveX = 60;

	CharacterController m_CharacterController;
	Soldier soldier;
	SoldierCamera cam;
	SoldierDeath death;

	bool deadMode=false;

	public const float JumpFallVelocityFactor = 0.25f;
	static float sqr(float v){return v*v;}

	void Awake()
	{
		mypos = transform.localPosition;
		myrot = transform.localRotation;
		myheadrot = headtr.localRotation;
		myshouldersrot = shoulderstr.localRotation;
		mygunpos = guntr.localPosition;
		gunholder = guntr.GetComponent<GunHolder>();
		m_CharacterController = transform.parent.GetComponent<CharacterController>();
		soldier = transform.parent.GetComponent<Soldier>();
		cam = transform.parent.GetComponent<SoldierCamera>();
		death = GetComponent<SoldierDeath>();
		bodyCol = GetComponent<CapsuleCollider>();
		colliderY = bodyCol.center.y;
		colliderHeight = bodyCol.height;
	}

	void Start()
	{
		Recolor();
	}

	public void Recolor() //chose soldier color based on team
	{
		ApplyColor(helmettr.GetComponent<MeshFilter>(), soldier.team, false);
		ApplyColor(headtr.Find("Sphere").GetComponent<MeshFilter>(), soldier.team, true);
	}

	public static void ApplyColor(MeshFilter mf, int team, bool reverse=false)
	{
		// Points every UV of the mesh at one texel. Base is (0.1,0.9); reverse moves x to 0.9; any
		// team drops y by 0.35, or 0.7 in colorblind mode; team 2 unreversed adds 0.55 to x; team
		// 1 reversed subtracts 0.55. A team 2 helmet without colorblind gets (0.65,0.55).
		Vector2 uv = new Vector2(0.1f, 0.9f);
		if (reverse)
		{
			uv.x = 0.9f;
		}

		if (team!=0)
		{
			if (!Options.colorblind)
			{
				uv.y -= 0.35f;
			}
			else
			{
				uv.y -= 0.7f;
			}
		}

		if (team==2 && !reverse)
		{
			uv.x += 0.55f;
		}
		if (team==1 && reverse)
		{
			uv.x -= 0.55f;
		}

		// MeshFilter.mesh hands this object its own mesh instance, so recoloring one soldier
		// leaves others alone.
		Mesh mesh = mf.mesh;
		Vector2[] uvs = mesh.uv;
		for (int i=0; i<uvs.Length; ++i)
		{
			uvs[i] = uv;
		}
		mesh.uv = uvs;
	}

	void Update()
	{
		if (Globals.paused)
		{
			return;
		}

		// Blends are cleared only on the first fallen-apart frame; the pose is then left to the
		// death physics.
		if (death.fallenApart)
		{
			if (!deadMode)
			{
				deadMode = true;
				walkBlend = 0;
				crouching = 0;
				sprinting = 0;
				airBlend = 0;
				walkTowards = 0;
				walkTimer = 0;
				kickback=0;
			}
			return;
		}
		deadMode = false;

		// Once kickback is set above zero it runs to 1 over kickbackDuration, then the gun snaps
		// back to rest.
		if (kickback>0)
		{
			kickback+= Time.deltaTime/kickbackDuration;
			if (kickback>1)
			{
				kickback=0;
				if (guntr)
				{
					guntr.localPosition = mygunpos;
				}
			}
		}
		// Head pitch sits halfway between the body's rotation and the shoulders'.
		myheadrot = Quaternion.Lerp(transform.localRotation, myshouldersrot, headRestrictFactor);

		transform.localPosition = mypos;
		if (crouching>0)
		{
			transform.localPosition -= Vector3.up * crouchLower * crouching;
		}

		Vector3 center = bodyCol.center;
		center.y = Mathf.Lerp(colliderY, crouchColliderY, crouching);
		bodyCol.center = center;
		bodyCol.height = Mathf.Lerp(colliderHeight, crouchColliderHeight, crouching);
		// Headless, the capsule loses limbLength in height and drops its centre by half that,
		// keeping the bottom in place.
		if (!soldier.hasHead)
		{
			bodyCol.center -= Vector3.up*limbLength*0.5f;
			bodyCol.height -= limbLength;
		}

		walkTimer += Time.deltaTime*walkTowards*(1-crouchCycleSlowdown*crouching);

		if (reloadDelta>0)
		{
			// Each half of the reload takes reloadDuration/2; when the phase returns to 0 the gun
			// reloads and the reload sound restarts.
			reloadPhase += Time.deltaTime/reloadDuration*2;
			if (reloadPhase >= 1)
			{
				reloadPhase = 1;
				reloadDelta = -1;
			}
		}
		else if (reloadDelta<0)
		{
			reloadPhase -= Time.deltaTime/reloadDuration*2;
			if (reloadPhase <= 0)
			{
				reloadPhase = 0;
				reloadDelta = 0;
				if (gunholder.gun)
				{
					gunholder.gun.Reload();
					soldier.au.Stop();
					soldier.au.clip = Globals.me.reloadSound;
					soldier.au.Play();
				}
			}
		}


		// Standing walk at full blend leans 10 degrees, doubled to 20 when sprinting. Shoulder
		// pitch beyond -40 or 60 adds half the excess, so pitch 80 adds 10.
		float lean = Mathf.Lerp(walkLean*walkBlend*walkTowards, crouchLean*(0.5f+0.5f*walkBlend), crouching);
		lean *= Mathf.Lerp(1, sprintLeanMultiplier, sprinting);

		float pitch = myshouldersrot.eulerAngles.x;
		if (pitch>180)
		{
			pitch-=360;
		}
		if (pitch < aimleanBelowX)
		{
			lean += (pitch-aimleanBelowX)*0.5f;
		}
		else if (pitch > aimleanAboveX)
		{
			lean += (pitch-aimleanAboveX)*0.5f;
		}

		// Body leans forward while head and shoulders turn back by the same angle, keeping the aim
		// direction.
		transform.localRotation = myrot;
		transform.Rotate(lean, 0,0, Space.Self);

		headtr.localRotation = myheadrot;
		headtr.Rotate(-lean, 0,0, Space.Self);

		shoulderstr.localRotation = myshouldersrot;
		shoulderstr.Rotate(-lean, 0,0, Space.Self);

		// First half of a switch lowers the shoulders to downAngle (-60, or -10 when cam.zoomTrue
		// is below 0.3); the second half raises them from there to 60.
		if (gunholder.switchPhase>0)
		{
			float downAngle =-60;
			if (cam && cam.zoomTrue < 0.3f)
			{
				downAngle = -10;
			}

			Vector3 euler = shoulderstr.localEulerAngles;
			if (gunholder.switchPhase > 0.5f)
			{
				euler.x = Mathf.Lerp(downAngle, aimleanAboveX, 2*gunholder.switchPhase-1);
			}
			else
			{
				float targetAngle = Mathf.Lerp(0, downAngle, 2*gunholder.switchPhase);
				euler.x = Mathf.LerpAngle(shoulderstr.localEulerAngles.x, targetAngle, 2*gunholder.switchPhase);
			}
			shoulderstr.localEulerAngles = euler;
		}


		Vector3 v1, v2, v3; float d1; float ang;

		Vector3 cycleCenter = Vector3.Lerp(walkCycleCenter, crouchCycleCenter, crouching);
		float walkrad = Mathf.Lerp(walkCycleRadius, crouchCycleRadius, crouching);

		// The foot target circles cycleCenter once every half second of walkTimer; the second leg
		// runs 180 degrees behind and mirrored. It is blended toward the stand or crouch pose,
		// then toward a jump/fall pose chosen by vertical speed (+20 full jump, -20 full fall).
		for (int leg=0; leg<2; ++leg)
		{
			ang = walkCycleFreq*360*walkTimer;
			if (leg==1)
			{
				ang += 180;
			}
			v2 = cycleCenter + Quaternion.Euler(ang, 0, 0)*Vector3.forward*walkrad;
			if (leg==1)
			{
				v2 = new Vector3(-v2.x, v2.y, v2.z);
			}


			v3 = Vector3.Lerp(Globals.me.pose_stand[leg], Globals.me.pose_crouch[leg], crouching);
			v2 = Vector3.Lerp(v3, v2, walkBlend);

			if (airBlend>0)
			{
				float blend = Mathf.Clamp(m_CharacterController.velocity.y/20, -1, 1);
				Vector3 airPose = Vector3.Lerp(Globals.me.pose_fall[leg], Globals.me.pose_jump[leg], 0.5f + 0.5f*blend);
				v2 = Vector3.Lerp(v2, airPose, airBlend);
			}

			// Knee sits at the hip-foot midpoint, pushed sideways so both segments are limbLength
			// long. Hip-foot distance 2.4 gives half 1.2 and an offset of sqrt(2.56-1.44), about
			// 1.06. Max(0) keeps an out-of-reach target from producing NaN.
			v1 = (legtr[leg].localPosition+v2) * 0.5f;
			d1 = Mathf.Sqrt(Mathf.Max(0, sqr(limbLength) - (v1-legtr[leg].localPosition).sqrMagnitude));
			v1 += d1*Vector3.Cross(v1-legtr[leg].localPosition, Vector3.right).normalized;

			v3 = Vector3.Cross(v1-legtr[leg].localPosition, Vector3.right);
			legtr[leg].localRotation = Quaternion.LookRotation(v3, v1-legtr[leg].localPosition);

			foottr[leg].localPosition = v1;
			v3 = Vector3.Cross(v2-v1, Vector3.right);
			foottr[leg].localRotation = Quaternion.LookRotation(v3, v2-v1);
		}

		if (kickback>0 && guntr)
		{
			guntr.localPosition = mygunpos - Vector3.forward*kickbackAmount * kickBackOffset.Evaluate(kickback);
		}

		// During reload the off hand moves toward handReload turned by shoulder pitch, weighted by
		// reloadPhase.
		Vector3 secondHand = handSecondary;
		if (reloadPhase>0)
		{
			secondHand = Quaternion.Euler(Vector3.left * myshouldersrot.eulerAngles.x) * handReload;
			secondHand = Vector3.Lerp(handSecondary, secondHand, reloadPhase);
		}

		for (int arm=0; arm<2; ++arm)
		{
			// Left-handed puts the primary hand on arm 0 and mirrors x; right-handed puts it on
			// arm 1.
			if (leftHanded)
			{
				if (arm==0)
				{
					v2 = handPrimary;
				}
				else
				{
					v2 = secondHand;
				}
				v2.x = -v2.x;
			}
			else
			{
				if (arm==0)
				{
					v2 = secondHand;
				}
				else
				{
					v2 = handPrimary;
				}
			}

			if (kickback>0)
			{
				v2.z -= kickbackAmount * kickBackOffset.Evaluate(kickback);
			}

			v1 = (armtr[arm].localPosition+v2) * 0.5f;

			d1 = Mathf.Sqrt(Mathf.Max(0, sqr(limbLength) - (v1-armtr[arm].localPosition).sqrMagnitude));
			// Cross operands are swapped from the leg solve, so elbows bend the opposite way to
			// knees.
			v1 += d1*Vector3.Cross(Vector3.right, v1-armtr[arm].localPosition).normalized;

			v3 = Vector3.Cross(v1-armtr[arm].localPosition, Vector3.right);
			armtr[arm].localRotation = Quaternion.LookRotation(v3, v1-armtr[arm].localPosition);
			v3 = Vector3.Cross(v2-v1, Vector3.right);
			handtr[arm].localPosition = v1;
			handtr[arm].localRotation = Quaternion.LookRotation(v3, v2-v1);
		}
	}
}
