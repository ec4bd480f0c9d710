/*
 * Switches four brake lights on while the parent Car's brakeInput rises and off while it falls,
 * comparing each frame with the last value; a steady input keeps the current state.
 */
using UnityEngine;

public class BrakeLights : MonoBehaviour 
{
	private  Car carscript;
	private  float prevbrake;
	public  Light brakelight1;
	public  Light brakelight2;

	public  Light brakelight3;

	public  Light brakelight4;

	public void Start () 
	{
		carscript=(Car) transform.parent.GetComponent("Car");

		brakelight1.enabled =false;
		brakelight2.enabled =false;
		brakelight3.enabled =false;
		brakelight4.enabled =false;

	}
	public void Update () 
	{
		var  brk = carscript.brakeInput;

		// For example, a brake moving from 0 to 0.4 turns the lights on, holding 1.0 leaves them
		// on, and easing from 1.0 to 0.6 turns them off while the brake is still pressed.
		if (prevbrake<brk)
		{
			brakelight1.enabled =true;
			brakelight2.enabled =true;
			brakelight3.enabled =true;
			brakelight4.enabled =true;

		}
		if (prevbrake>brk)
		{
			brakelight1.enabled =false;
			brakelight2.enabled =false;
			brakelight3.enabled =false;
			brakelight4.enabled =false;
		}

		prevbrake =brk;

	}

	public void Main () 
	{
	}
}
