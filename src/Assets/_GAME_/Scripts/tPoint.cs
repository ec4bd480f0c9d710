/*
 * Serializable grid cell with x/z indices, done flag and distance.
 */
using UnityEngine;
[System.Serializable]
public class tPoint {
	public int x;
	public int z;
	public bool done = false;
	public float dist;
}
