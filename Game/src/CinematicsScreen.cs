using UnityEngine;
using System.Collections;

/// <summary>
/// Plays a cutscene prefab on Panel-Cinematics.
/// </summary>
public class CinematicsScreen : MonoBehaviour
{
	/// <summary>
	/// Shows the cutscene until the panel is closed or the cutscene removes itself, then removes
	/// the cutscene and closes the panel.
	/// </summary>
	public IEnumerator StartCinematics(GameObject prefab)
	{
		GameObject cinematics = (GameObject)Instantiate(prefab);
		cinematics.transform.parent = transform;

		while (gameObject.active && cinematics != null)
		{
			yield return 1;
		}

		if (cinematics != null)
		{
			Destroy(cinematics);
		}
		gameObject.SetActiveRecursively(false);
	}
}
