// Stand-in for EasyRoads3D's er3dSplatmap component (third-party): the terrain's splat map.
using UnityEngine;

public class er3dSplatmap : MonoBehaviour
{
	public Texture2D splatmap;
}
