/*
 * Turns the player's soldier toward mouse or gamepad aim, and flies a free camera once the body
 * has fallen apart. In 2D, FixedUpdate aims at the mouse's world point or a smoothed stick
 * direction, snapping to the nearest visible enemy inside a cone, while Update only moves the
 * death camera. In 3D, Update yaws the body from mouse X and pitches anim.myshouldersrot from
 * mouse Y within ±80 degrees, or flies the camera when dead.
 */
using UnityEngine;
using System.Collections.Generic;

public class MouseLook : MonoBehaviour {

	public static float mouseSensitivity = 2.0f;
	public static float joySensitivity = 0.1f;
	public float deathCamSpeed = 40;
	public float deathCamRadius = 1.5f;

	SoldierCamera mysc;
	SoldierAnim anim;
	SoldierDeath death;
	Soldier soldier;
	Controller con;
	Transform shoulders;

	public Transform camtr;
	Camera cam;
	
	/// <summary>
	/// Compared with the squared stick length, so the deadzone radius is about 0.28.
	/// </summary>
	public const float joyAimDeadzoneSqr = 0.08f;
	/// <summary>
	/// Full cone width; targets must lie within 20 degrees of the stick direction.
	/// </summary>
	public const float joyAimAssistanceCone = 40;

	/// <summary>
	/// Parallel lists sorted by ascending squared distance, shared by every instance and refilled
	/// on each use.
	/// </summary>
	public static List<Soldier> aimAssistTargets = new List<Soldier>();
	public static List<float> aimAssistDists = new List<float>();
	public static List<Vector3> aimAssistPoints = new List<Vector3>();

	/// <summary>
	/// Kept at length 1 or less; it keeps the last aim while the stick rests inside the deadzone.
	/// </summary>
	public Vector2 joyAimSpot = Vector3.right;
	Vector3 velocity;
	
	public const bool clampVerticalRotation = true;
	public const float MinimumX = -80F;
	public const float MaximumX = 80F;
	public const float playerTurnSpeed2d = 36000f;

	/// <summary>
	/// Zero moves the camera directly; otherwise it is the Lerp factor easing velocity and
	/// rotation.
	/// </summary>
	public static float smooth = 0;
	Vector3 rotVelocity;

	void Awake()
	{
		 
		Transform bodyT = transform.Find("body");
		mysc = GetComponent<SoldierCamera>();
		
		anim = bodyT.GetComponent<SoldierAnim>();
		death = bodyT.GetComponent<SoldierDeath>();
		soldier = GetComponent<Soldier>();
		con = GetComponent<Controller>();
		shoulders = bodyT.Find("shoulders");

	}

	// Use this for initialization
	void Start () {

		if (!camtr)
			camtr = Camera.main.transform;
		cam = camtr.GetComponent<Camera>();
	}

	void FixedUpdate() {
		if (Globals.paused || soldier.deadState)
			return;
		if (!Globals.is2D || !soldier.isPlayer)
			return;

		//aiming at beginning of 2d frame for better collision detection
		if (con.standardControls) {
			Vector3 mousep = Input.mousePosition;
			// Sets the depth to the camera's distance from the z = 0 plane so the point lands on
			// it, e.g. a camera at z -80 gives 80.
			mousep.z = -camtr.position.z;
			mousep = cam.ScreenToWorldPoint(mousep);
			mousep.z = 0; //just to be safe
			// Time.deltaTime in FixedUpdate is the fixed step, so at 0.02 s the limit is 720
			// degrees, in effect an instant turn.
			AimTo(mousep, playerTurnSpeed2d * Time.deltaTime);
		}
		else {
			int p = soldier.playerInd;
			Vector2 aim = new Vector2 (Input.GetAxisRaw (JoypadConfig.axis [p] [2]) * JoypadConfig.axisFlip [p] [2],
				            Input.GetAxisRaw (JoypadConfig.axis [p] [3]) * JoypadConfig.axisFlip [p] [3]);
			float sqrMagnitude = aim.sqrMagnitude;
			if (sqrMagnitude > joyAimDeadzoneSqr) {
				aimAssistTargets.Clear ();
				aimAssistDists.Clear ();
				aimAssistPoints.Clear ();
				foreach (Soldier s in Soldier.list) {
					// Skips self, the dead and teammates; team 0 soldiers always count as targets.
					if (s != soldier && !s.deadState && (s.team == 0 || s.team != soldier.team)) {
						Vector3 p2 = s.transform.position;
						// A random height inside the body collider is picked each step, spreading
						// assisted aim over the body.
						p2.y = Mathf.Lerp (s.bodyCol.bounds.min.y, s.bodyCol.bounds.max.y, Random.value);
						float dist = (p2 - shoulders.position).sqrMagnitude;
						if (dist < 1)
							continue;
						float angle = Vector2.Angle (aim, (p2 - shoulders.position));
						if (angle > joyAimAssistanceCone / 2)
							continue;
						//sort into list
						int pind;
						// Linear insertion keeps ascending order; equal distances go after
						// existing entries.
						for (pind = 0; pind < aimAssistTargets.Count; pind++) {
							if (dist < aimAssistDists [pind])
								break;
						}
						//placing here
						if (pind < aimAssistTargets.Count) {
							//insert before pind
							aimAssistTargets.Insert (pind, s);
							aimAssistDists.Insert (pind, dist);
							aimAssistPoints.Insert (pind, p2);
						} else {
							//insert at end
							aimAssistTargets.Add (s);
							aimAssistDists.Add (dist);
							aimAssistPoints.Add (p2);
						}
					}
				}

				//Check LOS from each and choose.
				for (int i = 0; i < aimAssistTargets.Count; i++) {
					// The first target with line of sight in sorted order is the nearest visible
					// one; with none visible, the stick direction stays.
					if (AIController.LOS (shoulders.position, aimAssistPoints [i])) {
						//We picked one. Aim at it.
						aim = (aimAssistPoints [i] - shoulders.position).normalized;
						break;
					}
				}

				if (sqrMagnitude > 1) {
					aim /= Mathf.Sqrt (sqrMagnitude);
				}
				// With joySensitivity 0.1, the aim moves a tenth of the way toward the new
				// direction each step.
				joyAimSpot = Vector3.Lerp (joyAimSpot, aim, joySensitivity);
			}
			float spotSqrMagnitude = joyAimSpot.sqrMagnitude;
			if (spotSqrMagnitude > 1) {
				joyAimSpot /= Mathf.Sqrt (spotSqrMagnitude);
			}
			// A zero vector means no aim yet, so the soldier is left facing as it is.
			if (joyAimSpot != Vector2.zero) {
				Vector3 aimat = shoulders.position + (Vector3)joyAimSpot * 100;
				AimTo (aimat, playerTurnSpeed2d * Time.deltaTime);
			}
		}
	}

	void Update () {
		if (Globals.paused || !soldier.isPlayer)
			return;

		// In 2D, aiming is done in FixedUpdate, so this branch only moves the death camera within
		// its up/right plane.
		if (Globals.is2D)
		{
			//the rest of this method is 3d stuff
			if (death.fallenApart) { //free cam
				float hor = 0, ver = 0;
				if (con.standardControls) {
					hor = Input.GetAxis("Horizontal");
					ver = Input.GetAxis("Vertical");
				}
				else {
					int p = soldier.playerInd;
					hor = Input.GetAxisRaw (JoypadConfig.axis [p] [0]) * JoypadConfig.axisFlip [p] [0];
					ver = Input.GetAxisRaw (JoypadConfig.axis [p] [1]) * JoypadConfig.axisFlip[p][1];
				}
				Vector3 move = camtr.up * ver + camtr.right * hor;
				if (Input.GetButton("Sprint"))
					move *= 2;
					if (smooth == 0) {
						camtr.position += move * deathCamSpeed * Time.deltaTime;
					} else {
						velocity = Vector3.Lerp (velocity, move, smooth);
						camtr.position += velocity * deathCamSpeed * Time.deltaTime;
					}
			}
			return;
		}

		float yRot = 0;
		float xRot = 0;
		// Mouse look is ignored while a dialog is open, unless the soldier is dead.
		if (death.fallenApart || !Controller.anyDialogs) {
			// Dividing by mysc.scope slows turning while zoomed, e.g. a scope of 4 gives a quarter
			// of the speed.
			yRot = Input.GetAxis("Mouse X") * mouseSensitivity / mysc.scope;
			xRot = Input.GetAxis("Mouse Y") * mouseSensitivity / mysc.scope;
		}
		
		if (death.fallenApart) { //free cam
			if (smooth == 0) {
				camtr.Rotate(0, yRot, 0);
				camtr.Rotate(-xRot, 0, 0);
			} else {
				rotVelocity = Vector3.Lerp (rotVelocity, new Vector3(xRot, yRot, 0), smooth);
				camtr.Rotate(0, rotVelocity.y, 0);
				camtr.Rotate(-rotVelocity.x, 0, 0);
			}
			
			//make sure it stays straight
			Vector3 camangs = camtr.eulerAngles;
			camangs.z = 0;
			// eulerAngles reports 0 to 360, so values above 180 are shifted negative before
			// clamping, e.g. 350 becomes -10.
			if (camangs.x > 180)
				camangs.x -= 360;
			camangs.x = Mathf.Clamp (camangs.x, MinimumX, MaximumX);
			camtr.eulerAngles = camangs;
			
			float hor = Input.GetAxis("Horizontal");
			float ver = Input.GetAxis("Vertical");
			Vector3 move = camtr.forward * ver + camtr.right * hor;
			if (Input.GetButton("Sprint"))
				move *= 2;
				if (smooth == 0) {
					camtr.position += move * deathCamSpeed * Time.deltaTime;
				} else {
					velocity = Vector3.Lerp (velocity, move, smooth);
					camtr.position += velocity * deathCamSpeed * Time.deltaTime;
				}
		}

		
		//actual aiming:
		else
		{
			Vector3 myrot = transform.eulerAngles;
			// Yaw is the camera's yaw plus this frame's mouse delta rather than accumulating on
			// the body.
			myrot.y = camtr.eulerAngles.y + yRot;
			transform.eulerAngles = myrot;
			
			// forwardrot uses the shoulder pitch from before this frame's pitch change.
			anim.forwardrot = Quaternion.Euler(anim.myshouldersrot.eulerAngles.x, myrot.y, 0);
			anim.myshouldersrot = anim.myshouldersrot * Quaternion.Euler(-xRot, 0, 0);
			anim.myshouldersrot = ClampRotationAroundXAxis(anim.myshouldersrot);
		}
	}
	
	/// <summary>
	/// Scales the quaternion so w is 1, which makes x the tangent of half the pitch, then clamps
	/// the angle and re-encodes it. E.g. 100 degrees clamps to 80 and x becomes tan 40°.
	/// </summary>
	Quaternion ClampRotationAroundXAxis(Quaternion q)
	{
		q.x /= q.w;
		q.y /= q.w;
		q.z /= q.w;
		q.w = 1.0f;
		
		float angleX = 2.0f * Mathf.Rad2Deg * Mathf.Atan (q.x);

		angleX = Mathf.Clamp (angleX, MinimumX, MaximumX);

		q.x = Mathf.Tan(0.5f * Mathf.Deg2Rad * angleX);

		return q;
	}

	public void AimTo(Vector3 pos, float maxTurn) {
		// Targets closer than 1 unit give an unstable direction, so no turn is made.
		if ((pos - shoulders.position).sqrMagnitude < 1) {
			return;
		}
		Vector3 targetSource = (Quaternion.LookRotation(pos - shoulders.position)).eulerAngles;
		Vector3 myangs = shoulders.rotation.eulerAngles;
		// Yaw is measured from the shoulders but applied to the whole body; each axis turns by at
		// most maxTurn.
		float deltaAngle = angle_difference(targetSource.y, myangs.y);
		transform.Rotate(0, Mathf.Clamp(deltaAngle, -maxTurn, maxTurn), 0);
		deltaAngle = angle_difference(targetSource.x, myangs.x);
		anim.myshouldersrot *= Quaternion.Euler(Mathf.Clamp(deltaAngle, -maxTurn, maxTurn), 0, 0);
		anim.myshouldersrot = ClampRotationAroundXAxis(anim.myshouldersrot);
	}
	
	public static float angle_difference(float angto, float angfrom) {
		// Wraps to the range -180 to 180, e.g. to 10 from 350: -340 % 360 = -340, +540 = 200, %
		// 360 = 200, -180 = 20. Adding 540 keeps the operand of % positive for differences down to
		// -540.
		return ((angto - angfrom) % 360 + 540) % 360 - 180;
	}
}
