/*
 * Plays the car's crash sound on a hit faster than 10 units of relative speed, unless that sound
 * is already playing. Volume and pitch depend on the name of the object that was hit. Terrain
 * stays loud only if a downward ray from the first contact also hits Terrain within 10 units. Road
 * gets the quiet 0.005 scale and a lower pitch. Volume is then capped at 0.5.
 */
using UnityEngine;

[System.Serializable]
public class CrashSound : MonoBehaviour
{
	public GameObject carsound;
	public GameObject conesound;

	public virtual void OnCollisionEnter(Collision collision)
	{		
		// While the clip is still playing, a new crash neither restarts it nor changes its
		// settings.
		if(!carsound.audio.isPlaying){
			if(collision.relativeVelocity.magnitude > 10){
				carsound.audio.volume = collision.relativeVelocity.magnitude * 0.02f;
				carsound.audio.pitch = Random.Range(0.5f, 1.5f);
				
				if(collision.gameObject.name == "Terrain"){
					ContactPoint contact = collision.contacts[0];
					RaycastHit hit;
					if(Physics.Raycast(contact.point, Vector3.down, out hit, 10f) && hit.collider.gameObject.name == "Terrain"){
						carsound.audio.volume = collision.relativeVelocity.magnitude * 0.02f;
					}else{
						carsound.audio.volume = collision.relativeVelocity.magnitude * 0.005f;
						carsound.audio.pitch = Random.Range(0.4f, 1f);
					}						
				}
				
				if(collision.gameObject.name == "road"){
					carsound.audio.volume = collision.relativeVelocity.magnitude * 0.005f;
					carsound.audio.pitch = Random.Range(0.4f, 1f);
				}
				// This only sets the cone sound's volume; the cone sound itself is never played
				// here.
				if (collision.gameObject.name == "Cone"){
						conesound.audio.volume = collision.relativeVelocity.magnitude * 0.03f;
				}
				
				// For example, a relative speed of 30 gives 30 × 0.02 = 0.6, which is capped to
				// 0.5.
				if(carsound.audio.volume >0.5f){
					carsound.audio.volume = 0.5f;
				}


				carsound.audio.Play();
			}
		}
		
	}
}
