using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class IslandTests : Harness
{
	public IslandTests()
	{
		GUISettingss.selectionGame = GUISettingss.selectionMode = 0;
		GUISettingss.newisland = true;
		GUINavegation.sameisland = false;
		// A fixed seed keeps the generated island the same on every run.
		UnityEngine.Random.seed = 7;
	}

	ModifyTerrain Build()
	{
		Engine.LoadLevel("Randomized On-Road");
		Type("seconds 1");
		return (ModifyTerrain)Object.FindObjectOfType(typeof(ModifyTerrain));
	}

	[Fact]
	public void GeneratedIslandIsBuiltSavedAndLoadedBackEqual()
	{
		ModifyTerrain first = Build();
		Assert.True(ModifyTerrain.islandcreated);
		// Waypoints run from WP0 to WP(numberofrays+1) inclusive; checkpoints run from CP0 to CP5.
		for (int i = 0; i <= first.numberofrays + 1; i++) Assert.True(GameObject.Find("WP" + i));
		for (int i = 0; i <= 5; i++) Assert.True(GameObject.Find("CP" + i));
		// The road closes: the first and last ray waypoints agree to two decimals.
		int last = first.numberofrays - 1;
		Assert.Equal(first.waypointx[0], first.waypointx[last], 2);
		Assert.Equal(first.waypointy[0], first.waypointy[last], 2);
		Assert.NotNull(GameObject.Find("road").GetComponent<MeshCollider>().sharedMesh);
		Texture2D mask = ModifyTerrain.widesplatmap;
		Vector3 wp = GameObject.Find("WP100").transform.position;
		// Positions are divided by 2000 to get a 0..1 fraction; x 1000 on a 512 mask is pixel 256.
		Assert.True(mask.GetPixel((int)(wp.x / 2000 * mask.width), (int)(wp.z / 2000 * mask.height)).a > 0.5f);
		Assert.True(mask.GetPixel(mask.width / 2, mask.height / 2).a < 0.5f);
		TerrainData data = Terrain.activeTerrain.terrainData;
		Assert.NotEmpty(data.treeInstances);
		// Tree positions are already 0..1, so they scale by the mask size directly; no tree may
		// stand on road.
		foreach (TreeInstance t in data.treeInstances)
			Assert.True(mask.GetPixel((int)(t.position.x * mask.width), (int)(t.position.z * mask.height)).a < 0.1f);
		int[,] grass = data.GetDetailLayer(0, 0, data.detailWidth, data.detailHeight, 0);
		// Detail layers are indexed row (z) first, then x.
		Assert.Equal(0, grass[(int)(wp.z / 2000 * data.detailHeight), (int)(wp.x / 2000 * data.detailWidth)]);
		Assert.Contains(4, grass.Cast<int>());
		Assert.True(File.Exists(first.GetPath()));
		float[] xs = (float[])first.waypointx.Clone();
		float[,] heights = data.GetHeights(0, 0, 513, 513);

		GUISettingss.newisland = false;
		// The saved island is loaded this time, so a different seed must not change waypoints or
		// heights.
		UnityEngine.Random.seed = 99;
		ModifyTerrain second = Build();
		Assert.True(ModifyTerrain.islandcreated);
		Assert.Equal(xs, second.waypointx);
		Assert.Equal(heights, Terrain.activeTerrain.terrainData.GetHeights(0, 0, 513, 513));
	}

	[Fact]
	public void CorruptOrMissingIslandFileReturnsToSettings()
	{
		ModifyTerrain m = Build();
		string path = m.GetPath();
		// Cutting the file to 1001 characters makes it unreadable.
		File.WriteAllText(path, File.ReadAllText(path).Substring(0, 1001));
		GUISettingss.newisland = false;
		Build();
		Type("frames 2");
		Assert.Equal("Settings", Application.loadedLevelName);
		Assert.Contains("Corrupted data detected, terrain import is cancelled!", output.ToString());
		File.Delete(path);
		GUISettingss.newisland = false;
		Build();
		// A missing file switches back to generating a new island.
		Assert.True(GUISettingss.newisland);
		Assert.True(ModifyTerrain.islandcreated);
	}

	[Fact]
	public void RoadBuilderGivesEveryKeyNodeItsRoad()
	{
		ModifyTerrain m = Build();
		Assert.Equal(m.numberofrays + 2, track.keyNodeArray.length);
		for (int i = 1; i < track.keyNodeArray.length; i++)
		{
			KeyNode node = track.keyNodeArray[i];
			Assert.True(node.pointsArray.length > 0 && node.leftRoadArray.length == node.pointsArray.length && node.rightRoadArray.length == node.pointsArray.length);
			Assert.True(node.leftSurfaceRoadArray.length > 0 && node.rightSurroundingArray.length > 0);
		}
	}
}
