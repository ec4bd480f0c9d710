using UnityEngine;

[System.Serializable]
public class CarSelector : MonoBehaviour {
	
	/// <summary>
	/// Step applied to the car index on each click; its sign picks the direction.
	/// </summary>
	public int addition;
	
	// *******************************
	// ==== Button Variables ====
	// *******************************
	
	// Public variables are shown and assigned in the inspector
	public Texture2D normalText;
	public Texture2D overText;
	public Texture2D clickText;
	
	// Private variables are internal to the script
	
	private bool isnormal = true;
	
	
	// ==============================================================
	// *******************************
	// ==== Mouse Events Functions ====
	// *******************************
	
	void OnMouseOver () {
		// This event also works with mobile devices 
		// but sends one OnMouseOver() after a tap on the 
		// the collider and then OnMouseExit() after the next tap
		
		if (isnormal) {
		// If the button is normal change the texture to hightlight the button
		// using setTexture allows to set different textures for different screen resolutions
		// See here http://unity3d.com/support/documentation/ScriptReference/Material.SetTexture.html
			renderer.material.SetTexture ("_MainTex", overText);
			isnormal = false;		
		}
	}
	
	void OnMouseUp () {
		
		// Step the shared car index by addition, then wrap it into 0..Car.Length-1. With 5 cars, 4
		// + 1 gives 5 and wraps to 0, and 0 - 1 gives -1 and wraps to 4.
		GUISettingss.selectCar+=addition;
		
		if(GUISettingss.selectCar<0)GUISettingss.selectCar=GUISettingss.Car.Length-1;
		if(GUISettingss.selectCar>GUISettingss.Car.Length-1)GUISettingss.selectCar=0;
	
	
		renderer.material.SetTexture ("_MainTex", normalText);
		isnormal = true;
	}
	
	// *******************************
	// ==== For Mobile device Only ====
	// *******************************
	
	// Used for pc mouse events and mobile tap
	// If you never tested your game on mobile, this function works fine
	// Test your app on mobile BEFORE to make your aproach to touch mobile events
	
	void OnMouseEnter () {
		renderer.material.SetTexture ("_MainTex", overText);
		isnormal = false;	
	}
	
	void OnMouseExit () {
		renderer.material.SetTexture ("_MainTex", normalText);
		isnormal = true;	
	}

	void OnMouseDown () {
		renderer.material.SetTexture ("_MainTex", clickText);
		// Clearing isnormal keeps OnMouseOver from replacing the click texture while the button is
		// held.
		isnormal = false;	
	}
}
