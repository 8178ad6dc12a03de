using UnityEngine;

/// <summary>
/// The UI root. Its children are the game's panels.
/// </summary>
public class ScreenHelper : MonoBehaviour
{
	public static ScreenHelper Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Returns the panel of this name, also while it is inactive: callers get a panel first and
	/// activate it afterwards.
	/// </summary>
	public GameObject GetScreen(string name)
	{
		return transform.Find(name).gameObject;
	}
}
