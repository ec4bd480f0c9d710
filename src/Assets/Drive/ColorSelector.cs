/*
 * Clicking this object stores its mynumber as the selected colour.
 */
using UnityEngine;

public class ColorSelector : MonoBehaviour 
{
	public int mynumber;
	
	public void OnMouseDown()
	{
		GUISettingss.selectedColor=mynumber;
	}
}
