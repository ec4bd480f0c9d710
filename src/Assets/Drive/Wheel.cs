using UnityEngine;

public class Wheel : MonoBehaviour
{
	public Car car;
	public bool driven;
	public float speed;
	public bool collision;
	public static Texture2D splatMap;
}
