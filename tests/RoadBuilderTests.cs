/*
 * Loads the randomized island level as a guest and then builds a new road over it from a ring of
 * 24 key nodes. The constructor runs before every test, so each test starts from a fresh level and
 * ring. Tests change nodes or call single builder steps and compare edge vertices, heights, pixels
 * or files before and after. LeftEdge and RightEdge take the last vertex of a node's side array,
 * and Heights sums the y values of its left side.
 */
using System.IO;
using UnityEngine;
using UnityScript.Lang;
using Xunit;

// The road builder's calls beyond the island build, on a road built from the test's own key nodes.
public class RoadBuilderTests : Harness
{
	readonly track road;
	readonly roadMap maps;

	public RoadBuilderTests()
	{
		GUISettingss.selectionMode = 2;
		GUISettingss.selectionGame = 0;
		GUIQuabetix.server = false;
		GUINavegation.sameisland = false;
		Engine.LoadLevel("Randomized On-Road");
		Type("frames 2");
		road = (track)Object.FindObjectOfType(typeof(track));
		maps = road.GetComponent<roadMap>();
		ModifyTerrain island = road.GetComponent<ModifyTerrain>();
		Array nodes = new Array(), left = new Array(), right = new Array();
		// Node i sits at angle 2πi/24 on a circle of radius 500 around (1000, 1000), with height
		// 22 + 3·sin 3a. For example, node 6 is at a = π/2, so it lies at (1000, 19, 1500). Only
		// node 6 gets a left value of 2.
		for (int i = 0; i < 24; i++)
		{
			float a = 2 * Mathf.PI * i / 24;
			nodes.Add(new Vector3(1000 + 500 * Mathf.Cos(a), 22 + 3 * Mathf.Sin(3 * a), 1000 + 500 * Mathf.Sin(a)));
			left.Add(i == 6 ? 2 : 0);
			right.Add(0);
		}
		road.CreateTrack(nodes, 20, 6, 20, left, right, 1, 2, 1, true, island.terrainTextures, island.splatmap, 10);
		Type("frames 3");
	}

	Vector3 LeftEdge(int node) => (Vector3)track.keyNodeArray[node].leftRoadArray[track.keyNodeArray[node].leftRoadArray.length - 1];
	Vector3 RightEdge(int node) => (Vector3)track.keyNodeArray[node].rightRoadArray[track.keyNodeArray[node].rightRoadArray.length - 1];

	float Heights(int node)
	{
		float sum = 0;
		foreach (Vector3 v in track.keyNodeArray[node].leftRoadArray) sum += v.y;
		return sum;
	}

	[Fact]
	public void NodeEditsReSolveTheRoad()
	{
		Assert.True(ModifyTerrain.alldone);
		KeyNode node = track.keyNodeArray[10];
		Vector3 before = LeftEdge(10);
		// Moving node 10 by 15 units in z must move its left edge by more than 5 once
		// UpdateGeometry runs.
		node.position += new Vector3(0, 0, 15);
		road.UpdateGeometry(10, new Array());
		Assert.True(Vector3.Distance(before, LeftEdge(10)) > 5);
		float flat = Heights(6) + Heights(7);
		// A left tilting change on node 6 must raise the summed left heights of nodes 6 and 7 by
		// more than 1.
		track.keyNodeArray[6].leftTiltingChange = 4;
		road.HandleNodeParams(track.keyNodeArray[6], new Array(), 0, 1);
		Assert.True(Heights(6) + Heights(7) > flat + 1);
		// With a right tilting change of 4 on node 22, its right edge must rise by about 4. Node
		// 23's edge must stay within 0.5, even with its own tilting set to 10.
		float tilted = RightEdge(22).y + 4, last = RightEdge(23).y;
		track.keyNodeArray[23].rightTilting = 10;
		track.keyNodeArray[22].rightTiltingChange = 4;
		road.HandleNodeParams(track.keyNodeArray[22], new Array(), 0, 0);
		Assert.InRange(RightEdge(22).y, tilted - 0.5f, tilted + 0.5f);
		Assert.InRange(RightEdge(23).y, last - 0.5f, last + 0.5f);
		road.RightIndent2(7, 9);
		road.RecalculateSurrounding2(track.keyNodeArray[8], 0);
		road.TestGeo(8);
		Assert.True(track.keyNodeArray[8].rightSurroundingArray.length > 0);
		var spike = new System.Collections.ArrayList { Vector3.zero, new Vector3(0, 0, 1), new Vector3(0, 5, 2), new Vector3(0, 0, 3), new Vector3(0, 3, 4) };
		// The point at index 2 is 5 units above its flat neighbours, and CheckAngle must flatten
		// it to height 0.
		road.CheckAngle(spike, 2);
		Assert.Equal(0f, ((Vector3)spike[2]).y);
		var rightSide = new System.Collections.ArrayList { Vector3.zero, new Vector3(0, 0, 1), new Vector3(0, 0, 2) };
		var leftSide = new System.Collections.ArrayList { new Vector3(5, 0, 0), new Vector3(5, 0, 3), new Vector3(5, 0, 4) };
		// leftSide[1] must move from z = 3 to z = 2, and the other points are not checked.
		road.DistributeVertices(rightSide, leftSide, 1);
		Assert.Equal(new Vector3(5, 0, 2), (Vector3)leftSide[1]);
		Vector3 folded = road.OverLap(new Vector3(0, 0, 0), new Vector3(10, 0, 10), new Vector3(0, 0, 10), new Vector3(10, 0, 0));
		// The expected results are fixed values: (10, 0, 5) for the crossing pair, and the third
		// argument back for the second call.
		Assert.Equal(new Vector3(10, 0, 5), folded);
		Assert.Equal(new Vector3(20, 0, 20), road.OverLap(Vector3.zero, new Vector3(10, 0, 10), new Vector3(20, 0, 20), Vector3.one));
	}

	[Fact]
	public void TerrainFittingChangesAndRestoresHeights()
	{
		TerrainData data = Terrain.activeTerrain.terrainData;
		// The corner block of 513 by 513 heights is saved so the fitting coroutines' changes and
		// Restore can be compared against it.
		float[,] built = data.GetHeights(0, 0, 513, 513);
		road.StartCoroutine(road.Smoothen());
		road.StartCoroutine(road.AdjustTerrain2Path());
		road.StartCoroutine(road.SmoothenPath());
		Type("frames 3");
		Assert.NotEqual(built, data.GetHeights(0, 0, 513, 513));
		road.Restore();
		Assert.Equal(built, data.GetHeights(0, 0, 513, 513));
	}

	[Fact]
	public void RoadTestFliesTheCameraAlongTheRoadAndBack()
	{
		Transform cam = Camera.main.transform;
		Vector3 home = cam.position;
		// At speed 10 the camera is more than 50 units from home after 20 frames. speed is static,
		// so it is set back to 1 before the assert.
		track.speed = 10;
		road.RoadTest();
		Type("frames 20");
		Assert.True(Vector3.Distance(home, cam.position) > 50);
		Type("seconds 60");
		track.speed = 1;
		Assert.Equal(home, cam.position);
	}

	[Fact]
	public void ResetRoadClearsItAndSurfacesShowAgain()
	{
		road.ResetToSurfaceGeometry();
		Assert.True(GameObject.Find("roadSurface").renderer.enabled);
		Assert.False(track.road.renderer.enabled);
		road.ResetRoad();
		Assert.Equal(0, track.keyNodeArray.length);
		Assert.False(GameObject.Find("roadSurface").renderer.enabled);
	}

	[Fact]
	public void MapsAreExportedAsPngAndImportedBack()
	{
		string mask = Path.Combine(folder, "road.png"), splat = Path.Combine(folder, "splat.png"), terrainMap = Path.Combine(folder, "terrain.png");
		road.DoOrthograpghic(mask);
		var png = new Texture2D(2, 2);
		Assert.True(png.LoadImage(File.ReadAllBytes(mask)));
		Assert.Equal(512, png.width);
		Vector3 edge = LeftEdge(12);
		// World x and z are scaled by 512/2000 into pixels. Node 12's left edge is near (500,
		// 1000), which lands at about pixel (128, 256) on the road.
		Assert.Equal(1f, png.GetPixel((int)(edge.x / 2000 * 512), (int)(edge.z / 2000 * 512)).a);
		// The centre pixel lies inside the ring, away from the road, so it must be transparent.
		Assert.Equal(0f, png.GetPixel(256, 256).a);

		road.gameObject.AddComponent<importTerrain>().splatTex = png;
		maps.ImportSplatMap();
		maps.MergeSplatMaps();
		maps.ApplySplatMap();
		maps.SaveRoadSplatmap(splat);
		// The exporter reads this splatmap from the terrain, so it is attached first.
		Terrain.activeTerrain.gameObject.AddComponent<er3dSplatmap>().splatmap = new Texture2D(512, 512);
		maps.ExportMap(terrainMap);
		var saved = new Texture2D(2, 2);
		Assert.True(saved.LoadImage(File.ReadAllBytes(splat)));
		Assert.True(saved.GetPixel((int)(edge.x / 2000 * 512), (int)(edge.z / 2000 * 512)).a > 0.5f);
		Assert.True(saved.LoadImage(File.ReadAllBytes(terrainMap)) && saved.width == 512);
		maps.Restore();
		// Restore puts back the road's splatmap, whose centre alpha is 1.
		Assert.Equal(1f, road.splatmap.GetPixel(256, 256).a);
		string roadMask = Path.Combine(folder, "roadmap.png");
		maps.HandleRoadMap(256, roadMask);
		Assert.True(saved.LoadImage(File.ReadAllBytes(roadMask)) && saved.width == 256);
		maps.SaveTex(png);
		road.GetComponent<blur>().SaveTexture(png, "Test");
		// These two files land in the working directory rather than folder, so they are checked
		// there and removed.
		foreach (string made in new[] { "testtex.png", "smoothTexTest.png" })
		{
			Assert.True(File.Exists(made));
			File.Delete(made);
		}
	}

	[Fact]
	public void SortElementsOrdersByObjectName()
	{
		var list = new System.Collections.ArrayList { new GameObject("b").transform, new GameObject("c").transform, new GameObject("a").transform };
		list.Sort(new SortElements());
		Assert.Equal("a", ((Transform)list[0]).name);
		Assert.Equal("c", ((Transform)list[2]).name);
	}
}
