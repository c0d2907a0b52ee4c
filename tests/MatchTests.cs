using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// A 3D match started from the title menu on a copy of the title map ("arena.ssm"),
// played with the host's commands; and the rules they rest on.
public class MatchTests {
	// The title menu's 3D setup: the map, then `setup` (more menu commands), Start; clicks to spawn
	// once the first respawn delay is over.
	static Session Match(int bots = 0, string setup = "", string map = "arena.ssm") {
		Session s = Session.Start();
		File.Copy(Path.Combine(s.folder, "maps", "title.title"), Path.Combine(s.folder, "maps", "arena.ssm"));
		s.Run("wait 2\nbutton Canvas/MainMenu/Play3D\nwait 0.2\nbutton Canvas/MainMenu/Setup3D/Maps/" + map + "\ntype Canvas/MainMenu/Setup3D/Bots " + bots
			+ "\n" + setup + "\nbutton Canvas/MainMenu/Setup3D/Start\nwait 4.5\nclick 0\nwait 0.2");
		Assert.Equal(1, Globals.mode);
		return s;
	}

	// Puts a soldier at a point of the map, facing the yaw (degrees).
	static void Place(Soldier so, float x, float y, float z, float yaw = 0) {
		so.transform.position = new Vector3(x, y, z);
		so.transform.eulerAngles = new Vector3(0, yaw, 0);
		if (so.mysc) so.mysc.camtr.eulerAngles = new Vector3(0, yaw, 0);	// the player's body turns with its camera
	}

	static Soldier Bot(int i = 0) { return Soldier.list.Where(so => !so.isPlayer).ElementAt(i); }

	// Stands a bot still (no AI) at a point of the map.
	static Soldier StillBot(int i, float x, float z, float yaw = 180) {
		Soldier b = Bot(i);
		b.GetComponent<AIController>().enabled = false;
		b.GetComponent<AIAimer>().enabled = false;
		b.con.ResetInput();
		Place(b, x, 0.1f, z, yaw);
		return b;
	}

	// The player fires one shot: a click held for a few frames (the trigger is read in Update and
	// pulled in the next fixed step, and some frames have none).
	static string Shoot(Session s) { return s.Run("down 0\nwait 0.05\nup 0\nwait 0.2\nshow"); }

	[Fact]
	public void PlayingASoldier() {
		Session s = Match();
		Soldier p = Soldier.mainPlayer;
		Assert.False(p.deadState);
		Place(p, -12, 0.1f, 0, 90);
		s.Run("wait 2.2");	// the spawn shield holds fire
		Assert.Contains("Canvas/Match/HUD/guns/GunPanel(Clone)/ammo: 11", Shoot(s));
		Assert.Contains("ammo: 12", s.Run("key r\nwait 2\nshow"));
		s.Run("hold w\nwait 1.5\nrelease w");	// a wall of the middle block stops the walk
		Assert.InRange(p.transform.position.x, -2f, 0f);
		Assert.InRange(p.transform.position.y, 0f, 0.3f);
		s.Run("key space\nwait 0.2");
		Assert.True(p.transform.position.y > 2);
		s.Run("wait 2");
		Assert.InRange(p.transform.position.y, 0f, 0.3f);
		s.Run("axis \"Mouse X\" 45\nwait 0.017\naxis \"Mouse X\" 0\nwait 0.1");	// mouse turns the soldier
		Assert.InRange(p.transform.eulerAngles.y, 160f, 200f);
		Place(p, 5, 8.1f, 0, 90);	// crouching on the middle block: no walking off its edge
		s.Run("wait 0.2\nhold \"left ctrl\"\nwait 0.3\nhold w\nwait 1.5\nrelease w\nrelease \"left ctrl\"");
		Assert.InRange(p.transform.position.x, 6f, 9.5f);
		Assert.True(p.transform.position.y > 7);
		Place(p, 28, 0.1f, 2);	// the assault rifle pickup: a second gun, switched to
		s.Run("wait 0.2");
		Assert.Equal("Assault Rifle", p.gunholder.gun.title);
		s.Run("key -\nwait 0.6");
		Assert.Equal("Pistol", p.gunholder.gun.title);
		s.Run("key =\nwait 0.6");	// back to the rifle
		Gun rifle = p.gunholder.gun;
		s.Run("key g\nwait 0.6");	// drop it: it flies off into the world
		Assert.True(rifle && rifle.gameObject.activeInHierarchy && rifle.transform.parent == null);
		Assert.Equal("Pistol", p.gunholder.gun.title);
		Assert.Single(p.gunholder.inventory);
		s.Run("click 1\nwait 0.5");	// View Mode zooms in
		Assert.Equal(SoldierCamera.zoomLevels[1], p.mysc.zoomTrue);
		Place(p, -28, 0.1f, 2);	// the jetpack lifts
		s.Run("wait 0.2");
		Assert.NotNull(p.con.jetpack);
		s.Run("key space\nwait 0.1\nhold space\nwait 1.5");	// jump, then hold Jump in the air
		Assert.True(p.transform.position.y > 8);
		Assert.True(p.con.jetpack.fuel < Jetpack.fuelMax);
		s.Run("release space\nwait 2\nkey k\nwait 2.5");	// suicide: a countdown to respawn
		Assert.True(p.deadState);
		Assert.Contains("Canvas/Match/Respawn: 2", s.Show());
	}

	[Fact]
	public void CombatHitsHelmHeadDeathAndRespawn() {
		Session s = Match(1);
		Soldier p = Soldier.mainPlayer;
		p.godMode = true;
		Place(p, -12, 0.1f, 0, 90);
		s.Run("wait 2.2");
		Soldier b = StillBot(0, 12, p.mysc.camtr.position.z);	// aimed at, behind the middle block
		Shoot(s);
		Assert.Equal(1f, b.health);
		Place(p, -12, 0.1f, -20, 0);
		s.Run("wait 0.1");
		Place(b, p.mysc.camtr.position.x, 0.1f, -5, 180);
		Shoot(s);
		Assert.InRange(b.health, 0.7f, 0.9f);	// a body shot
		Assert.Equal(p, b.lastHitFrom);
		s.Run("axis \"Mouse Y\" 2.5\nwait 0.017\naxis \"Mouse Y\" 0\nwait 0.1");	// up at the head
		Shoot(s);
		Assert.True(b.hasHelm && b.helmHealth < 0.1f);
		Shoot(s);
		Assert.False(b.hasHelm);
		Shoot(s);
		Assert.False(b.hasHead);	// headless: bleeds, then takes its head lying near
		float h = b.health;
		s.Run("wait 0.8");
		Vector3 hp = b.anim.headtr.position;	// the loose head: the bot goes there
		Place(b, hp.x, hp.y, hp.z);
		s.Run("wait 0.1");
		Assert.True(b.hasHead);
		Assert.True(b.health < h);
		s.Run("axis \"Mouse Y\" -2.5\nwait 0.017\naxis \"Mouse Y\" 0\nwait 0.1");
		Place(b, p.mysc.camtr.position.x, 0.1f, -5, 180);
		for (int i = 0; i < 10 && !b.deadState; i++) Shoot(s);
		Assert.True(b.deadState);
		Assert.True(b.death.fallenApart);
		s.Run("wait " + (SoldierDeath.respawnDelay + 0.1f));
		Assert.False(b.deadState);	// back at a spawn point, shielded
		Assert.True(b.death.shield.activeSelf);
		Assert.Contains(SpawnPoint.list, sp => (new Vector2(sp.transform.position.x, sp.transform.position.z) - new Vector2(b.transform.position.x, b.transform.position.z)).magnitude < 1.5f);
		Place(p, 0, 0.1f, 28, 180);	// the rocket launcher: its explosion hurts
		s.Run("wait 2.2");
		Assert.Equal("Rocket Launcher", p.gunholder.gun.title);
		Place(b, p.mysc.camtr.position.x, 0.1f, 13, 0);
		Shoot(s);
		s.Run("wait 0.3");
		Assert.True(b.deadState);
		Assert.Equal(Soldier.hitType.EXPLOSION, b.lastHitType);
		Assert.Equal(2, p.score);
	}

	[Fact]
	public void PickupsHealJetpackAndGun() {
		Session s = Match();
		Soldier p = Soldier.mainPlayer;
		s.Run("wait 2.2");
		p.health = 0.3f;
		Place(p, 5, 8.1f, 6);	// health, on the middle block
		s.Run("wait 0.2");
		Assert.Equal(1f, p.health);
		Place(p, -28, 0.1f, 2);	// jetpack: fuel and flight
		s.Run("wait 0.2\nkey space\nwait 0.1\nhold space\nwait 1\nrelease space");
		Assert.True(p.transform.position.y > 6);
		Assert.True(GameObject.Find("Canvas/Match/HUD/jetbar").activeSelf);
		Place(p, 0, 0.1f, -28);	// a gun: its panel with its ammo
		string shown = s.Run("wait 0.7\nshow");
		Assert.Equal("Shotgun", p.gunholder.gun.title);
		Assert.Contains("GunPanel(Clone)/ammo: 6", shown);
		Assert.Contains("GunPanel(Clone)/clips: x3", shown);
	}

	[Fact]
	public void BotsShootPickUpAndRoam() {
		Session s = Match(3, "slide Canvas/MainMenu/Setup3D/Difficulty 4");
		Soldier.mainPlayer.godMode = true;
		Assert.Equal(4, AIAimer.difficulty);
		Assert.True(AIOutliner.waypoint.Count > 0);
		s.Run("wait 2");
		Vector3[] at = Soldier.list.Select(so => so.transform.position).ToArray();
		bool shot = false, picked = false;
		for (int i = 0; i < 60 && !(shot && picked); i++) {
			s.Run("wait 1");
			shot |= Soldier.list.Any(so => so.lastHitFrom && !so.lastHitFrom.isPlayer && so.lastHitFrom != so);
			picked |= Soldier.list.Any(so => !so.isPlayer && (so.gunholder.inventory.Count > 1 || so.delayedPickup.Count > 0));
		}
		Assert.True(shot);
		Assert.True(picked);
		Assert.Contains(Soldier.list, so => !so.isPlayer && (so.transform.position - at[Soldier.list.IndexOf(so)]).magnitude > 10);
	}

	// A wounded bot plans its way over a health pickup (on the shipped map, whose paths join up).
	[Fact]
	public void WoundedBotGoesForHealth() {
		Session s = Match(1, "", "outpost.ssm");
		Soldier b = Bot();
		b.GetComponent<AIAimer>().enabled = false;
		s.Run("wait 2.2");
		b.health = 0.2f;
		b.GetComponent<AIController>().mustReset = true;	// it plans anew from here
		s.Run("wait 6");
		Assert.Equal(1f, b.health);
	}

	[Fact]
	public void ScoreClockAndHud() {
		Session s = Match(2, "type Canvas/MainMenu/Setup3D/Time 1");
		Soldier p = Soldier.mainPlayer;
		p.godMode = true;
		Assert.Contains("Canvas/Match/Clock/time: 00:5", s.Show());
		Vector3[] corners = new Vector3[4];
		((RectTransform)PlayerUI.me.panels[0].transform).GetWorldCorners(corners);
		Assert.All(corners, c => Assert.True(c.x >= 0 && c.x <= Screen.width && c.y >= 0 && c.y <= Screen.height, "the gun panel is on screen"));
		s.Run("wait 2.2");
		Place(p, -12, 0.1f, -20, 0);
		s.Run("wait 0.1");
		Soldier b = StillBot(0, p.mysc.camtr.position.x, -5);
		string shown = "";
		for (int i = 0; i < 10 && !b.deadState; i++) shown = Shoot(s);
		Assert.Contains("Canvas/Match/Notifier/text: You fragged " + b.username, shown);
		Assert.Contains("Canvas/Match/Score/score: 1", s.Run("wait 0.5\nshow"));
		Assert.Contains("Canvas/Match/Score/rank: 1st / 3", s.Show());
		shown = s.Run("hold tab\nwait 0.2\nshow\nrelease tab");
		Assert.Contains("list/PlayerEntry(Clone)/score: <b>1</b>", shown);
		Assert.Contains("list/PlayerEntry(Clone)/name: " + b.username, shown);
		s.Run("wait 60");
		shown = s.Show();
		Assert.Contains("Canvas/Match/Finish/title: Time's up!", shown);
		Assert.Contains("Canvas/Match/Finish/result: #1: <color=#108E00C6>" + p.username + "</color>", shown);
		Assert.Contains("Canvas/Match/Clock/time: 00:00", shown);
		Assert.DoesNotContain("ammo: 12", shown);
		string ammo = shown.Split('\n').First(l => l.Contains("ammo:"));
		Assert.Contains(ammo, Shoot(s));	// no more shooting
	}

	// Rules

	// A death scores by who hit last: another team +1 (and its team), teammate -1, self -1, nobody 0;
	// no score goes below zero.
	[Fact]
	public void DeathScoring() {
		Session s = Match(2, "button Canvas/MainMenu/Setup3D/Teams");
		Soldier p = Soldier.mainPlayer, foe = Soldier.list.First(so => so.team == 2), mate = Soldier.list.First(so => !so.isPlayer && so.team == 1);
		s.Run("wait 2.2");
		System.Action<Soldier, Soldier> kill = (who, by) => { who.death.RespawnNow(); who.death.invincible = 0; who.lastHitFrom = by; who.health = -1; s.Run("wait 0.05"); };
		kill(foe, p);
		Assert.Equal(1, p.score);
		Assert.Equal(new[] { 1, 0 }, Globals.teamScore);
		Assert.Contains("You fragged " + foe.username, s.Show());
		kill(mate, p);
		Assert.Equal(0, p.score);
		Assert.Equal(new[] { 0, 0 }, Globals.teamScore);
		Assert.Contains("You fragged teammate " + mate.username, s.Show());
		kill(mate, p);
		Assert.Equal(0, p.score);
		kill(foe, p);
		kill(p, p);	// suicide
		Assert.Equal(0, p.score);
		Assert.Equal(new[] { 0, 0 }, Globals.teamScore);
		kill(p, foe);
		Assert.Equal(1, foe.score);
		Assert.Equal(new[] { 0, 1 }, Globals.teamScore);
		Assert.Contains("You were fragged by " + foe.username, s.Show());
		kill(p, null);
		Assert.Equal(1, foe.score);
		Assert.Contains("You died unexpectedly.", s.Show());
		Assert.Equal(3, p.deaths);
	}

	// Explosion damage falls off linearly to zero at its range, the thrower included.
	[Fact]
	public void ExplosionFallOff() {
		Session s = Match(2);
		Soldier p = Soldier.mainPlayer, near = StillBot(0, -12, 2.5f), far = StillBot(1, -12, 10.5f);
		Place(p, -12, 0.1f, -5);
		s.Run("wait 2.5");
		Globals.Explosion(new Vector3(-12, 0.1f, 0), 1, 10, p, Soldier.hitType.EXPLOSION);
		Assert.Equal(0.25f, near.health, 3);
		Assert.Equal(1f, far.health);
		Assert.Equal(0.5f, p.health, 3);
		Assert.Equal(Soldier.hitType.EXPLOSION, near.lastHitType);
		Assert.Equal(0.75f, near.lastHitPush.z, 3);
	}

	// Time up lists the top three scores, equal scores in one placing, the player first among them.
	[Fact]
	public void WinnersGroupedByScore() {
		Session s = Match(6);
		int[] scores = { 10, 10, 7, 5, 5, 5, 2 };
		Soldier[] all = Soldier.list.ToArray();
		for (int i = 0; i < all.Length; i++) all[i].score = scores[i];
		Clock.playtime = 0;
		string shown = s.Run("wait 2\nshow");
		Assert.Contains("Finish/result: #1: <color=#108E00C6>Player</color>, " + all[1].username + " | #2: <size=30>" + all[2].username
			+ "</size> | #3: <size=30>" + all[3].username + " & 2 others</size>", shown);
	}

	// The FFA rank: 1st, 2nd, 3rd, 4th, 11th to 13th, 21st to 23rd.
	[Fact]
	public void RankEndings() {
		Session s = Match(22);
		Soldier.mainPlayer.godMode = true;
		Soldier[] bots = Soldier.list.Where(so => !so.isPlayer).ToArray();
		foreach (var (rank, text) in new[] { (1, "1st"), (2, "2nd"), (3, "3rd"), (4, "4th"), (11, "11th"), (12, "12th"), (13, "13th"), (21, "21st"), (22, "22nd"), (23, "23rd") }) {
			for (int i = 0; i < bots.Length; i++) bots[i].score = 1000 - 10 * i;
			Soldier.mainPlayer.score = 1005 - 10 * (rank - 1);
			Assert.Contains("Canvas/Match/Score/rank: " + text + " / 23", s.Run("wait 0.5\nshow"));
		}
	}

	// A gun already held takes the new one's clips and its magazine; infinite clips stay infinite.
	[Fact]
	public void EquipGunAlreadyHeld() {
		Session s = Match();
		GunHolder gh = Soldier.mainPlayer.gunholder;
		Place(Soldier.mainPlayer, 28, 0.1f, 2);
		s.Run("wait 0.2\nkey -\nwait 0.6");
		Gun rifle = gh.inventory.Select(g => g.GetComponent<Gun>()).First(g => g.title == "Assault Rifle");
		Assert.Equal(3, rifle.clips);
		gh.Equip(Pickup.list.First(pk => pk.action == 3 && pk.GetComponentInChildren<Gun>().title == "Assault Rifle").GetComponentInChildren<Gun>().gameObject);
		Assert.Equal(7, rifle.clips);
		Assert.Equal(rifle, gh.gun);	// switched to it
		gh.Equip(Globals.me.defaultGun);
		Assert.Equal(-1, gh.inventory[0].GetComponent<Gun>().clips);
		Assert.Equal(2, gh.inventory.Count);
		Assert.Equal(2, PlayerUI.me.panels.Count);
	}

	// A used pickup is not taken again by that soldier until its recharge time is over, or it dies.
	[Fact]
	public void PickupRecharge() {
		Session s = Match();
		Soldier p = Soldier.mainPlayer;
		Pickup health = Pickup.list.First(pk => pk.action == 1);
		s.Run("wait 2.2");
		p.godMode = true;
		p.health = 0.5f;
		Place(p, 5, 8.1f, 6);
		s.Run("wait 0.2");
		Assert.Equal(1f, p.health);
		p.health = 0.5f;
		s.Run("wait " + (health.rechargeTime - 1));
		Assert.Equal(0.5f, p.health, 1);
		s.Run("wait 1.2");
		Assert.Equal(1f, p.health);
		Assert.Contains(health, p.delayedPickup);
		s.Run("key k\nwait 0.1");
		Assert.Empty(p.delayedPickup);
	}

	// In 2D, the soldier aims where the mouse points.
	[Fact]
	public void MouseAimIn2D() {
		Session s = Session.Start();
		string m = "Canvas/MainMenu/Setup2D/";
		s.Run($"wait 3\nbutton Canvas/MainMenu/Play2D\nwait 0.5\nbutton {m}Maps/ledges.ssm2d\nbutton {m}Players1\ntype {m}Bots 0\nbutton {m}Start\nwait 6\nmouse 640 360\ndown 0\nwait 1\nup 0");
		Assert.False(Soldier.mainPlayer.deadState);
		foreach (var (x, y, aim) in new[] { (100, 360, Vector3.left), (1200, 360, Vector3.right), (640, 700, Vector3.up), (640, 20, Vector3.down) }) {
			s.Run($"mouse {x} {y}\nwait 0.5");
			Vector3 f = Soldier.mainPlayer.gunholder.transform.forward;
			Assert.True(Mathf.Abs(f.magnitude - 1) < 0.01f && Vector3.Dot(f, aim) > 0.9f);
		}
	}
}
