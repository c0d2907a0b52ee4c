/*
 * Scene building, part of Scenes.cs: the soldier prefab (Globals.defaultSoldier) with its head and jetpack, and the
 * player's soldier of the play scene.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	// Soldier sizes (world units): the controller is 4 wide and 8 tall (AIOutliner.manWidth/manHeight),
	// the body's origin at its centre; the body collider's top is 3.6 up, its head the top 1.6.
	static void BuildSoldier() {
		GameObject sol = Prefab("Soldier", typeof(CharacterController), typeof(AudioSource), typeof(Soldier), typeof(Controller),
			typeof(MouseLook), typeof(SoldierCamera), typeof(AIController), typeof(AIAimer));
		Transform root = sol.transform;
		var cc = sol.GetComponent<CharacterController>();
		cc.radius = 2; cc.height = 8; cc.stepOffset = 1;

		// body: the hit mask (layer 9, its parent holds the Soldier), animated and broken apart on death
		GameObject bodyGo = Obj("body", root, typeof(CapsuleCollider), typeof(AudioSource), typeof(SoldierAnim), typeof(SoldierDeath));
		bodyGo.layer = Globals.hitmaskLayer;
		Transform body = bodyGo.transform;
		var col = bodyGo.GetComponent<CapsuleCollider>();
		col.center = new Vector3(0, -0.2f, 0); col.height = 7.6f; col.radius = 1.6f;
		var anim = bodyGo.GetComponent<SoldierAnim>();

		anim.torsotr = Part("torso", body, new Vector3(0, -0.2f, 0), new Vector3(2.4f, 2.6f, 1.4f)).transform;
		Transform shoulders = Part("shoulders", body, new Vector3(0, 1.2f, 0), Vector3.one).transform;
		shoulders.GetComponent<BoxCollider>().size = new Vector3(2.8f, 1.2f, 1.4f);
		anim.shoulderstr = shoulders;
		for (int i = 0; i < 2; i++) {
			float x = i == 0 ? -1 : 1;
			anim.legtr[i] = Part(i == 0 ? "legL" : "legR", body, new Vector3(0.8f * x, -0.8f, 0), new Vector3(0.7f, 1.6f, 0.7f)).transform;
			anim.foottr[i] = Part(i == 0 ? "footL" : "footR", body, new Vector3(0.8f * x, -2.4f, 0), new Vector3(0.6f, 1.6f, 0.6f)).transform;
			anim.armtr[i] = Part(i == 0 ? "armL" : "armR", shoulders, new Vector3(1.4f * x, 0, 0), new Vector3(0.5f, 1.6f, 0.5f)).transform;
			anim.handtr[i] = Part(i == 0 ? "handL" : "handR", shoulders, new Vector3(1.4f * x, -1.6f, 0), new Vector3(0.45f, 1.6f, 0.45f)).transform;
		}

		// head (child of body) with its visible "Sphere" and the helmet
		GameObject head = Obj("head", body, typeof(SphereCollider), typeof(SoldierHead));
		head.transform.localPosition = new Vector3(0, 2.8f, 0);
		head.GetComponent<SphereCollider>().radius = 0.8f;
		head.GetComponent<SphereCollider>().enabled = false;
		HeadSphere(head.transform);
		GameObject helmet = Part("helmet", head.transform, new Vector3(0, 0.5f, 0), new Vector3(1.9f, 1, 1.9f));
		helmet.GetComponent<MeshFilter>().sharedMesh = UvCube();
		helmet.AddComponent<AudioSource>().clip = Clip("helmet hit", 0.3f);
		anim.headtr = head.transform;
		anim.helmettr = helmet.transform;

		// gun holder: GunHolder finds the body two parents up, the Soldier three
		GameObject holder = Obj("gun", shoulders, typeof(GunHolder));
		anim.guntr = holder.transform;
		sol.GetComponent<Controller>().gunHolderTr = holder.transform;

		// 2D aiming laser: shoulders/laserParent/laser (Laserline2, child 0 the line), and its hit point
		GameObject laserParent = Obj("laserParent", shoulders);
		laserParent.transform.localPosition = new Vector3(0, 0.3f, 0);
		laserParent.SetActive(false);
		GameObject laser = Obj("laser", laserParent.transform, typeof(Laserline2));
		laser.transform.localScale = new Vector3(1, 1, 300);	// z: the laser's reach
		GameObject line = Obj("line", laser.transform, typeof(MeshRenderer));
		line.AddComponent<MeshFilter>().sharedMesh = Quad();
		line.GetComponent<MeshRenderer>().sharedMaterial = blankMaterial;
		GameObject point = Model("point", laserParent.transform);
		point.transform.localScale = Vector3.one * 0.5f;
		laser.GetComponent<Laserline2>().point = point;

		Particles("blood", body);
		GameObject headblood = Particles("headblood", body);
		headblood.transform.localPosition = new Vector3(0, 2, 0);
		headblood.AddComponent<ParticleSystemRenderer>();

		anim.handPrimary = new Vector3(0.6f, -0.4f, 2.2f);
		anim.handSecondary = new Vector3(0.2f, -0.2f, 2.6f);
		anim.handReload = new Vector3(0.8f, -1.6f, 0.8f);
		anim.kickBackOffset = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.1f, 1), new Keyframe(1, 0));

		// on the root: sprint dust (Controller), the spawn shield (SoldierDeath)
		GameObject sprint = Particles("sprint", root);
		sprint.transform.localPosition = new Vector3(0, -4, 0);
		GameObject shield = Model("shield", root);
		shield.transform.localScale = new Vector3(6, 9, 6);

		var sc = sol.GetComponent<SoldierCamera>();
		sc.shoulder = shoulders;
		sc.armRenderers = new[] {
			anim.armtr[0].GetComponent<MeshRenderer>(), anim.armtr[1].GetComponent<MeshRenderer>(),
			anim.handtr[0].GetComponent<MeshRenderer>(), anim.handtr[1].GetComponent<MeshRenderer>()
		};
		soldierPrefab = sol;

		// a loose head that a headless soldier can pick up
		GameObject looseHead = Prefab("Head", typeof(SphereCollider), typeof(Rigidbody), typeof(SoldierHead));
		looseHead.GetComponent<SphereCollider>().radius = 0.8f;
		looseHead.GetComponent<SoldierHead>().inPlace = false;
		HeadSphere(looseHead.transform);

		// the jetpack: child 0 its flame; dumped, a Rigidbody that explodes on a hard hit
		GameObject jet = Model("Jetpack", prefabs, typeof(BoxCollider), typeof(Jetpack));
		jet.transform.localScale = new Vector3(1.4f, 2, 0.8f);
		Transform flame = Particles("flame", jet.transform).transform;
		flame.localPosition = new Vector3(0, -0.6f, 0);
		jet.GetComponent<Jetpack>().dumpMaxSpin = new Vector3(5, 5, 5);

		globals.defaultSoldier = sol;
		globals.defaultHead = looseHead;
		globals.defaultJetpack = jet;
	}

	// The play scene's own soldier: the prefab's instance as the player (Soldier.Awake makes it
	// Soldier.mainPlayer and removes its AI), aiming by the crosshair of its camera.
	static void BuildPlayer() {
		GameObject player = Object.Instantiate(soldierPrefab);
		player.name = "Player";
		player.GetComponent<Soldier>().isPlayer = true;
		player.GetComponentInChildren<GunHolder>(true).aimByCrosshair = true;
	}

	// A ragdoll part: visible, with its collider off until the soldier falls apart.
	static GameObject Part(string name, Transform parent, Vector3 pos, Vector3 scale) {
		GameObject go = Model(name, parent, typeof(BoxCollider));
		go.transform.localPosition = pos;
		go.transform.localScale = scale;
		go.GetComponent<BoxCollider>().enabled = false;
		return go;
	}

	// The head's visible "Sphere", recoloured by team through its uv.
	static void HeadSphere(Transform head) {
		GameObject s = Model("Sphere", head);
		s.transform.localScale = Vector3.one * 1.6f;
		s.GetComponent<MeshFilter>().sharedMesh = UvCube();
	}

	static Mesh UvCube() {
		var m = new Mesh { vertices = cubeMesh.vertices, triangles = cubeMesh.triangles };
		m.uv = new Vector2[m.vertices.Length];
		return m;
	}

	static Mesh Quad() {
		var m = new Mesh();
		m.vertices = new[] { new Vector3(0, -0.5f, 0), new Vector3(0, -0.5f, 1), new Vector3(0, 0.5f, 1), new Vector3(0, 0.5f, 0) };
		m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
		m.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
		return m;
	}
}
