/*
 * Plays the intro movie and its audio and restores saved choices from PlayerPrefs. Once playback
 * has stopped and setup is finished, it opens either the Settings scene or the chosen game level.
 */
using UnityEngine;
using System.Collections;
[System.Serializable]
public class dw : MonoBehaviour
{
	public MovieTexture MyVideoTexture;

	public bool lite;
	
	[System.NonSerialized]
	public static bool allchecks;

	public AudioSource carrumble;

	public virtual void Start()
	{

		allchecks = false;
		
		GUIAbout.macappstore = true;

		StartCoroutine(InitializeGame());
	}



	public virtual IEnumerator InitializeGame()
	{
		// Playback waits until the screen has a size.
		while (Screen.width == 0 || Screen.height==0) 
			yield return null;

		
		if(!MyVideoTexture.isPlaying)
		{
			MyVideoTexture.Play();
			audio.Play();

			if (carrumble)
				carrumble.Play();
		}			
		
		RestoreChoices();

		GUISettingss.lite = lite;



		yield return new WaitForSeconds(1f);
		GUIAbout.unlocked = !lite;


		
		// Update opens the next level only after this flag is set, so the restored choices and the
		// unlock flag are already in place.
		allchecks = true;
	}




	// The saved choices, read back by both intros.
	public static void RestoreChoices()
	{
		int data;

		GUISettingss.selectionGame = PlayerPrefs.GetInt("Game", 3);
		GUISettingss.selectionMode = PlayerPrefs.GetInt("Mode");
		if (GUISettingss.selectionMode ==2) 
			GUISettingss.selectionMode =1;
		GUISettingss.selectCar = PlayerPrefs.GetInt("Car", 1);
		if (GUISettingss.selectCar <0) 
			GUISettingss.selectCar =1;
		// Any car index outside 0 to Car.Length-1 falls back to 1.
		if (GUISettingss.selectCar >= GUISettingss.Car.Length) 
			GUISettingss.selectCar =1;
		
		GUIQuabetix.username = PlayerPrefs.GetString("Username", "Username");
		GUIQuabetix.password = PlayerPrefs.GetString("Password", string.Empty);
		
		if(GUISettingss.selectionGame < 2)
			GUISettingss.showsettings = true;
		else
			GUISettingss.showsettings =false;

		GUISettingss.music = (PlayerPrefs.GetInt ("Music", 1) == 1);
		GUISettingss.newisland = (PlayerPrefs.GetInt("Randomizer", 1) == 1);
		GUISettingss.countercourse = (PlayerPrefs.GetInt("CounterCourse", 0) ==1);
		GUISettingss.proracer = (PlayerPrefs.GetInt ("ProRacer", 0) ==1);

		GUISettingss.noshadows = (PlayerPrefs.GetInt ("FasterRender", 0) ==1);
		
		// The division is integer division before rounding, so game 5 gives island 2.
		GUISettingss.selectIsland = Mathf.RoundToInt(GUISettingss.selectionGame/2);
		if (GUISettingss.countercourse)
			data = 1;
		else
			data =0;

		// Game 5 gives track 2, or track 3 when counter course is on.
		GUISettingss.selectTrack = ((GUISettingss.selectionGame % 2) * 2) + data;
	}

	// Update is called once per frame
	public virtual void Update()
	{
		if (!MyVideoTexture.isPlaying && !audio.isPlaying && allchecks)
		{
			OpenChosenLevel();
		}
	}

	// Settings, or the level of the restored choices; both intros end here.
	public static void OpenChosenLevel()
	{
		if (GUISettingss.showsettings)	
			Application.LoadLevel("Settings");
		else
			Application.LoadLevel(GUISettingss.Game[GUISettingss.selectionGame]);
	}

	public virtual void OnGUI() 
	{
		int width =GUISettingss.widthLimit;
		// Height is the screen height scaled to a virtual width of widthLimit, which keeps the
		// aspect ratio.
		int height= GUISettingss.widthLimit  * Screen.height / Screen.width;
		
		// Both axes are scaled by screen width over widthLimit, so the 600 by 400 box keeps the
		// same proportion and stays centred at any resolution.
		GUI.matrix =  Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis ( 0 , new Vector3(0,1,0)) , new Vector3(1.0f*Screen.width/GUISettingss.widthLimit, 1.0f*Screen.width/GUISettingss.widthLimit,1));
		GUI.Box(new Rect(width/2 -300, height/2 -200, 600, 400), MyVideoTexture);
	}

	public virtual void Main()
	{
		
	}
}
