using System.Collections;
using UnityEngine;

// On the island: places trees and grass details where the terrain is grass and not under the road
// (the road mask is the alpha of the splat map that ModifyTerrain sends).
public class IslandVegetation : MonoBehaviour
{
	public int grassLayer = 0;
	public int treeSpacing = 8;
	public int grassDensity = 4;

	/// <summary>
	/// fx and fy are fractions 0..1 across the terrain. True only where the grass layer weighs at
	/// least 0.5 and the road mask alpha is below 0.1; without a mask only grass counts.
	/// </summary>
	bool Grows(Texture2D roadMask, float fx, float fy)
	{
		TerrainData data = Terrain.activeTerrain.terrainData;
		int ax = Mathf.Clamp((int)(fx * data.alphamapWidth), 0, data.alphamapWidth - 1);
		int ay = Mathf.Clamp((int)(fy * data.alphamapHeight), 0, data.alphamapHeight - 1);
		if (data.GetAlphamaps(ax, ay, 1, 1)[0, 0, grassLayer] < 0.5f)
			return false;
		return roadMask == null || roadMask.GetPixel((int)(fx * roadMask.width), (int)(fy * roadMask.height)).a < 0.1f;
	}

	public void PlaceTrees(Texture2D roadMask)
	{
		TerrainData data = Terrain.activeTerrain.terrainData;
		ArrayList trees = new ArrayList();
		// Jittered grid: with treeSpacing 8, cell centres sit at 4, 12, 20… and move at most ±3.2.
		for (int y = treeSpacing / 2; y < data.alphamapHeight; y += treeSpacing)
		{
			for (int x = treeSpacing / 2; x < data.alphamapWidth; x += treeSpacing)
			{
				float fx = (x + Random.Range(-0.4f, 0.4f) * treeSpacing) / data.alphamapWidth;
				float fy = (y + Random.Range(-0.4f, 0.4f) * treeSpacing) / data.alphamapHeight;
				if (!Grows(roadMask, fx, fy))
					continue;
				TreeInstance tree = new TreeInstance();
				// TreeInstance positions are normalised 0..1, so the height is divided by the
				// terrain height.
				tree.position = new Vector3(fx, data.GetInterpolatedHeight(fx, fy) / data.size.y, fy);
				tree.widthScale = tree.heightScale = Random.Range(0.8f, 1.2f);
				tree.color = tree.lightmapColor = Color.white;
				trees.Add(tree);
			}
		}
		// Replaces every tree already on the terrain.
		data.treeInstances = (TreeInstance[])trees.ToArray(typeof(TreeInstance));
	}

	public void PlaceDetails(Texture2D roadMask)
	{
		TerrainData data = Terrain.activeTerrain.terrainData;
		int[,] grass = new int[data.detailHeight, data.detailWidth];
		for (int y = 0; y < data.detailHeight; y++)
			for (int x = 0; x < data.detailWidth; x++)
				if (Grows(roadMask, (x + 0.5f) / data.detailWidth, (y + 0.5f) / data.detailHeight))
					grass[y, x] = grassDensity;
		data.SetDetailLayer(0, 0, 0, grass);
	}
}
