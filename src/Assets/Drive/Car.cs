/*
 * Simulates a car's engine and steering and feeds speeds to four Wheel components. Input comes
 * from player axes and the mouse wheel or, when AIDriven, from a waypoint follower. Main must run
 * first to set the centre of mass and link the Wheel scripts that FixedUpdate and Update use.
 * FixedUpdate turns steeringInput, motorInput and brakeInput into wheel angles, a motor speed and
 * wheel speeds. Update runs the AI that writes those inputs, shifts through five gears with a
 * short clutch pause and sets the engine audio. Waypoints are found by the name WP plus an index
 * held in the static WPnumber.
 */
using UnityEngine;
using System.Collections;

public class Car : MonoBehaviour
{
	public Transform wheelFL;
	public Transform wheelFR;
	public Transform wheelBL;
	public Transform wheelBR;
	
	public bool frontWheelSteering;
	public bool rearWheelSteering;
	
	public bool frontWheelDrive;
	public bool rearWheelDrive;
	
	public float minSteeringAngleRoad;//the less this value the less the car rotate on intervals between 0 and 1 of steering input.
	private float minSteeringAngle;
	public float minSteeringAngleOffRoad;
	public bool offRoad;
	public float maxSteeringAngle;
	public float highSpeed;
	
	public float motorMass = 1.0f;
	public float motorDrag;
	public float maxAcceleration;
	public float maxMotorSpeed;
	public float minTorque;
	public float maxTorque;
	
	public Vector3 centerOfMass;
	
	Wheel scriptWheelFL;
	Wheel scriptWheelFR;
	Wheel scriptWheelBL;
	Wheel scriptWheelBR;
	
	private float steeringInput;
	public float motorInput;
	public float brakeInput;
	float brakeValue;
	
	float motorTorque;
	float motorAccel;
	float motorSpeed;//represents the wheels revolutions.
	float steeringAngle;
	
	
	public float sidewaysFrictionRoad = 80;
	public float sidewaysFrictionDirt = 40;
	public float sidewaysDamp = 2;
	public float sidewaysSlipVelocity = 10;
	public float sidewaysSlipForce = 30;
	public float sidewaysSlipFrictionRoad = 20;
	public float sidewaysSlipFrictionDirt = 10;
	public float sidewaysStiffnessFactor = 0.3f;
	
	public float forwardFrictionRoad = 80;
	public float forwardFrictionDirt = 40;
	public float forwardSlipVelocity = 10; 
	public float forwardSlipForce = 50;
	public float forwardSlipFriction = 20;
	public float forwardStiffnessFactor = 0.5f;
	
	public float frictionSmoothing = 1;
	
	public bool AIDriven;
	public static int WPnumber;
	Transform activeWayPoint;
	Transform nextWayPoint;

	int wpincrement =10;	
	
	public int gear;
	public float[] gearRatios = new float[]{3.6f,2.8f,2.3f,2.1f,2.0f};
	public float[] massRatios = new float[]{0.5f,0.75f,0.9f,1f,1f};
	RaycastHit hit;
	float maxMotorSpeedInverse;
	float highSpeedInverse;
	public bool change;

	public static int waypoints;
	Vector3 prevposition; 

	int stopedcounter=0;
	
	Vector3 myposition;
	public float myspeed;

	float curvecut;
	bool queryUserInput = true;
	public AudioSource enginesoundbass;
	float anglelimit;
	public float freqdiv = 80;
	
	public void SetEnableUserInput ( object  enableInput  ) 
	{
		queryUserInput = (bool)(enableInput);	
	}
		
	public void Start () 
	{
		// maxMotorSpeed and highSpeed must be nonzero for these reciprocals to be finite.
		maxMotorSpeedInverse = 1 / maxMotorSpeed;
		highSpeedInverse = 1 / highSpeed;

		if (AIDriven) 
		{
			if(GUISettingss.countercourse) // To drive counter course
			{
				wpincrement = -1;
			}
			else
			{
				wpincrement =1;
			}
			activeWayPoint = GameObject.Find("WP"+WPnumber).transform;
			nextWayPoint = GameObject.Find("WP"+(WPnumber+wpincrement)).transform;
		}

		prevposition = transform.position;
		// Later checks override earlier ones: selectionGame 0-1 gives curvecut 0.5 and anglelimit
		// 15, 2-3 gives 0.5 and 30, 4-5 gives 0 and 30.
		if (GUISettingss.selectionGame<6)
			curvecut =0;
		if (GUISettingss.selectionGame<4)
			curvecut =0.5f;
		if (GUISettingss.selectionGame<2)
			curvecut =0.5f;

		if (GUISettingss.selectionGame<6)
			anglelimit =30;
		if (GUISettingss.selectionGame<4)
			anglelimit =30;
		if (GUISettingss.selectionGame<2)
			anglelimit =15;
	}

	bool frontdriving = true; 

	public void FixedUpdate ()
	{
		if (offRoad) 
			minSteeringAngle = minSteeringAngleOffRoad;
		else
			minSteeringAngle = minSteeringAngleRoad;
		
		myspeed = rigidbody.velocity.magnitude;
		myposition = transform.position;
		
		// Player input is read unless the chat is shown while space, w, s, a or d is held, so
		// typing in chat does not drive the car.
		if (!AIDriven && queryUserInput )
			if(!GUINavegation.showchat||(!Input.GetKey("space")&&			!Input.GetKey("w")&&!Input.GetKey("s")&&!Input.GetKey("a")&&!Input.GetKey("d")	) )
		{
			// A nonzero mouse steering value replaces the keyboard axis outright; otherwise the
			// axis is eased in at ten times deltaTime.
			if (DrivingWheelControl.mouseSteeringInput !=0 )
				steeringInput = DrivingWheelControl.mouseSteeringInput;
			else 
				steeringInput = Mathf.Lerp(steeringInput, Input.GetAxis("Steering"), Time.deltaTime * 10);
			motorInput= (Input.GetAxis("Acceleration") + DrivingWheelControl.mouseAccelInput)*GUICounter.accelcontrol;
			if (change)
			{
				motorInput = 0.3f;
			}
			brakeInput = Input.GetAxis("Brake");
		}
		// Reverse throttle is limited to half, for player and AI alike.
		if (!(motorInput >=-0.5f))
		{
			motorInput=-0.5f;
		}
		
		if (frontWheelSteering)
		{
			// steeringAngle/90 scales the input into a sideways component; input 1 at 45 degrees
			// gives the direction (0.5, 0, 0.5), a 45 degree turn. The rear wheels turn the
			// opposite way.
			wheelFL.localRotation = wheelFR.localRotation = Quaternion.LookRotation(new Vector3(steeringInput * (steeringAngle*(1f/90f)), 0, 1 + -1 * Mathf.Abs(steeringInput*(steeringAngle*(1f/90f)))));
		}
		if (rearWheelSteering)
		{
			wheelBL.localRotation = wheelBR.localRotation = Quaternion.LookRotation(new Vector3(-steeringInput * (steeringAngle*(1f/90f)), 0, 1 + -1 * Mathf.Abs(steeringInput*(steeringAngle*(1f/90f)))));
		}
		if (frontWheelDrive || rearWheelDrive)
		{
			// The steering range shrinks linearly from maxSteeringAngle at rest to
			// minSteeringAngle at highSpeed, and stays at the minimum beyond that.
			steeringAngle = Mathf.Lerp(maxSteeringAngle, minSteeringAngle, myspeed*highSpeedInverse);
			// Torque falls from the gear-scaled maximum toward minTorque as motorSpeed nears
			// maxMotorSpeed and is scaled by throttle. It is floored at 1, so the drag division
			// below is never by less than 1.
			motorTorque = Mathf.Lerp(gearRatios[gear]*maxTorque*0.03333f,minTorque*0.03333f, motorSpeed * maxMotorSpeedInverse)* Mathf.Abs(motorInput);
			if(!(motorTorque>=1))
				motorTorque = 1;
			motorAccel = Mathf.Lerp(maxAcceleration, 0, Mathf.Abs(motorSpeed) * maxMotorSpeedInverse);
			motorSpeed += motorInput * motorAccel * Time.deltaTime;
			brakeValue = brakeInput;
			// With no brake, motorSpeed 72 in gear 0 (ratio 3.6) gives a wheel speed of 20; brake
			// 1 gives 0.
			if (frontWheelDrive) scriptWheelFL.speed = scriptWheelFR.speed = (motorSpeed * (1-brakeValue))/gearRatios[gear];
			if (rearWheelDrive) scriptWheelBL.speed = scriptWheelBR.speed = (motorSpeed * (1-brakeValue))/gearRatios[gear];
			motorSpeed += (-motorSpeed * motorDrag / motorTorque) * Time.fixedDeltaTime;//This is the engine friction: first the drag doesnt match the acceleration
			//second: when the engine is off because a gear change the speed slow down more than idle.
		}
	}
	
	/// <summary>
	/// The push is divided by the current torque, so it moves the motor more at low throttle.
	/// </summary>
	public void AddForceOnMotor (float force) 
	{
		motorSpeed+=force/motorTorque;
	}

	public void Update ()
	{
		if (AIDriven && frontdriving)
		{
			var safeinput = 1.0f;
			// When the player is second, the AI eases off once it is more than raceline units
			// ahead; at distance 20 with raceline 10, throttle becomes 0.7 (10/20 clamped to
			// 0.7..1).
			if (CheckPointsControl.myposition == "2nd")
			{
				int raceline ;
				if (GUISettingss.proracer)
					raceline = 50;
				else
					raceline = 10; // this is the number when the Ai apllies safeinput
				
				if (CheckPointsControl.thedistance >raceline)
				{
					safeinput = Mathf.Clamp(raceline/CheckPointsControl.thedistance, 0.7f,1.0f);
				}
			}


			motorInput = safeinput*GUICounter.accelcontrol;
			var distanceto = Vector2.Distance(new Vector2(myposition.x,myposition.z),new Vector2(activeWayPoint.position.x,activeWayPoint.position.z));
			var adjustrad  =0.0f;
			if (GUISettingss.selectionGame<2)
				adjustrad = 15f;
			else
				adjustrad = 30f;
			// Reaching the active waypoint advances WPnumber; at the final index the next waypoint
			// repeats the active one.
			if (distanceto<adjustrad)
			{
				WPnumber +=wpincrement;
				if (WPnumber>=0 && WPnumber <=waypoints)
					activeWayPoint = GameObject.Find("WP"+WPnumber).transform;
				int increment;
				if ((!GUISettingss.countercourse && WPnumber ==waypoints)||(GUISettingss.countercourse && WPnumber ==0))
					increment=0;
					else
					increment=wpincrement;
				var nextwp= WPnumber+increment;
				if (nextwp>=0 && nextwp<=waypoints)
					nextWayPoint = GameObject.Find("WP"+(nextwp)).transform;
			}
			// Negating the previous position in local space gives the direction of actual travel,
			// and curvecut blends that angle out of the target angle.
			var localtarget1 = -transform.InverseTransformPoint(prevposition);
			var localtarget = transform.InverseTransformPoint(new Vector3(activeWayPoint.position.x,transform.position.y, activeWayPoint.position.z));
			var targetangle = Mathf.Atan2 (localtarget.x, localtarget.z) * Mathf.Rad2Deg;
			
			var localdirection = Mathf.Atan2 (localtarget1.x, localtarget1.z) * Mathf.Rad2Deg;
			
			targetangle = targetangle -localdirection*curvecut; // I am cutting the line of the curve to smooth the curves
			// Steering is the target angle as a fraction of the current steering range, capped at
			// full lock: 10 degrees with a 20 degree range gives 0.5.
			steeringInput = Mathf.Sign (targetangle) * Mathf.Lerp(0, 1, Mathf.Abs(targetangle) / steeringAngle)  ;

			var localnext = transform.InverseTransformPoint(nextWayPoint.position);
			var nexttargetangle = Mathf.Atan2 (localnext.x, localnext.z) * Mathf.Rad2Deg;
			
			float curveangle;
			
			if(GUISettingss.selectionGame<4)
				curveangle = Mathf.Max(Mathf.Abs(targetangle),Mathf.Abs(nexttargetangle));//check both angles, the ones for this next and future wp
			else
				curveangle = Mathf.Abs(targetangle);
			
			
			if(curveangle> anglelimit)
			{
				// Throttle becomes curveangle/60 times 0.4, so 30 degrees gives 0.2 and 60 or more
				// gives 0.4. On selectionGame below 4, an active waypoint under 50 units away at a
				// wider angle than the next is skipped, with WPnumber wrapping at either end.
				motorInput= Mathf.Lerp(0, 1, curveangle *0.0166666f) * GUICounter.accelcontrol*0.4f;
				if(!(Mathf.Abs(targetangle) <=Mathf.Abs(nexttargetangle))&& !(distanceto>=50)&& GUISettingss.selectionGame<4)
				{
					WPnumber +=wpincrement;
					if (!GUISettingss.countercourse && WPnumber>waypoints)
						WPnumber=0;
					if (GUISettingss.countercourse && WPnumber<0)
						WPnumber=waypoints;
						activeWayPoint = GameObject.Find("WP"+WPnumber).transform;
						int increment;
						if ((!GUISettingss.countercourse && WPnumber ==waypoints)||(GUISettingss.countercourse && WPnumber ==0))
						increment=0;
						else
						increment=wpincrement;
						nextWayPoint = GameObject.Find("WP"+(WPnumber+increment)).transform;
				}
			}
			// More than ten straight frames of throttle above 0.2 at under 1 unit/s count as
			// stuck. The AI then reverses for two seconds, steering to the opposite full lock, or
			// centred if it was already near full lock.
			if (motorInput>0.2f && myspeed<1)
			{
				stopedcounter ++;
				if (stopedcounter>10)
				{
					frontdriving =false;
					StartCoroutine(TimedReverse());
					motorInput=-1f*GUICounter.accelcontrol;
					if (!(Mathf.Abs(steeringInput)>=0.9f))
						steeringInput = Mathf.Sign(steeringInput)*-1;
					else
						steeringInput=0;
					stopedcounter =0;
				}
			}
			else stopedcounter =0;
		}
		
		prevposition = myposition;
		if (queryUserInput)
		{
		// Shifts up above motor speed 100 and down below 50, one gear at a time; change blocks
		// further shifts until ClutchDelay clears it 0.05 seconds later.
		if (motorSpeed>100 &&!change && gear<4)
			{gear ++; change =true;}
		if (motorSpeed<50 &&!change&&gear>0)
			{gear--;change =true;}

		if (change)StartCoroutine(ClutchDelay());

		if (gear<2)
		{
			forwardFrictionRoad = 100;
			forwardFrictionDirt = 90;
		}
		else
		{
			forwardFrictionRoad = 80;
			forwardFrictionDirt = 40;
		}
		}
		// At motor speed 80 with the default freqdiv, pitch is 1.2 and the main volume is
		// 0.8*(1-0.06).
		var freqreten = 0.2f + Mathf.Abs(motorSpeed/freqdiv);
		audio.volume =0.8f*(1-freqreten*0.05f);
		audio.pitch =freqreten;
		enginesoundbass.volume = 0.4f+ freqreten*0.05f;
		enginesoundbass.pitch= 1+ Mathf.Abs(motorSpeed/100);
		// For the player, no wheel reporting a collision marks the car as flying for
		// UnderwaterEffects.
		if (!AIDriven && !scriptWheelFL.collision && !scriptWheelFR.collision && !scriptWheelBL.collision && !scriptWheelBR.collision)
		UnderwaterEffects.carflying=true;
		else if (!AIDriven)
		UnderwaterEffects.carflying = false;
	}

	public  IEnumerator TimedReverse () 
	{
		yield return new WaitForSeconds (2);
		frontdriving =true;
	}
	
	public  IEnumerator ClutchDelay () 
	{
		yield return new WaitForSeconds (0.05f);
		change= false;
	}

	
	public void Main ()
	{
		// Links each Wheel back to this car and marks the driven wheels; FixedUpdate and Update
		// use these scripts.
		rigidbody.centerOfMass = centerOfMass;
		
		scriptWheelFL = (Wheel) wheelFL.GetComponent("Wheel");
		scriptWheelFR = (Wheel) wheelFR.GetComponent("Wheel");
		scriptWheelBL = (Wheel) wheelBL.GetComponent("Wheel");
		scriptWheelBR = (Wheel) wheelBR.GetComponent("Wheel");
		
		scriptWheelFL.car = this;
		scriptWheelFR.car = this;
		scriptWheelBL.car = this;
		scriptWheelBR.car = this;
		
		if (frontWheelDrive) scriptWheelFL.driven = scriptWheelFR.driven = true;
		if (rearWheelDrive) scriptWheelBL.driven = scriptWheelBR.driven = true;
	}
	
}
