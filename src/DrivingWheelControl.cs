/*
 * Turns the steering-wheel model with horizontal mouse movement while the left button is held. The
 * angle is published through static fields that other code can read. When the button is released,
 * the wheel eases back to centre and steering reads 0.
 */
using UnityEngine;

[System.Serializable]
public class DrivingWheelControl : MonoBehaviour
{

	private float z;
	private float prevz;
	[System.NonSerialized]
	public static bool grabbed;

	[System.NonSerialized]
	public static float mouseSteeringInput;
	[System.NonSerialized]
	public static float mouseAccelInput;

	public virtual void Start ()
	{
		z = transform.eulerAngles.z;
		prevz = z;
	}

	public virtual void LateUpdate ()
	{
		if (grabbed){
			z += Input.GetAxis("Mouse X") * 1.0f; //control sensitivity
			z = ClampAngle(z, -80, 80);
			// Maps the clamped angle into the range -1 to 1; for example, z = 40 gives 0.5.
			DrivingWheelControl.mouseSteeringInput = z / 80;
		}else{
			// Each frame this removes about deltaTime × 5 of the remaining angle. Values below
			// 0.05 snap to 0 so the easing ends.
			z = Mathf.Lerp(z , 0 , Time.deltaTime*5);
			if (Mathf.Abs(z) < 0.05f){
				z = 0;
			}
			DrivingWheelControl.mouseSteeringInput = 0;
		}
		
		DrivingWheelControl.mouseAccelInput = 0;
		
		// grabbed is set after it has been read, so a press takes effect on the next frame.
		if (Input.GetMouseButton(0)) {
			grabbed = true;
		}else{
			grabbed = false;
		}
		
		// The wheel is rotated only when the angle changed, keeping the fixed -20 and 180 angles.
		if(z != prevz)
		transform.localRotation = Quaternion.Euler(-20,180,z);
		prevz = z;
	}

	/// <summary>
	/// Shifts the angle by 360 at most once, then clamps it. For example, 370 becomes 10, and 500
	/// becomes 140 and then clamps to 80.
	/// </summary>
	public static float ClampAngle (float angle, float min, float max) 
	{
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;
		return Mathf.Clamp (angle, min, max);
	}
}
