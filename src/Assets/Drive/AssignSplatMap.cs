/*
 * A trigger that swaps the splat map shared through the static Wheel.splatMap when a collider
 * whose grandparent is named Car enters.
 */
using UnityEngine;

public class AssignSplatMap : MonoBehaviour 
{
	public Texture2D splatMap;
	
	public void OnTriggerEnter (Collider other) 
	{
		if(other.gameObject.transform.parent && other.gameObject.transform.parent.parent && other.gameObject.transform.parent.parent.name == "Car")
			Wheel.splatMap = splatMap;
	}
	
	public void Main () 
	{
	}
}
