/*
 * Hides itself on enable once Campaign01_Quest55_Travel is completed.
 */
using UnityEngine;

public class CloudMap : MonoBehaviour {
	void OnEnable() {
		if (GameManager.Instance.questsCompleted.Contains("Campaign01_Quest55_Travel")) {
			this.gameObject.SetActive(false);
		}
	}
}
