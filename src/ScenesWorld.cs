/*
 * Scene building, part of Scenes.cs: the game world's core: Globals with its prefabs (guns, sound sources, bullet
 * hole, trail and shell, particles), the sun and Batcher.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	// A see-through look for guns lying as used pickups (Gun.transparentMat).
	static readonly Material worldTransparentMat = new Material(Shader.Find("Transparent/Diffuse")) { name = "Transparent", color = new Color(1, 1, 1, 0.3f) };

	static void BuildWorld() {
		GameObject sun = Obj("Sun", null, typeof(Light));
		sun.transform.rotation = Quaternion.Euler(50, -30, 0);
		sun.GetComponent<Light>().shadows = LightShadows.Soft;	// as Options.shadows starts
		Obj("Batcher", null, typeof(Batcher));

		// The main camera also plays the player's health pickup sound (Pickup.Action) and shows pickups
		// per player (CustomCuller, pid 0).
		mainCamera.gameObject.AddComponent<AudioSource>();
		mainCamera.gameObject.AddComponent<CustomCuller>();

		// The scope overlay, shown while zoomed (SoldierCamera).
		GameObject scope = UI("Scope", canvas, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, typeof(Image));
		scope.GetComponent<Image>().sprite = blankSprite;
		Panel("Reticle", scope.transform, 0, 0, 64, 64);
		scope.SetActive(false);

		GameObject go = Obj("Globals", null);
		globals = go.AddComponent<Globals>();
		Transform gt = go.transform;
		globals.sun = sun.GetComponent<Light>();
		globals.mainCamTr = mainCamera.transform;
		globals.scopeParent = scope;

		globals.reloadSound = Clip("reload", 0.8f);
		globals.pickupSound = Clip("pickup");
		globals.explodeSound = Clip("explode", 2f);
		globals.dieSound = new[] { Clip("die1", 1f), Clip("die2", 1f), Clip("die3", 1f) };
		globals.headpopSound = Clip("headpop");
		globals.healthSound = Clip("health");

		// Leg targets of the feet (left, right) in the body's space; see SoldierAnim's walk cycle centres.
		globals.pose_stand = new[] { new Vector3(-0.8f, -3.6f, 0), new Vector3(0.8f, -3.6f, 0) };
		globals.pose_crouch = new[] { new Vector3(-0.8f, -2.16f, 0.46f), new Vector3(0.8f, -2.16f, 0.46f) };
		globals.pose_jump = new[] { new Vector3(-0.8f, -2.6f, 0.8f), new Vector3(0.8f, -3.3f, -0.5f) };
		globals.pose_fall = new[] { new Vector3(-0.8f, -3.4f, 0.4f), new Vector3(0.8f, -3.4f, -0.4f) };
		globals.jetpackLocalPos = new Vector3(0, 1f, -1f);

		// Sound sources: with filters (Options.filters) and plain. Their SoundControl is off, as a gun
		// keeps its sources; Globals.Explosion turns it on to delete a one-shot source after playing.
		globals.optionSoundSource = new[] { WorldSoundSource("SoundSource Filtered"), WorldSoundSource("SoundSource") };
		globals.defaultSoundSource = globals.optionSoundSource[0];

		GameObject hole = Model("BulletHole", prefabs, typeof(BulletHole));
		hole.transform.localScale = new Vector3(0.5f, 0.5f, 0.02f);
		globals.holePrefab = hole;
		globals.trailPrefab = Prefab("BulletTrail", typeof(LineRenderer), typeof(BulletTrail));
		GameObject shell = Model("BulletShell", prefabs, typeof(Rigidbody), typeof(BulletShell));
		shell.transform.localScale = new Vector3(0.1f, 0.1f, 0.25f);
		globals.shellPrefab = shell;

		globals.bulletDust = Particles("BulletDust", gt, "Debris");
		globals.explosion = Particles("Explosion", gt, "Smoke");
		globals.blood = Particles("Blood", gt);
		globals.spark = Particles("Spark", gt);

		// The guns: the pistol is the default (infinite clips, first in the inventory, never dropped).
		Gun pistol = WorldGun("Pistol", "Pistol", new Vector3(0.3f, 0.6f, 1.2f), new Color(0.6f, 0.6f, 0.6f), 0, 12, -1, 0.15f, 0.2f);
		pistol.semiAuto = true;
		pistol.holdPos = new Vector3(0, -0.2f, 2.2f);	// held out with both hands
		pistol.handPrimary = new Vector3(0.1f, -0.4f, 1.9f);
		pistol.handSecondary = new Vector3(-0.1f, -0.45f, 1.9f);
		pistol.kickbackAmount = 0.3f;
		WorldAccuracy(pistol, 0.01f, 0.1f, 0.03f, 0.1f);

		Gun rifle = WorldGun("Assault Rifle", "Assault Rifle", new Vector3(0.4f, 0.7f, 4f), new Color(0.3f, 0.6f, 0.3f), 1, 30, 3, 0.1f, 0.15f);
		WorldAccuracy(rifle, 0.02f, 0.15f, 0.02f, 0.2f);

		Gun shotgun = WorldGun("Shotgun", "Shotgun", new Vector3(0.4f, 0.6f, 4f), new Color(0.7f, 0.5f, 0.2f), 2, 6, 3, 0.8f, 0.12f);
		shotgun.pelletCount = 8;
		shotgun.range = 150;
		shotgun.smokeCount = 10;
		shotgun.kickbackAmount = 0.8f;
		WorldAccuracy(shotgun, 0.08f, 0.15f, 0.04f, 0.1f);

		Gun sniper = WorldGun("Sniper Rifle", "Sniper Rifle", new Vector3(0.35f, 0.6f, 5f), new Color(0.3f, 0.4f, 0.7f), 3, 5, 3, 1.2f, 0.9f);
		sniper.semiAuto = true;
		sniper.headshotMultiplier = 2;
		sniper.kickbackAmount = 0.8f;
		WorldAccuracy(sniper, 0.002f, 0.1f, 0.08f, 0.1f);
		sniper.gameObject.AddComponent<GunScope>();

		Gun launcher = WorldGun("Rocket Launcher", "Rocket Launcher", new Vector3(0.8f, 0.8f, 5f), new Color(0.7f, 0.3f, 0.3f), 4, 1, 4, 1f, 0);
		launcher.pelletCount = 0;	// no bullets: the rocket does the damage
		launcher.shellPrefab = null;
		launcher.smokeCount = 20;
		launcher.kickbackAmount = 1f;
		launcher.isRocketLauncher = true;
		WorldAccuracy(launcher, 0.01f, 0.1f, 0.05f, 0.1f);
		GunRocketLauncher rl = launcher.gameObject.AddComponent<GunRocketLauncher>();
		rl.damage = 1.5f;
		rl.range = 15f;
		rl.smokePrtEmit = 15;
		rl.smokePrt = Particles("Backblast", launcher.transform).GetComponent<ParticleSystem>();
		rl.smokePrt.transform.localPosition = new Vector3(0, 0, -0.5f);	// the back end
		GameObject rocket = Model("rocket", launcher.transform, typeof(Rocket));
		rocket.transform.localPosition = new Vector3(0, 0, 0.4f);
		rocket.transform.localScale = new Vector3(0.6f, 0.6f, 0.3f);
		rl.rocket = rocket;
		Rocket r = rocket.GetComponent<Rocket>();
		r.speed = 80;
		r.radius = 0.3f;
		r.smoke = Particles("smoke", rocket.transform).GetComponent<ParticleSystem>();
		r.smoke.transform.localPosition = new Vector3(0, 0, -0.5f);
		ParticleSystem.EmissionModule em = r.smoke.emission;
		em.enabled = false;	// a rocket smokes only when flying (Rocket.Start)

		gunPrefabs = new[] { pistol.gameObject, rifle.gameObject, shotgun.gameObject, sniper.gameObject, launcher.gameObject };
		globals.defaultGun = pistol.gameObject;
	}

	static GameObject WorldSoundSource(string name) {
		GameObject go = Prefab(name, typeof(AudioSource), typeof(SoundControl));
		AudioSource au = go.GetComponent<AudioSource>();
		au.spatialBlend = 1;
		au.maxDistance = 50;
		go.GetComponent<SoundControl>().enabled = false;
		return go;
	}

	// A gun prefab of the given size, with muzzle flash and smoke, a sound, the shared shell and a
	// collider that is on only when the gun is thrown away.
	static Gun WorldGun(string name, string title, Vector3 size, Color iconColor, float sort, int ammoMax, int clips, float interval, float damage) {
		GameObject go = Model(name, prefabs, typeof(BoxCollider), typeof(Gun));
		go.transform.localScale = size;
		go.GetComponent<BoxCollider>().enabled = false;
		Gun g = go.GetComponent<Gun>();
		g.title = title;
		g.icon = blankSprite;
		g.iconColor = iconColor;
		g.panelSort = sort;
		g.ammoMax = ammoMax;
		g.clips = clips;
		g.canReload = true;
		g.minInterval = interval;
		g.damage = damage;
		// in the gun holder's (shoulders') space, right-handed; arms hang from x = -1.4 and 1.4
		g.holdPos = new Vector3(0, -0.3f, 1.5f);
		g.handPrimary = new Vector3(0.3f, -0.4f, 0.8f);
		g.handSecondary = new Vector3(0, -0.35f, 2.4f);
		g.shellPos = new Vector3(0.8f, 0.3f, 0);	// in the gun's own (scaled) space
		g.shellForce = new Vector3(8f, 5f, 0);
		g.shellPrefab = globals.shellPrefab;
		g.transparentMat = worldTransparentMat;
		g.sound = Clip(name.ToLower() + " shot", 0.4f);
		g.muzzleFlash = Particles("muzzle", go.transform).GetComponent<ParticleSystem>();
		g.muzzleFlash.transform.localPosition = new Vector3(0, 0.1f, 0.55f);
		g.muzzleSmoke = Particles("muzzle smoke", go.transform).GetComponent<ParticleSystem>();
		g.muzzleSmoke.transform.localPosition = new Vector3(0, 0.1f, 0.55f);
		return g;
	}

	static void WorldAccuracy(Gun g, float min, float max, float add, float dec) {
		g.inaccuracyMin = min; g.inaccuracyMax = max; g.inaccuracyAdd = add; g.inaccuracyDec = dec;
	}
}
