using UnityEngine;

/// <summary>
/// This class has no behaviour. Its Start and Update methods are empty.
/// </summary>
public class QuestSlay : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
