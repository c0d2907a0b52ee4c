/*
 * Keeps one soldier's combat state (health, helmet, head, score, deaths) and ties together the
 * sibling components that Awake finds under the "body" child. Start places the soldier, registers
 * it in the shared static list and gives it a default name. Each Update clears expired delayed
 * pickups and applies any queued head loss. It then enforces invincibility and lets SoldierDeath
 * strip the helmet or break the soldier apart. While headless, the soldier bleeds and may grab a
 * nearby loose head, and a short position trail is sampled for delayed lookups. setDeathState
 * resets this state on every alive/dead switch and settles the score when the soldier dies.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Soldier : MonoBehaviour
{

	public static Soldier mainPlayer; //who soldiers look at when alive
	public bool isPlayer;

	public static Soldier[] localPlayer;
	[HideInInspector]
	public int playerInd = -1;
	public int team = 0;//0:none, 1:red, 2:blue
	public string username = string.Empty;
	public const int maxUsernameLength = 13;

	[HideInInspector]
	public Transform body; //torso = body

	[HideInInspector]
	public CapsuleCollider bodyCol;
	[HideInInspector]
	public SoldierAnim anim;
	[HideInInspector]
	public SoldierDeath death;
	[HideInInspector]
	public SoldierHead head;

	[HideInInspector]
	public Controller con; //controls the character

	[HideInInspector]
	public GunHolder gunholder; //current weapon


	GameObject laser;
	[HideInInspector]
	public Laserline2 laserline;

	[HideInInspector]
	public SoldierCamera mysc;
	[HideInInspector]
	public MouseLook myml;
	[HideInInspector]
	public AudioSource au;

	[Range(0, 1)]
	public float health = 1;
	[Range(0, 1)]
	public float helmHealth = 0.25f;

	[HideInInspector]
	public int score = 0;
	[HideInInspector]
	public int deaths = 0;
	[HideInInspector]
	public Soldier lastHitFrom; //how last lost 1 or more hp
	[HideInInspector]
	public Soldier lastDecapFrom;
	[HideInInspector]
	public hitType lastHitType;
	[HideInInspector]
	public Vector3 lastHitPush; //force of last hit
	[HideInInspector]
	public bool deadState = false;

	/// <summary>
	/// Head loss is queued here by RequestLoseHead and applied in the next Update while alive;
	/// pushes from several requests before then add up, and the last requester is credited.
	/// </summary>
	bool mustLoseHead = false;
	Vector3 loseHeadPush = Vector3.zero;
	Soldier loseHeadFrom;

	[HideInInspector]
	public bool hasHelm = true;
	[HideInInspector]
	public bool hasHead = true;

	/// <summary>
	/// Starting helmHealth captured in Awake, restored during invincibility and on every
	/// death-state change.
	/// </summary>
	float helmMax;

	public bool godMode;

	/// <summary>
	/// delayedPickup and delayedPickupTime are parallel lists: entry i expires once Time.time
	/// passes delayedPickupTime[i], so both must always be added to and removed from together.
	/// </summary>
	[HideInInspector]
	public List<Pickup> delayedPickup = new List<Pickup>();
	[HideInInspector]
	public List<float> delayedPickupTime = new List<float>();

	public const float headHeight = 1.6f;
	public const float headBlockDuration = 0.7f;
	public const float headRegainDist = 5;
	public const float headlessDamage = .2f;
	public enum hitType : byte { NULL=0, BULLET, EXPLOSION, JETPACK, FALL, BLEED, SUICIDE }
	Transform headBase;
	[HideInInspector]
	public ParticleSystem headBlood;
	ParticleSystem.EmissionModule headBloodEm;
	[HideInInspector]
	public float headBlockTimer = 0;

	/// <summary>
	/// Countdown to the next ghost sample; reset to ghostSampleInterval each time a sample is
	/// taken.
	/// </summary>
	float tillNextGhost;
	public const float ghostSampleInterval = 0.1f;
	public const int ghostMaxSamples = 32;
	[HideInInspector]
	public List<Vector3> ghost = new List<Vector3>();

	public static List<Soldier> list = new List<Soldier> ();
	public static int botCount = 0;
	static float sqr(float x){return x*x;}

	public static int localPlayerNum = 1;

	public static float pushMultiplier = 50;

	void Awake()
	{
		body = transform.Find("body");
		bodyCol = body.GetComponent<CapsuleCollider>();
		anim = body.GetComponent<SoldierAnim>();
		death = body.GetComponent<SoldierDeath>();

		con = GetComponent<Controller> ();

		gunholder = con.gunHolderTr.GetComponent<GunHolder> ();

		Transform laserparent = body.Find("shoulders").Find("laserParent");
		if (laserparent)
		{
			laser = laserparent.gameObject;
		}

		// Only players keep the laser; laserline is looked up only when the laser object survives,
		// so it stays unset on bots.
		if (laser && !isPlayer)
		{
			Destroy(laser);
			laser = null;
		}

		if (laser)
		{
			laserline = laserparent.GetChild(0).GetComponent<Laserline2>();
		}

		head = body.Find("head").GetComponent<SoldierHead>();
		head.owner=this;
		headBase = body.Find("headblood");
		headBlood = headBase.GetComponent<ParticleSystem>();
		headBloodEm = headBlood.emission;
		helmMax = helmHealth;

		mysc = GetComponent<SoldierCamera> ();
		myml = GetComponent<MouseLook> ();
		au = GetComponent<AudioSource> ();

		// With one local player, that player becomes mainPlayer; players shed AI components, bots
		// shed the camera.
		if (isPlayer)
		{
			if (localPlayerNum <= 1)
			{
				mainPlayer = this;
			}

			AIController ai = GetComponent<AIController>();
			if (ai)
			{
				Destroy(ai);
			}

			AIAimer aimer = GetComponent<AIAimer>();
			if (aimer)
			{
				Destroy(aimer);
			}
		}
		else
		{
			if (mysc)
			{
				Destroy(mysc);
			}
		}

	}

	void Start()
	{
		death.randomSpawnpoint();

		list.Add(this);

		// Bots get a running two-digit number, so the third unnamed bot is "Soldier03"; with two
		// or more local players, playerInd 1 becomes "Player 2".
		if (username.Equals(string.Empty))
		{
			if (!isPlayer)
			{
				botCount += 1;
				username = "Soldier" + botCount.ToString("D2");
			}
			else
			{
				if (localPlayerNum < 2)
				{
					username = "Player";
				}
				else
				{
					username = "Player " + (playerInd + 1).ToString();
				}
			}
		}
	}

	void OnDestroy()
	{
		list.Remove(this);
		// Clamped so the shared counter never goes below zero.
		if (!isPlayer) botCount -= 1;
		if (botCount < 0) botCount = 0;

		if (mainPlayer && mainPlayer.Equals(this))
		{
			mainPlayer = null;
		}
	}


	void Update()
	{
		CheckLaser();

		// Removing an entry shifts later indices, so the scan restarts from the front after each
		// removal and ends only after a full pass removes nothing.
		bool repeat = false;
		while (!repeat)
		{
			repeat = true;
			for (int i = 0; i<delayedPickup.Count; i++)
			{
				if (Time.time > delayedPickupTime[i])
				{
					delayedPickup.RemoveAt(i);
					delayedPickupTime.RemoveAt(i);
					repeat = false;
					break;
				}
			}
		}

		if (!deadState && mustLoseHead)
		{
			// The push gets an upward part equal to its own length, so a queued push of (3,0,4) is
			// applied as (3,5,4).
			death.LoseHead(0, loseHeadPush + Vector3.up * loseHeadPush.magnitude, loseHeadFrom);
			mustLoseHead = false;
			loseHeadPush = Vector3.zero;
		}

		if (death.invincible>0)
		{
			health = 1;
			helmHealth = helmMax;
		}

		if (hasHelm && helmHealth <= 0)
		{
			death.LoseHelmet(death.centralExplosion, Vector3.zero);
		}
		if (health < 0)
		{  
			if (!godMode)
			{
				//we died
				if (lastHitType != hitType.EXPLOSION && lastHitType != hitType.JETPACK)
				{
					lastHitPush = Vector3.zero;
				}
				death.FallApart(death.centralExplosion, lastHitPush * pushMultiplier);
			}
			else
			{
				health = 1;
			}
		}

		headBloodEm.enabled = !deadState && !hasHead;

		if (!deadState && !hasHead)
		{
			// Headless soldiers lose 0.2 health per second, so from full health they reach zero in
			// five seconds, and that death is credited to lastDecapFrom as BLEED.
			health -= headlessDamage * Time.deltaTime;

			if (health <= 0)
			{
				lastHitFrom = lastDecapFrom;
				lastHitType = hitType.BLEED;
			}

			if (headBlockTimer > 0)
			{
				headBlockTimer -= Time.deltaTime;
			}
			else
			{
				// The first loose head within 5 units (compared squared) is taken. A head owned by
				// someone else is first moved onto this soldier's head, with its velocity copied
				// across, before RegainHead runs.
				foreach (SoldierHead h in SoldierHead.list)
				{
					if (!h.inPlace)
					{
						if ((h.transform.position - transform.position).sqrMagnitude < sqr(headRegainDist)) 
						{
							if (h.owner != this)
							{
								h.transform.position = head.transform.position;
								Rigidbody r1 = head.transform.GetComponent<Rigidbody>();
								Rigidbody r2 = h.transform.GetComponent<Rigidbody>();
								if (r2)
								{
									r2.velocity = r1.velocity;
								}
							}
							death.RegainHead(true);
							if (isPlayer)
							{
								AudioSource au = mysc.cam.GetComponent<AudioSource>();
								au.clip = Globals.me.headpopSound;
								au.Play();
							}
							break;
						}
					}
				}
			}
		}

		if (!deadState)
		{
			tillNextGhost -= Time.deltaTime;
			if (tillNextGhost < 0)
			{
				tillNextGhost = ghostSampleInterval;
				ghost.Insert(0, transform.position);
				if (ghost.Count > ghostMaxSamples)
				{
					ghost.RemoveAt(ghost.Count-1);
				}
			}
		}
	}

	public Vector3 getGhostPos(float delay) //position of this soldier delayed by delay seconds
	{
		if (deadState || ghost.Count==0)
		{
			return transform.position;
		}
		// Fractional index into the trail: delay 0.12 with tillNextGhost 0.03 gives 1.5, halfway
		// between ghost[1] and ghost[2]. Clamping to the last index makes f zero there, so
		// ghost[i+1] is only read when it exists.
		float fid = Mathf.Min((delay + tillNextGhost) / ghostSampleInterval, ghost.Count - 1); //fractional index
		int i = Mathf.FloorToInt(fid);
		Vector3 v0 = ghost[i];
		float f = fid-i;
		if (f>0)
		{
			return v0 + f*(ghost[i+1]-v0);
		}
		return v0;
	}
	public Vector3 getGhostPosCompensated(float delay) //for aiming after moving
	{
		if (deadState || ghost.Count==0)
		{
			return transform.position;
		}
		Vector3 v0 = getGhostPos(delay);
		// Extrapolates past the delayed position by the motion seen between twice the delay and
		// the delay.
		return v0 + (v0 - getGhostPos(delay*2));
	}


	public void CheckLaser() //laser only needs to show when aiming, and 2D mode
	{
		if (laser)
		{
			// The laser shows only in 2D mode, for a living player who is not mid weapon switch;
			// Refresh runs only when it turns on.
			bool laseractive = Globals.is2D && isPlayer && !deadState && gunholder.switchPhase<=0;
			if (laser.activeSelf != laseractive)
			{
				laser.SetActive(laseractive);
				if (laseractive)
				{
					laserline.Refresh();
				}
			}
		}
	}

	public void RequestLoseHead(Vector3 push, Soldier from)
	{
		mustLoseHead = true;
		loseHeadPush += push;
		loseHeadFrom = from;
	}

	public void setDeathState(bool dead, bool noScoreChange=false)
	{
		// Repeated calls with the same state do nothing, so nothing below runs twice.
		if (deadState==dead)
		{
			return;
		}

		deadState = dead;

		Controller cnt = transform.GetComponent<Controller>();
		if (cnt)
		{
			cnt.ResetInput();
		}

		health = 1;
		hasHead = !dead;
		if (hasHead)
		{
			head.inPlace = true;
			headBlockTimer = 0;
		}
		mustLoseHead = false;
		loseHeadPush = Vector3.zero;
		hasHelm = !dead;
		helmHealth = helmMax;
		bodyCol.enabled = !dead;

		con.m_Jump = false;
		con.m_Crouch = false;
		con.m_Jetpack = false;
		con.m_Input = Vector2.zero;

		// Only mainPlayer's pending pickups are recharged at once for its playerInd; every other
		// soldier's list is simply cleared.
		if (mainPlayer==this)
		{
			foreach (Pickup p in delayedPickup)
			{
				if (p)
				{
					p.RechargeNow(playerInd);
				}
			}
		}

		delayedPickup.Clear();
		delayedPickupTime.Clear();

		if (!dead)
		{
			lastHitFrom = null;
		}
		else
		{
			// Scoring cases. No recorded hitter: only a message. Self-kill: a point is lost if
			// any. Teammate kill: the killer loses a point if they have one. Otherwise the killer
			// gains a point and their team's score. Team 1 maps to teamScore[0].
			if (!noScoreChange && !Clock.timeUp)
			{
				++deaths;

				if (!lastHitFrom)
				{
					Debug.Log(username + " died unexpectedly."); //fell off, out of ammo, blew up, decap.
					if (isPlayer)
					{
						Notifier.Notify("You died unexpectedly.",playerInd);
					}
				}
				else if (lastHitFrom.Equals(this))
				{
					if (score > 0)
					{
						--score;

						if (team!=0)
						{
							Globals.teamScore[team-1]-=1;
						}
					}
				}
				else if (lastHitFrom.team!=0 && lastHitFrom.team==team)
				{
					if (lastHitFrom.isPlayer)
					{
						Notifier.Notify("You fragged teammate " + username, lastHitFrom.playerInd);
					}
					else if (isPlayer)
					{
						Notifier.Notify("You were fragged by " + lastHitFrom.username, playerInd);
					}
					if (lastHitFrom.score > 0)
					{
						--lastHitFrom.score;
						Globals.teamScore[team-1]-=1;
					}
				}
				else
				{
					if (lastHitFrom.isPlayer)
					{
						Notifier.Notify("You fragged " + username, lastHitFrom.playerInd);
					}
					else if (isPlayer)
					{
						Notifier.Notify("You were fragged by " + lastHitFrom.username, playerInd);
					}
					++lastHitFrom.score;

					if (lastHitFrom.team!=0)
					{
						Globals.teamScore[lastHitFrom.team-1]+=1;
					}
				}
			}

			// On death the AI is flagged to reset, the trail is dropped so getGhostPos falls back
			// to the live position, and invincibility and the shield end.
			AIController ainav = transform.GetComponent<AIController>();
			if (ainav)
			{
				ainav.mustReset=true;
			}
			ghost.Clear();
			death.invincible = 0;
			death.shield.SetActive(false);
		}
	}

	public void EquipJetpack()
	{
		// An existing jetpack is only refueled; otherwise the default one is spawned on the body
		// and linked back to this soldier.
		if (con.jetpack)
		{
			con.jetpack.fuel = Jetpack.fuelMax;
		}
		else
		{
			GameObject jetpack = Instantiate(Globals.me.defaultJetpack);
			jetpack.transform.parent = body;
			jetpack.transform.localPosition = Globals.me.jetpackLocalPos;
			con.jetpack = jetpack.GetComponent<Jetpack>();
			con.jetpack.soldier = this;
		}
	}

	public bool isHeadshot(float localY)
	{
		// localY is in the body collider's local space: with center.y 0 and height 6 the top is 3,
		// so localY 2 is 1 below it, under headHeight 1.6, and counts as a headshot.
		float topy = bodyCol.center.y + bodyCol.height *0.5f;
		return (topy-localY) < headHeight;
	}
	public float distanceFromTop(float localY)
	{
		float topy = bodyCol.center.y + bodyCol.height*0.5f;
		return (topy-localY);
	}
}
