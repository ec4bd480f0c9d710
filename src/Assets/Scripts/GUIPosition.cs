/*
 * Writes the race heads-up text on every frame. In selectionMode 0 it shows only the checkpoint
 * count as CheckPointsControl.currentnumber out of GUITimer.lastCP + 1; otherwise it also shows
 * the player's place. When that place changes to "1St" after at least one checkpoint, it sets
 * UnderwaterEffects.passing. OnGUI draws the cone texture near the bottom-right corner of the
 * camera view.
 */
using System;
using System.Text;
using UnityEngine;

[Serializable]
public class GUIPosition : MonoBehaviour
{
	internal string prevposition;

	public Texture2D cone;

	public GUIPosition()
	{
		// Starting at "1St" means a race that begins in first place does not count as a pass on
		// its first frame.
		prevposition = "1St";
	}

	public virtual void Update()
	{
		if (GUISettingss.selectionMode == 0)
		{
			GetComponent<GUIText>().text = new StringBuilder("\nCheckpoints\n").Append(CheckPointsControl.currentnumber).Append(" / ").Append(GUITimer.lastCP + 1)
				.ToString();
		}
		else
		{
			GetComponent<GUIText>().text = new StringBuilder().Append(CheckPointsControl.myposition).Append(" Place").Append("\n\n")
				.Append("Checkpoints\n")
				.Append(CheckPointsControl.currentnumber)
				.Append(" / ")
				.Append(GUITimer.lastCP + 1)
				.ToString();
			if (CheckPointsControl.myposition != prevposition && CheckPointsControl.myposition == "1St" && CheckPointsControl.currentnumber > 0)
			{
				UnderwaterEffects.passing = true;
			}
			prevposition = CheckPointsControl.myposition;
		}
	}

	public virtual void OnGUI()
	{
		GUI.DrawTexture(new Rect(Camera.main.pixelRect.width - 20, Camera.main.pixelRect.height - 30, 16, 22), cone);
	}

	public virtual void Main()
	{
	}
}
