/*
 * Plays the boss laugh sound four seconds after this object starts.
 */
using UnityEngine;

public class Cinematics_End_WhereTheJourneyBegins : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Invoke("PlayLaugh", 4f);
	}
	
	void PlayLaugh() {
		MediaLibrary.Instance.PlayAudio("effect-bosslaugh");
	}
}
