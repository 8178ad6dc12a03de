using UnityEngine;

/// <summary>
/// The component on Panel-Map. A quest battle closes the map before the fight.
/// </summary>
public class MapScreen : MonoBehaviour
{
	public void Close()
	{
		gameObject.SetActiveRecursively(false);
	}
}
