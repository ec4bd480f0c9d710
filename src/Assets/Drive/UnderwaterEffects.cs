using UnityEngine;

// On the main camera: sounds once when the player takes the lead.
public class UnderwaterEffects : MonoBehaviour
{
	[System.NonSerialized]
	public static bool passing;

	[System.NonSerialized]
	public static bool carflying;

	public virtual void Update()
	{
		if (passing)
		{
			passing = false;
			audio.Play();
		}
	}
}
