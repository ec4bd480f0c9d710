using UnityEngine;

// The intro of the direct-download build: plays the intro sound and reads the saved choices back,
// then opens Settings or the last level.
public class PlayIntroSound : MonoBehaviour
{
	[System.NonSerialized]
	public static string thecode = string.Empty;

	[System.NonSerialized]
	public static string gameversion = "2.1";

	[System.NonSerialized]
	public static string mayorversion = "2";

	[System.NonSerialized]
	public static string publmayorversion = mayorversion;

	public virtual void Start()
	{
		thecode = PlayerPrefs.GetString("KeyCode", string.Empty);
		dw.RestoreChoices();
		if (PlayerPrefs.GetInt("Game", -1) < 0)
			GUISettingss.showsettings = true; // nothing saved yet: a first start shows Settings
		GUISettingss.volumeFX = PlayerPrefs.GetFloat("VolumeFX", 1f);
		GUISettingss.shootline = PlayerPrefs.GetFloat("ShootLine", 0.5f);
		audio.Play();
	}

	public virtual void Update()
	{
		if (!audio.isPlaying)
			dw.OpenChosenLevel();
	}
}
