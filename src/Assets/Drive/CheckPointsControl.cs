/*
 * Each checkpoint trigger advances the static counters for the player car and its opponent when
 * they pass checkpoints in order. A pass counts only when the counter equals mynumber, or
 * GUITimer.lastCP minus mynumber on a counter course. The checkpoint that is the player's current
 * target ranks the two cars, setting the static myposition and thedistance that the AI car reads.
 * The dummy fields copy the statics each frame.
 */
using UnityEngine;
//number is higher when its checkpoint is reached
public class CheckPointsControl : MonoBehaviour 
{
	public int mynumber;
	
	public static int currentnumber;
	
	public static int opponentnumber;
	public static string myposition = "1St";
	public GameObject myCar;
	public GameObject opCar;
	
	public static float thedistance;
	public int currentnumberdummy;
	
	public int opponentnumberdummy;

	public string mypositiondummy;

	public float thedistancedummy;

	
	public void Start () {
	
		// Every checkpoint resets the shared counters in its Start.
		currentnumber=0;
		opponentnumber = 0;
	FindCars();
	}
	
	public void OnTriggerEnter (Collider other) 
	{
		// Cars are told apart by the name of their root object.
		if(other.transform.root.name=="Car")
			{
				OneFaceReflection.updatecm =true;
				if(GUISettingss.countercourse)
				{
				if (currentnumber==GUITimer.lastCP-mynumber)
					{
						currentnumber++;
						audio.Play();
						renderer.enabled =false;
					}
				}
				else
				{
					if (currentnumber==mynumber)
					{
						currentnumber++;
						audio.Play();
						renderer.enabled =false;
					}
				
				}
			}
			if (other.transform.root.name=="CarRemote" ||   other.transform.root.name=="CarAI")
			{
				if(GUISettingss.countercourse)
				{
				if (opponentnumber==GUITimer.lastCP-mynumber)
					opponentnumber++;
				}
				else
				{
					if (opponentnumber==mynumber)
					opponentnumber++;
				}
			}
	}
	
	
	public void Update () {
		if (myCar&&opCar)
		{
		if ((GUISettingss.selectionMode!=0&&!GUISettingss.countercourse && mynumber == currentnumber)||(GUISettingss.selectionMode!=0&&GUISettingss.countercourse && currentnumber==GUITimer.lastCP-mynumber))
		{
			var thispos 	 	= transform.position;
			var mycarpos 		= myCar.transform.position;
			var opcarpos		= opCar.transform.position;
			
			thedistance = (opcarpos- mycarpos).magnitude;
			
			
			if(currentnumber>opponentnumber)
			{
				myposition ="1St";
			}
			if(currentnumber<opponentnumber)
			{
				myposition="2nd";
			}
			// With equal counts, the car closer to this checkpoint is ranked first.
			if(currentnumber==opponentnumber)
			{
			   if((thispos-mycarpos).magnitude<(thispos-opcarpos).magnitude)
				myposition ="1St";
			   else
			   	myposition="2nd";
			}
		}
		}
		else
		{FindCars();}
		currentnumberdummy = currentnumber;
		opponentnumberdummy=opponentnumber;
		mypositiondummy=myposition;
		thedistancedummy=thedistance;
	}

	public void FindCars()
	{
		if (!myCar)
		myCar = GameObject.Find("Car");
		// selectionMode 1 pairs the player with the AI car and 2 with the remote car; in other
		// modes no opponent is found and ranking is skipped.
		if(GUISettingss.selectionMode ==1)
		opCar = GameObject.Find ("CarAI");
		if (GUISettingss.selectionMode ==2)
		opCar = GameObject.Find ("CarRemote");
	}
	
}
