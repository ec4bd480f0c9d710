// The six game levels: the island (Randomized: ModifyTerrain and the road builder), the HUD.
using UnityEngine;

public static partial class Levels
{
	/// <summary>
	/// Static so Ring and Island can write checkpoints and the waypoint count into the timer that
	/// Game has just made. Each call to Game replaces it.
	/// </summary>
	public static GUITimer timer;

	/// <summary>
	/// Order matters here. The timer must exist before Island or Ring writes into it. Race runs
	/// last because it looks up "Camera", "WP0" and "WP1". Only names starting with "Randomized"
	/// get the island; every other name gets the flat ring.
	/// </summary>
	static void Game(string name)
	{
		MainCamera("Camera");
		GameObject gui = Make("GUI", null, typeof(GUINavegation), typeof(AudioSource));
		GameObject timerText = Make("GUITimer", null, typeof(GUIText), typeof(GUITimer));
		timer = timerText.GetComponent<GUITimer>();
		// The timer and the navigation share this one finish GUIText.
		timer.finishtext = Make("FinishText", null, typeof(GUIText)).guiText;
		gui.GetComponent<GUINavegation>().finishtext = timer.finishtext;
		timer.uppertime = 120;
		timer.lowertime = 80;
		if (name.StartsWith("Randomized")) Island();
		else Ring();
		Race();
	}

	// What every game level holds for the race: HUD, camera rig, the car spawner and its models, cones.
	static void Race()
	{
		GameObject cam = GameObject.Find("Camera");
		cam.AddComponent<CameraControl>();
		cam.AddComponent<UnderwaterEffects>();
		Make("DrivingWheel", cam.transform, typeof(DrivingWheelControl));
		Make("GUICounter", null, typeof(GUIText), typeof(GUICounter), typeof(NetworkView));
		Make("GUIPosition", null, typeof(GUIText), typeof(GUIPosition));
		Make("GUIRadar", null, typeof(GUIRadar));
		Make("GUIQuabetixGame", null, typeof(GUIQuabetixGame));
		CarSpawnPrefab spawner = Make("CarSpawnPrefab", null, typeof(CarSpawnPrefab)).GetComponent<CarSpawnPrefab>();
		// One prefab per GUISettingss.Car entry, in the same order, so a car index selects its
		// model.
		spawner.carModels = new GameObject[GUISettingss.Car.Length];
		for (int i = 0; i < spawner.carModels.Length; i++) spawner.carModels[i] = Engine.Prefab(CarModel(GUISettingss.Car[i]));
		spawner.colors = new Material[9];
		// Nine colours run from blue to red. For example, i = 0 gives (0, 0.5, 1) and i = 8 gives
		// (1, 0.5, 0).
		for (int i = 0; i < 9; i++) spawner.colors[i] = new Material { name = "color" + i, color = new Color(i / 8f, 0.5f, 1 - i / 8f) };
		// With no WP0 or WP1 in the scene, the spawner falls back to the origin, facing +Z.
		Vector3 start = GameObject.Find("WP0") ? GameObject.Find("WP0").transform.position : Vector3.zero;
		Vector3 ahead = GameObject.Find("WP1") ? GameObject.Find("WP1").transform.position : Vector3.forward;
		spawner.transform.position = start + Vector3.up;
		// Counter-course reverses the facing, so cars start heading from WP1 back towards WP0.
		spawner.transform.rotation = Quaternion.LookRotation(GUISettingss.countercourse ? start - ahead : ahead - start);
		Transform cones = Make("Cones", Make("Props", null).transform).transform;
		for (int i = 0; i < 3; i++)
		{
			GameObject cone = Make("Cone", cones, typeof(BoxCollider), typeof(MeshRenderer), typeof(Rigidbody), typeof(ConeShrinker));
			cone.rigidbody.isKinematic = true;
			// Cones sit 4, 6 and 8 units along +X from the midpoint of WP0 and WP1, half a unit
			// up. For example, with WP0 at (0,0,0) and WP1 at (0,0,2) they land at (4,0.5,1),
			// (6,0.5,1) and (8,0.5,1).
			cone.transform.position = (start + ahead) * 0.5f + new Vector3(4 + 2 * i, 0.5f, 0);
			cone.transform.localScale = new Vector3(0.3f, 1, 0.3f);
		}
		GameObject water = Make("Water", null, typeof(MeshRenderer), typeof(GameMaterial));
		// One water material per GUISettingss.Game entry. GameMaterial indexes this array by
		// selectionGame, so the lengths must match.
		water.GetComponent<GameMaterial>().mymaterials = new Material[GUISettingss.Game.Length];
		for (int i = 0; i < GUISettingss.Game.Length; i++) water.GetComponent<GameMaterial>().mymaterials[i] = new Material { name = "water" + i };
		AlternateObjects lights = Make("Beacon", null, typeof(AlternateObjects)).GetComponent<AlternateObjects>();
		lights.objectDefault = Make("BeaconOn", lights.transform, typeof(Light));
		lights.alternateObject = Make("BeaconOff", lights.transform, typeof(Light));
	}

	// A car model as the code expects it, art blank: Car on a body with four Wheels.
	static GameObject CarModel(string name)
	{
		GameObject car = Make(name, null, typeof(Rigidbody), typeof(AudioSource), typeof(NetworkView), typeof(Car), typeof(CrashSound));
		car.rigidbody.mass = 1200;
		car.rigidbody.angularDrag = 0.5f;
		Car c = car.GetComponent<Car>();
		c.frontWheelSteering = true;
		c.frontWheelDrive = c.rearWheelDrive = true;
		c.minSteeringAngleRoad = 8;
		c.minSteeringAngleOffRoad = 5;
		c.maxSteeringAngle = 30;
		c.highSpeed = 50;
		c.motorDrag = 2;
		c.maxAcceleration = 100;
		c.maxMotorSpeed = 150;
		c.minTorque = 100;
		c.maxTorque = 300;
		c.centerOfMass = new Vector3(0, -0.3f, 0);
		c.enginesoundbass = Make("EngineBass", car.transform, typeof(AudioSource)).audio;
		CrashSound crash = car.GetComponent<CrashSound>();
		crash.carsound = Make("CrashSound", car.transform, typeof(AudioSource));
		crash.conesound = Make("ConeSound", car.transform, typeof(AudioSource));
		GameObject body = Make("Body", car.transform, typeof(MeshRenderer), typeof(OneFaceReflection));
		body.renderer.material = new Material { name = "body" };
		GameObject shell = Make("Collider", body.transform, typeof(BoxCollider));
		shell.GetComponent<BoxCollider>().size = new Vector3(1.8f, 1, 4.2f);
		shell.transform.localPosition = new Vector3(0, 0.4f, 0);
		Make("Camera2", car.transform).transform.localPosition = new Vector3(0, 1.2f, 0.5f);
		Make("Camera3", car.transform).transform.localPosition = new Vector3(0, 2.5f, -7);
		GameObject back = Make("Cameraback", car.transform);
		back.transform.localPosition = new Vector3(0, 2, 6);
		// This camera sits 6 units ahead of the car and is turned 180° to look backwards.
		back.transform.localRotation = Quaternion.Euler(0, 180, 0);
		BrakeLights brakes = Make("BrakeLights", car.transform, typeof(BrakeLights)).GetComponent<BrakeLights>();
		brakes.brakelight1 = Make("Light1", brakes.transform, typeof(Light)).GetComponent<Light>();
		brakes.brakelight2 = Make("Light2", brakes.transform, typeof(Light)).GetComponent<Light>();
		brakes.brakelight3 = Make("Light3", brakes.transform, typeof(Light)).GetComponent<Light>();
		brakes.brakelight4 = Make("Light4", brakes.transform, typeof(Light)).GetComponent<Light>();
		GameObject wheels = Make("Wheels", car.transform);
		Transform[] w = new Transform[4];
		string[] names = { "WheelFL", "WheelFR", "WheelBL", "WheelBR" };
		for (int i = 0; i < 4; i++)
		{
			GameObject wheel = Make(names[i], wheels.transform, typeof(SphereCollider), typeof(Wheel));
			wheel.GetComponent<SphereCollider>().radius = 0.35f;
			// Even indices go left (-0.8) and odd indices right. The first two go front (+1.3) and
			// the last two back. This matches the FL, FR, BL, BR order of names.
			wheel.transform.localPosition = new Vector3(i % 2 == 0 ? -0.8f : 0.8f, 0.1f, i < 2 ? 1.3f : -1.3f);
			Make("Model", wheel.transform, typeof(MeshRenderer));
			w[i] = wheel.transform;
		}
		c.wheelFL = w[0]; c.wheelFR = w[1]; c.wheelBL = w[2]; c.wheelBR = w[3];
		// Runs after every child is made, so the body, wheels, cameras and lights all end up on
		// layer 9.
		foreach (Transform t in car.GetComponentsInChildren<Transform>()) t.gameObject.layer = 9;
		return car;
	}

	// Tropical and Mediterranean have no art here: a flat terrain with a closed ring of waypoints,
	// checkpoints (the last the finish) and a road mask for the wheels.
	static void Ring()
	{
		GameObject ground = Make("Terrain", null, typeof(Terrain), typeof(TerrainCollider));
		ground.GetComponent<Terrain>().terrainData = NewTerrainData(0.05f);
		Transform waypoints = Make("Waypoints", null).transform;
		Transform checkpoints = Make("CheckPoints", null).transform;
		const int count = 40;
		const float radius = 300;
		Texture2D mask = new Texture2D(512, 512) { name = "roadmask" };
		for (int i = 0; i < count; i++)
		{
			// 40 waypoints spaced 9° apart, going round the centre of the 2000×2000 terrain.
			float a = 2 * Mathf.PI * i / count;
			GameObject wp = Make("WP" + i, waypoints);
			// Height is size.y × 0.05 = 100 × 0.05 = 5, the level NewTerrainData(0.05f) gives the
			// flat ground.
			wp.transform.position = new Vector3(1000 + radius * Mathf.Sin(a), ground.GetComponent<Terrain>().terrainData.size.y * 0.05f, 1000 + radius * Mathf.Cos(a));
		}
		for (int y = 0; y < mask.height; y++)
			for (int x = 0; x < mask.width; x++)
			{
				// Distance in world units from the pixel centre to the terrain centre. Each of the
				// 512 pixels spans 2000/512 ≈ 3.9 units.
				float d = new Vector2((x + 0.5f) * 2000f / mask.width - 1000, (y + 0.5f) * 2000f / mask.height - 1000).magnitude;
				// Alpha is 1 only in a band 24 units wide around the ring radius of 300, and 0
				// elsewhere.
				mask.SetPixel(x, y, new Color(0, 0, 0, Mathf.Abs(d - radius) < 12 ? 1 : 0));
			}
		for (int n = 0; n < 6; n++)
		{
			// Integer division puts the checkpoints on WP5, WP12, WP19, WP25, WP32 and WP39. CP5
			// therefore sits on the last waypoint.
			Transform wp = GameObject.Find("WP" + ((n + 1) * count / 6 - 1)).transform;
			Transform cp = CheckPoint("CP" + n);
			cp.parent = checkpoints;
			cp.position = wp.position + Vector3.up * 2;
			// Looks at the ring centre at its own height, so the box stays upright.
			cp.LookAt(new Vector3(1000, cp.position.y, 1000));
			cp.GetComponent<CheckPointsControl>().mynumber = n;
		}
		timer.startCheckPoint = GameObject.Find("CP0");
		timer.finishCheckPoint = GameObject.Find("CP5");
		// 39, the index of the last waypoint.
		timer.waypoints = count - 1;
		GameObject area = Make("RoadArea", null, typeof(BoxCollider), typeof(AssignSplatMap));
		area.GetComponent<BoxCollider>().isTrigger = true;
		// The trigger covers the whole 2000×2000 terrain and spans y from -45 to 55.
		area.GetComponent<BoxCollider>().size = new Vector3(2000, 100, 2000);
		area.transform.position = new Vector3(1000, 5, 1000);
		area.GetComponent<AssignSplatMap>().splatMap = mask;
	}

	static TerrainData NewTerrainData(float height)
	{
		// A heightmap of 513 samples gives 512 cells, the power-of-two-plus-one size Unity terrain
		// uses. The 512 alphamap matches the 512×512 masks.
		var data = new TerrainData { name = "TerrainData", heightmapResolution = 513, size = new Vector3(2000, 100, 2000), alphamapResolution = 512 };
		data.SetAlphamapLayers(4);
		var flat = new float[513, 513];
		// Indexed [y, x] as SetHeights expects. Values are fractions of size.y, so 0.05 means 5
		// units.
		for (int y = 0; y < 513; y++) for (int x = 0; x < 513; x++) flat[y, x] = height;
		data.SetHeights(0, 0, flat);
		return data;
	}

	static void Island()
	{
		GameObject island = Make("Terrain", null, typeof(Terrain), typeof(TerrainCollider), typeof(track), typeof(roadMap), typeof(blur), typeof(cubicHermite),
			typeof(NetworkView), typeof(IslandVegetation), typeof(ModifyTerrain));
		island.GetComponent<Terrain>().terrainData = NewTerrainData(0);
		ModifyTerrain m = island.GetComponent<ModifyTerrain>();
		m.terrain = island.GetComponent<Terrain>().terrainData;
		// A separate flat terrain at 0.3 of the height, which is 30 units.
		m.plainterrain = NewTerrainData(0.3f);
		m.variation = 0.0002f;
		m.terrainTextures = new[] { Blank("grass"), Blank("rock"), Blank("dirt"), Blank("sand") };
		m.splatmap = new Texture2D(512, 512) { name = "splatmap" };
		m.loadingText = Make("LoadingText", null, typeof(GUIText));
		m.loadingText.guiText.text = "Loading...";
		m.spawn = Make("Spawn", null);
		m.waypointsparent = Make("Waypoints", null).transform;
		m.checkpointsparent = Make("CheckPoints", null).transform;
		m.checkPoint = Engine.Prefab(CheckPoint("CheckPoint"));
		m.timer = timer;
		// Takes whatever numberofrays holds when the component is built.
		timer.waypoints = m.numberofrays + 1;
		m.torre = Make("Torre", null).transform;

		track t = island.GetComponent<track>();
		t.cube = Engine.Prefab(Make("Cube", null).transform);
		GameObject cam = Make("RenderCam", null, typeof(Camera));
		// A disabled camera does not draw each frame; it renders only when told to.
		cam.camera.enabled = false;
		cam.camera.backgroundColor = Color.white;
		t.renderCam = cam.camera;
		t.roadMaterialOrth.color = Color.black;
		t.positionObject = Make("PositionObject", null).transform;
		t.LookatTransform = Make("LookAt", null).transform;
		t.splatBoundaries = new Transform[4];
		for (int i = 0; i < 4; i++)
		{
			GameObject b = Make("SplatBoundary" + i, null, typeof(MeshFilter), typeof(MeshRenderer));
			// The boundaries are drawn on the track's road layer.
			b.layer = t.roadlayer;
			b.renderer.material = new Material { color = Color.white };
			t.splatBoundaries[i] = b.transform;
		}
		roadMap r = island.GetComponent<roadMap>();
		r.splatMesh = Make("orthoMesh", null, typeof(MeshFilter), typeof(MeshRenderer)).transform;
		r.splatMeshBack = Make("orthoMeshBack", null, typeof(MeshFilter), typeof(MeshRenderer)).transform;
	}

	public static Transform CheckPoint(string name)
	{
		GameObject cp = Make(name, null, typeof(BoxCollider), typeof(MeshRenderer), typeof(AudioSource), typeof(CheckPointsControl));
		var box = cp.GetComponent<BoxCollider>();
		box.isTrigger = true;
		// A trigger 30 wide, 10 tall and 2 deep.
		box.size = new Vector3(30, 10, 2);
		return cp.transform;
	}
}
