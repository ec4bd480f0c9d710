using UnityEngine;

public partial class ModifyTerrain
{
	// Plots the circuit as the waypoints WP0..WPn that the computer driver follows.
	public void PlotTrack()
	{
		// Reverse order, since DestroyImmediate shrinks childCount at once.
		for (int old = waypointsparent.childCount - 1; old >= 0; old--)
			DestroyImmediate(waypointsparent.GetChild(old).gameObject);
		for (int i = 0; i < numberofrays + 2; i++)
		{
			// The +1000 shift matches BuildTrack and CreateCheckPoints.
			Vector3 pos = new Vector3(waypointx[i] + 1000, 0, waypointy[i] + 1000);
			pos.y = Terrain.activeTerrain.SampleHeight(pos);
			GameObject wp = new GameObject("WP" + i);
			wp.transform.position = pos;
			wp.transform.parent = waypointsparent;
		}
	}
}
