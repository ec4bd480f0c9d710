/*
 * Main, when run as a coroutine, swaps which of two objects is active every two seconds without
 * end; objstate starts true, so the first swap shows the alternate.
 */
using UnityEngine;
using System.Collections;

public class AlternateObjects : MonoBehaviour 
{
	public GameObject objectDefault;
	public GameObject alternateObject;
	public bool objstate = true;
	
	public  IEnumerator Main () 
	{
		while (true)
		{
			yield return new WaitForSeconds (2);
			if (objstate)
			{
				objectDefault.SetActiveRecursively(false);
				alternateObject.SetActiveRecursively(true);
				objstate = false;
			}
			else
			{
				objectDefault.SetActiveRecursively(true);
				alternateObject.SetActiveRecursively(false);
				objstate = true;
			}
		}
	}
}
