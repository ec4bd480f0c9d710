/*
 * Serializable record of a timestamped position with break, curve-flag and time values.
 */
using UnityEngine;
[System.Serializable]
public class Point {
	public float timeCreated;
	public Vector3 position;
	public bool lineBreak = false;
	public int curveFlag = 0;
	public float Time=0;
	
}
