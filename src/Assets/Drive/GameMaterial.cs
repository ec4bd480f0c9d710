/*
 * Keeps this mesh's material in step with GUISettingss.selectionGame, which indexes mymaterials,
 * so it needs one entry per value.
 */
using UnityEngine;

public class GameMaterial : MonoBehaviour 
{
	public Material[] mymaterials;
	
	int prevselectionGame;	
	
	public void Start()
	{
		ChangeMaterial();
	}
	
	public void Update ()
	{
		if(prevselectionGame!=GUISettingss.selectionGame)
			ChangeMaterial();
		prevselectionGame = GUISettingss.selectionGame;
	}
	
	public void ChangeMaterial ()
	{
		MeshRenderer rend = (MeshRenderer) gameObject.GetComponent( typeof( MeshRenderer ) );
		rend.material =mymaterials[GUISettingss.selectionGame];
	}
}
