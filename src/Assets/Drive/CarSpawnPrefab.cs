using UnityEngine;

public class CarSpawnPrefab : MonoBehaviour
{
	[System.NonSerialized]
	public static bool carcreated;
}
