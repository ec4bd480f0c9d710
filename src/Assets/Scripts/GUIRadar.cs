/*
 * Draws a small radar in the bottom-left corner showing where othercar lies relative to mycar.
 * Update moves othercar's position into mycar's local space and divides x and z by 10. OnGUI
 * clamps that planar distance to the 50-pixel radar radius, places a dot, and draws a sweep
 * texture turning at 100 degrees per second. Both cars are static fields that this class does not
 * assign; nothing is drawn until both exist and selectionMode is above 0.
 */
using System;
using UnityEngine;

[Serializable]
public class GUIRadar : MonoBehaviour
{
	[NonSerialized]
	public static Transform mycar;

	[NonSerialized]
	public static Transform othercar;

	internal Vector3 relative;

	public Texture2D radartext;

	public Texture2D radarpoint;

	private int xradar;

	private int yradar;

	public Texture2D radarTriangle;

	public GUIRadar()
	{
		xradar = 50;
		yradar = Screen.height - 50;
	}

	public virtual void Start()
	{
		xradar = 50;
		yradar = Screen.height - 50;
	}

	public virtual void Update()
	{
		// Recomputed every frame so the radar centre follows the viewport height, 50 pixels above
		// its bottom edge.
		yradar = (int)(Camera.main.pixelRect.height - 50);
		if (mycar && othercar)
		{
			relative = mycar.InverseTransformPoint(othercar.position);
			relative.x = relative.x / 10;
			relative.z = relative.z / 10;
		}
	}

	public virtual void OnGUI()
	{
		if (GUISettingss.selectionMode > 0 && mycar && othercar)
		{
			// Example: othercar 300 units ahead and 400 to the right gives relative (40, 30) and
			// distance 50, so the dot lands at xradar + 40, yradar - 30, on the rim. Anything
			// farther is clamped to the rim as well.
			float distance = Mathf.Clamp(new Vector2(relative.x, relative.z).magnitude, 0, 50);
			float angle = Mathf.Atan2(relative.x, relative.z);
			float offsetX = distance * Mathf.Sin(angle);
			float offsetY = distance * Mathf.Cos(angle);
			GUI.DrawTexture(new Rect(xradar - 50, yradar - 50, 100, 100), radartext);
			GUI.DrawTexture(new Rect(xradar + offsetX - 7, yradar - offsetY - 7, 14, 14), radarpoint);
			// Saving and restoring GUI.matrix keeps the rotation on the sweep texture alone.
			Matrix4x4 matrix = GUI.matrix;
			float rotation = Time.time * 100;
			GUIUtility.RotateAroundPivot(rotation, new Vector2(xradar, yradar));
			GUI.DrawTexture(new Rect(xradar - 50, yradar - 50, 100, 100), radarTriangle);
			GUI.matrix = matrix;
		}
	}

	public virtual void Main()
	{
	}
}
