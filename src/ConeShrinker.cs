/*
 * Squashes this object when something on layer 9 hits it, then restores it once that object has
 * left. OnCollisionEnter sets x to 0.4 and z to 0.06, raises shrinked and remembers the hitter in
 * thecar. Update reads both: while shrinked it holds the x angular velocity at 0.5, and once
 * thecar is destroyed or more than 10 units away it eases x and z back toward 0.3.
 */
using UnityEngine;

[System.Serializable]
public class ConeShrinker : MonoBehaviour
{
	private float thetime;
	public bool shrinked;
	private GameObject thecar;

	public virtual void OnCollisionEnter(Collision collision) {
		if (collision.gameObject.layer == 9){
			Vector3 scale = transform.localScale;
			scale.z = 0.06f;
			transform.localScale = scale;
			scale = transform.localScale;
			scale.x = 0.4f;
			transform.localScale = scale;
			shrinked = true;
			thecar = collision.gameObject;
		}
	} 
	
	public virtual void Update ()
	{
		if (shrinked){
			Vector3 angular = rigidbody.angularVelocity;
			angular.x = 0.5f;
			rigidbody.angularVelocity = angular;
		}
		
		// Lerp with Time.deltaTime closes only part of the gap each frame. For example, z at 0.06
		// with a deltaTime of 0.02 becomes 0.06 + 0.24 × 0.02 = 0.0648, so the value never quite
		// reaches 0.3.
		if (shrinked && (!thecar || (thecar.transform.position - transform.position).magnitude > 10)) {
			Vector3 scale = transform.localScale;
			scale.z = Mathf.Lerp(transform.localScale.z, 0.3f, Time.deltaTime);
			transform.localScale = scale;
			scale = transform.localScale;
			scale.x = Mathf.Lerp(transform.localScale.x, 0.3f, Time.deltaTime);
			transform.localScale = scale;
			// Snapping both axes to 0.3 ends the slow approach, and clearing shrinked stops the
			// spin and the easing.
			if (transform.localScale.z > 0.295f ){
				scale = transform.localScale;
				scale.z = 0.3f;
				transform.localScale = scale;
				scale = transform.localScale;
				scale.x = 0.3f;
				transform.localScale = scale;
				shrinked = false;
			}
		}
	}
}
