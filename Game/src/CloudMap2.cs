/*
 * Hides itself on enable when the Halloween campaign DLC is owned.
 */
using UnityEngine;

public class CloudMap2 : MonoBehaviour {
	void OnEnable() {
		if (DLCManager.IsOwned(DLC_Campaign.Halloween)) {
			this.gameObject.SetActive(false);
		}
	}
}
