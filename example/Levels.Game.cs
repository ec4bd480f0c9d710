// The six game levels: the island (Randomized: ModifyTerrain and the road builder), the HUD.
using UnityEngine;

public static partial class Levels
{
	public static GUITimer timer;

	static void Game(string name)
	{
		MainCamera("Camera");
		GameObject gui = Make("GUI", null, typeof(GUINavegation), typeof(AudioSource));
		GameObject timerText = Make("GUITimer", null, typeof(GUIText), typeof(GUITimer));
		timer = timerText.GetComponent<GUITimer>();
		timer.finishtext = Make("FinishText", null, typeof(GUIText)).guiText;
		gui.GetComponent<GUINavegation>().finishtext = timer.finishtext;
		timer.uppertime = 120;
		timer.lowertime = 80;
		if (name.StartsWith("Randomized")) Island();
	}

	static TerrainData NewTerrainData(float height)
	{
		var data = new TerrainData { name = "TerrainData", heightmapResolution = 513, size = new Vector3(2000, 200, 2000), alphamapResolution = 512 };
		data.SetAlphamapLayers(4);
		var flat = new float[513, 513];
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
		m.plainterrain = NewTerrainData(0.15f);
		m.terrainTextures = new[] { Blank("grass"), Blank("rock"), Blank("dirt"), Blank("sand") };
		m.splatmap = new Texture2D(512, 512) { name = "splatmap" };
		m.loadingText = Make("LoadingText", null, typeof(GUIText));
		m.loadingText.guiText.text = "Loading...";
		m.spawn = Make("Spawn", null);
		m.waypointsparent = Make("Waypoints", null).transform;
		m.checkpointsparent = Make("CheckPoints", null).transform;
		m.checkPoint = Engine.Prefab(CheckPoint("CheckPoint"));
		m.timer = timer;
		timer.waypoints = m.numberofrays + 1;
		m.torre = Make("Torre", null).transform;

		track t = island.GetComponent<track>();
		t.cube = Engine.Prefab(Make("Cube", null).transform);
		GameObject cam = Make("RenderCam", null, typeof(Camera));
		cam.camera.enabled = false;
		cam.camera.backgroundColor = Color.white;
		t.renderCam = cam.camera;
		t.roadMaterialOrth.color = Color.black;
		t.positionObject = Make("PositionObject", null).transform;
		t.splatBoundaries = new Transform[4];
		for (int i = 0; i < 4; i++)
		{
			GameObject b = Make("SplatBoundary" + i, null, typeof(MeshFilter), typeof(MeshRenderer));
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
		box.size = new Vector3(30, 10, 2);
		return cp.transform;
	}
}
