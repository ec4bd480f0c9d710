/*
 * Moves the main camera between several views and toggles an on-screen driving wheel for mouse
 * steering. The views are a damped chase view (cameranumber 1), two fixed mounts on the target (2
 * and 3) and a look-back mount shown while its button is held. Update reads the buttons, ignoring
 * them while the chat is shown, and changes cameranumber, height and the look-back flag.
 * LateUpdate then places the camera from that state after the car has moved. SetTarget must run
 * before the fixed views are used, and Start needs a Camera/DrivingWheel object in the scene.
 */
using UnityEngine;

public class CameraControl : MonoBehaviour 
{
	public Transform target;
	public float targetHeight = 1.5f;
	public float distance = 5.0f;
	public float height = 3.0f;
	public float heightDamping = 2.0f;
	public float rotationDamping = 3.0f;
	public float turnFromInput;
	RaycastHit hit;
	float prevHeight;
	public int cameranumber =1;
	public Transform camera2;
	public Transform camera3;
	public Transform cameraback;
	public bool temcamera;
	float tempheight = 3.0f;
	GameObject drivingwheel;
	bool mousedriving;
	int prevcamera;
	public void Start()
	{
		drivingwheel=GameObject.Find("Camera/DrivingWheel");
		drivingwheel.SetActiveRecursively(false);
		mousedriving=false;
		tempheight = height;
	}
	
	public void Update()
	{
		if(Input.GetButtonDown("Camera")&& !GUINavegation.showchat){
			cameranumber++;
			// Cycles 1, 2, 3, then back to 1.
			if(cameranumber>3)cameranumber =1;
		}
		
		if(Input.GetButtonDown("LookBack") && !GUINavegation.showchat)
		{
			temcamera =true;	
			if(mousedriving)
				drivingwheel.SetActiveRecursively(false);
		}
		if(Input.GetButtonUp("LookBack") && !GUINavegation.showchat)
		{
			temcamera =false;
			transform.position =camera3.position;
			transform.rotation = camera3.rotation;
			if(mousedriving)
				drivingwheel.SetActiveRecursively(true);
		}
		
		if (Input.GetButtonDown("TopView")&& !GUINavegation.showchat)
		{
			// The small bump makes height differ from tempheight, so the held-axis check below
			// starts the climb; the top view itself uses the chase camera.
			height +=0.1f;
			if(mousedriving)
				drivingwheel.SetActiveRecursively(false);
			prevcamera= cameranumber;
			cameranumber =1;
		}
		if(Input.GetAxis("TopView")>0.5f && height!=tempheight)
		{
			// Each frame moves height toward 250 by deltaTime of the remaining gap. Past 240 it
			// resets, which also stops the climb because height then equals tempheight again.
			height =  Mathf.Lerp(height,250, 1*Time.deltaTime);
			if(height>240)
			{
				height = tempheight;
				if(mousedriving)
					drivingwheel.SetActiveRecursively(true);
				cameranumber = prevcamera;
			}
		}
		if (Input.GetButtonUp("TopView")&& !GUINavegation.showchat)
		{
			height = tempheight;
			if(mousedriving)
				drivingwheel.SetActiveRecursively(true);
			cameranumber = prevcamera;
		}
		
		
		if (Input.GetButtonDown("MouseDriving")&& !GUINavegation.showchat)
		{
			if(mousedriving)
			{drivingwheel.SetActiveRecursively(false);mousedriving=false;DrivingWheelControl.mouseSteeringInput =0;DrivingWheelControl.grabbed=false;}
			else
			{drivingwheel.SetActiveRecursively(true);mousedriving=true;}
		}
	}
	
	public void LateUpdate() 
	{
		var  wc = true;
		
		if (target && cameranumber==1)
		{
			// eulerAngles.x lies in 0..360, so subtracting 360 gives -360..0; a pitch reading of
			// 330 becomes -30, inside the -15..-180 band.
			var somebump = target.eulerAngles.x;		
			somebump = somebump-360;
			if(somebump <-15 && somebump >-180)
			{
				// For -30 the wanted distance is 10; the result is kept within 5 to 20.
				distance = Mathf.Lerp(distance,-somebump*0.333333f, rotationDamping*Time.deltaTime);
				distance = Mathf.Clamp(distance,5,20);
			}
			else
				distance = Mathf.Lerp(distance, 5.0f, rotationDamping*Time.deltaTime);

			// Aims behind the direction of travel, falling back to the car's facing when it is at
			// rest; each unit of Steering input adds turnFromInput degrees.
			var currentAngle = Quaternion.LookRotation(target.rigidbody.velocity == Vector3.zero ? target.forward : target.rigidbody.velocity).eulerAngles.y;
			currentAngle += (Input.GetAxis("Steering")*turnFromInput);

			var wantedHeight = target.position.y + height;
			var currentRotationAngle = transform.eulerAngles.y;
			var currentHeight = transform.position.y;
		
			currentRotationAngle = Mathf.LerpAngle (currentRotationAngle, currentAngle, rotationDamping * Time.deltaTime);
						
			float heightFac;
			// Vertical damping grows with speed, so at rest the camera height does not follow the
			// car at all.
			heightFac = target.rigidbody.velocity.magnitude*heightDamping;

			currentHeight = Mathf.Lerp (currentHeight, wantedHeight, heightFac * Time.deltaTime);

			prevHeight = target.position.y;

			var currentRotation = Quaternion.Euler (0, currentRotationAngle, 0);

			var pos = target.position;
			pos.y += targetHeight;
			
			transform.position = pos; // when reset the transfor doesnot go with the car.
			transform.position -= currentRotation * Vector3.forward * distance;
			//Altitude triggers
			var layermask = 1<<8;
			var charWorldPos = transform.position;
			var current_altitude = currentHeight;
			charWorldPos.y = current_altitude;
			transform.position = charWorldPos;
			
			// Uses layer 8 only. If something lies within 1 unit below or 20 units above, the
			// camera is set 1 unit above whichever point was hit.
			if(Physics.Raycast(transform.position, -Vector3.up, out hit,1,layermask) ||            			Physics.Raycast(transform.position, Vector3.up, out hit,20,layermask) )
			{
		    current_altitude =hit.point.y+1;
		    charWorldPos = transform.position;
		    charWorldPos.y = current_altitude;
		    transform.position = charWorldPos;
			}
			
			transform.LookAt(pos);
		}
		if (cameranumber==2)
		{
			transform.position =camera2.position;
			transform.rotation = camera2.rotation;
		}
		if (cameranumber==3)
		{
			transform.position =camera3.position;
			transform.rotation = camera3.rotation;
		}
		// Checked last, so the look-back mount wins over any view while the button is held.
		if(temcamera==wc)
		{
			transform.position =cameraback.position;
			transform.rotation = cameraback.rotation;
		}
	}

	/// <summary>
	/// Expects children named Camera2, Camera3 and Cameraback on the new target.
	/// </summary>
	public void SetTarget ( Transform  t  ) 
	{
		target = t;
		camera2= target.transform.Find("Camera2");
		camera3= target.transform.Find("Camera3");
		cameraback= target.transform.Find("Cameraback");
	}

	public void Main () 
	{
	}
}
