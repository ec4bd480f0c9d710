using UnityEngine;

// The intro of the direct-download build: plays the intro sound, then opens Settings.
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
		audio.Play();
	}

	public virtual void Update()
	{
		if (!audio.isPlaying)
			Application.LoadLevel("Settings");
	}
}
